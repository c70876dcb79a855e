using UnityEngine;
using System.Collections;
using System;
using System.Runtime.InteropServices;


public class OS {

	[DllImport ("user32.dll", SetLastError = true)]
	static extern IntPtr GetForegroundWindow ();

	[DllImport ("user32.dll", SetLastError = true)]
	static extern IntPtr GetActiveWindow ();

	[DllImport ("user32.dll", EntryPoint = "GetWindowLong")]
	static extern int GetWindowLong (IntPtr hwnd, int index);

	[DllImport ("user32.dll", EntryPoint = "SetWindowLong")]
	static extern int SetWindowLong (IntPtr hwnd, int index, int value);

	[DllImport ("user32.dll", SetLastError = true)]
	static extern bool SetWindowPos (IntPtr hwnd, int insertAfter, int x, int y, int width, int height, uint flags);

	private const UInt32 SWP_SHOWWINDOW = 0x0040;
	
	private const int GWL_STYLE = -16;
	private const int WS_CAPTION = 0xC00000;
	private const int WS_OVERLAPPEDWINDOW = 0x00CF0000;

	public static void SetWindowParams( Rect windowRect, bool borderEnabled ) {
	
		IntPtr hwnd = GetActiveWindow();

		if (hwnd != IntPtr.Zero) {
			if (borderEnabled) {
				// The standard overlapped window style (caption, system menu, sizing frame and
				// minimize/maximize boxes) is added to the existing style.
				SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) | WS_CAPTION | WS_OVERLAPPEDWINDOW);
				SetWindowPos(hwnd, 0, (int)windowRect.x, (int)windowRect.y, (int)windowRect.width, (int)windowRect.height, SWP_SHOWWINDOW);
			}
			else {
				//bit of a brute force method to set the value - seems to work better than simply setting
				//the value once.
				MonoSingletonMultiScene<NetworkManager>.instance.StartCoroutine(TrySetBorderless(hwnd, windowRect));
			}
		}
	}

	public static bool SupportsBorderlessMode() {
		return true;
	}
		
		
	private static IEnumerator TrySetBorderless(IntPtr window, Rect windowRect) {
		// Style and position are applied five times, 0.2 s apart, about one second in total.
		for (int i = 0; i < 5; ++i) {
			SetWindowLong(window, GWL_STYLE, 0);
			SetWindowPos(window, 0, (int)windowRect.x, (int)windowRect.y, (int)windowRect.width, (int)windowRect.height, SWP_SHOWWINDOW);
			yield return new WaitForSeconds(0.2f);
		}
		yield return null;
	}
}
