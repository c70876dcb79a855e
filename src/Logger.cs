/*
 * Writes a plain-text log file in the working directory, opening and closing it for every entry.
 * Initialize deletes the previous log, writes a header, and routes Unity log messages through
 * WriteError. WriteError records only errors, exceptions and asserts, and also shows them on the
 * debug display. Shutdown appends network totals before a final entry.
 */
using UnityEngine;
using System.IO;
using System.Text;

public class Logger 
{
	private const string logFilePath = "./privmplog.txt";
	private static FileStream file;

	public static void Initialize ()
	{
		if (File.Exists(logFilePath))
			File.Delete(logFilePath);

		Write("Privateers multiplayer log (Build: " + PixelPrivateers.Build + " " + PixelPrivateers.BuildDate + ")\n");

		Application.RegisterLogCallback(LogCallback);
	}

	public static void Shutdown ()
	{
		NetStats stats = NetworkManager.stats;

		if (stats != null)
		{
			Write("Network stats:", null, true);
			Write("Sent: " + Utils.FormatBytes(stats.sent) + " (" + stats.sentPackets.ToString("N0") + "), received: " + Utils.FormatBytes(stats.received) + " (" + stats.receivedPackets.ToString("N0") + ")");
			Write("[Avg] U: " + stats.uploadRateAvg.ToString("N1") + " kB/s, D: " + stats.downloadRateAvg.ToString("N1") + " kB/s");
			Write("[Peak] U: " + stats.uploadPeak.ToString("N1") + " kB/s, D: " + stats.downloadPeak.ToString("N1") + " kB/s\n");
		}

		Write("Shutting down logger");
	}

	/// <summary>
	/// Each entry starts with the time and a sender tag: [CLIENT name] when a player is given,
	/// [HOST] on the host, otherwise [LOCAL]. For example, 9:05:07 prints as "[9:05.07]".
	/// addLineBreak puts an empty line before the entry.
	/// </summary>
	public static void Write(string message, NetPlayer player = null, bool addLineBreak = false)
	{
		OpenFile();
		string clientName = "[LOCAL]";

		if (NetworkManager.instance != null)
		{
			if (player != null)
				clientName = "[CLIENT " + player.name + "]";
			else if (NetworkManager.instance.isHost)
				clientName = "[HOST]";
		}

		System.DateTime now = System.DateTime.Now;

		// UTF8Encoding.GetBytes emits no byte-order mark, even when the encoding is constructed
		// with true.
		byte[] str = new UTF8Encoding(true).GetBytes((addLineBreak ? "\n" : string.Empty) + "[" + now.Hour + ":" + now.Minute.ToString("D2") + "." + now.Second.ToString("D2") + "] " + clientName + " " + message + "\n");
		file.Write(str, 0, str.Length);

		CloseFile();
	}

	public static void WriteError(string message, string stackTrace, LogType type, NetPlayer player = null)
	{
		// Warnings and ordinary messages are dropped. Message and stack trace go into a single
		// entry.
		if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
		{
			string typeString = "ERROR";
			if (type == LogType.Exception)
			{
				typeString = "EXCEPTION";
			}
			else if (type == LogType.Assert)
			{
				typeString = "ASSERT";
			}
			Write(typeString + ": " + message + "\n" + stackTrace, player, true);

			if (DebugDisplay.instance != null)
				DebugDisplay.instance.AddErrorMessage(typeString + ": " + message, Color.red, 5f, true);
		}
	}

	static void LogCallback(string message, string stackTrace, LogType type)
	{
		WriteError(message, stackTrace, type);
	}

	private static void OpenFile(bool reset = false)
	{
		file = File.Open(logFilePath, reset ? FileMode.CreateNew : FileMode.Append);
	}
	private static void CloseFile()
	{
		file.Close();
		file.Dispose();
		file = null;
	}
}
