// Stand-in for the Unity engine (UnityEngine): not Unity API but the host's side of the stand-in.
// The Player and the tests drive the engine with it: scenes, prefabs and other assets that
// Resources loads, frames, input, reset.
using System;

namespace UnityEngine {
  public static class EngineHost {
    public static bool QuitRequested => Application.quit;
    public static void RegisterScene(int index, string name, Action build) => Engine.scenes[index] = (name, build);
    public static void LoadScene(int index) => Engine.LoadNow(index);
    public static void RunFrame() => Engine.Frame();
    public static void RunFrames(int n) { for (int i = 0; i < n && !QuitRequested; i++) Engine.Frame(); }
    public static void Reset() => Engine.Reset();
    public static GameObject NewPrefab(string name, Transform parent = null) { var g = new GameObject(name, true); g.transform.SetParent(parent, false); return g; }
    public static void RegisterPrefab(string path, Object asset) => Engine.prefabs[path] = asset;
    public static void PressKey(KeyCode key) { if (Input.held.Add(key)) Input.nextDown.Add(key); }
    public static void ReleaseKey(KeyCode key) { if (Input.held.Remove(key)) Input.nextUp.Add(key); }
    public static void PressMouseButton(int button) => PressKey(KeyCode.Mouse0 + button);
    public static void ReleaseMouseButton(int button) => ReleaseKey(KeyCode.Mouse0 + button);
    public static Vector3 MousePosition { get => Input.mousePosition; set => Input.mousePosition = value; }
    public static void TypeText(string text) => Input.nextText += text;
    public static void SetAxis(string axisName, float value) => Input.axes[axisName] = value;
  }
}
