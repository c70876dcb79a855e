// The start: the host's part that Unity plays. It registers the scenes, loads scene 0 and runs the
// frame loop at about 60 frames a second until the game quits or standard input ends. Each typed line
// is input as the engine and NGUI's UICamera deliver it:
//   click <object name or path>   a left click on the object (its OnPress and OnClick); name#n is
//                                 the n-th shown object of that name
//   point <x> <y>                 the pointer at that screen position in pixels (0 0 bottom left)
//   point <object name or path>   the pointer over the shown object, where its camera shows it
//   key <KeyCode>                 a key pressed for one frame; Mouse0, Mouse1, Mouse2: a click of the
//                                 left, right, middle mouse button at the pointer
//   press <KeyCode>, release <KeyCode>   a key or mouse button held down, let go
//   doubleclick                   a double click of the left mouse button at the pointer
//   type <text>                   text typed into the selected input
//   frames <n>                    n frames run
//   quit                          Application.Quit
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program {
  public static int Main(string[] args) {
    // The game reads its loose files (Language/, Data/) relative to its own folder, as a player does.
    System.IO.Directory.SetCurrentDirectory(AppContext.BaseDirectory);
    RegisterScenes();
    EngineHost.LoadScene(0);
    var lines = new ConcurrentQueue<string>();
    new Thread(() => { string line; while ((line = System.Console.ReadLine()) != null) lines.Enqueue(line); lines.Enqueue("quit"); }) { IsBackground = true }.Start();
    while (!EngineHost.QuitRequested) {
      while (lines.TryDequeue(out string line)) Execute(line);
      EngineHost.RunFrame();
      Thread.Sleep(16);
    }
    EngineHost.RunFrame();
    return 0;
  }

  // The scenes by the indices of GameManager.Scene, and the prefabs that the code loads from Resources.
  public static void RegisterScenes() {
    EngineHost.RegisterScene((int)GameManager.Scene.mainMenu, "testmainmenu", Scenes.MainMenu);
    EngineHost.RegisterScene((int)GameManager.Scene.metaGame, "testmetagame", Scenes.MetaGame);
    EngineHost.RegisterScene((int)GameManager.Scene.combatMode, "testscene", Scenes.Mission);
    EngineHost.RegisterScene((int)GameManager.Scene.endCredits, "EndCredits", Scenes.EndCredits);
    EngineHost.RegisterScene((int)GameManager.Scene.empty, "Empty", Scenes.Empty);
    Scenes.RegisterPrefabs();
  }

  // One typed line, then a few frames for the game to react.
  public static void Execute(string line) {
    string[] part = line.Trim().Split(' ', 2);
    string arg = part.Length > 1 ? part[1] : "";
    GameObject target;
    KeyCode key;
    int n;
    switch (part[0]) {
      case "click" when (target = Find(arg.Trim())) != null: UICamera.Click(target, 0); break;
      case "point" when Point(arg.Trim()): break;
      case "key" when Enum.TryParse(arg.Trim(), true, out key): EngineHost.PressKey(key); EngineHost.RunFrame(); EngineHost.ReleaseKey(key); break;
      case "press" when Enum.TryParse(arg.Trim(), true, out key): EngineHost.PressKey(key); break;
      case "release" when Enum.TryParse(arg.Trim(), true, out key): EngineHost.ReleaseKey(key); break;
      case "doubleclick": for (int i = 0; i < 4; i++) { if (i % 2 == 0) EngineHost.PressKey(KeyCode.Mouse0); else EngineHost.ReleaseKey(KeyCode.Mouse0); EngineHost.RunFrame(); } break;
      case "type": EngineHost.TypeText(arg); break;
      case "frames" when int.TryParse(arg, out n): EngineHost.RunFrames(n); break;
      case "quit": Application.Quit(); break;
      case "": break;
      default: System.Console.WriteLine("unknown command: " + line); return;
    }
    EngineHost.RunFrames(3);
  }

  // The pointer at "x y" in screen pixels, or over a shown object: at the middle of the part of it
  // on the screen (a widget's rectangle, else its renderer's or collider's box) as the camera of its
  // layer shows it. An object off the screen leaves the pointer where it is.
  static bool Point(string arg) {
    string[] xy = arg.Split(' ');
    if (xy.Length == 2 && float.TryParse(xy[0], out float x) && float.TryParse(xy[1], out float y)) { EngineHost.MousePosition = new Vector3(x, y); return true; }
    GameObject target = Find(arg);
    if (target == null) return false;
    Camera camera = NGUITools.FindCameraForLayer(target.layer) ?? Camera.main;
    UIWidget widget = target.GetComponent<UIWidget>();
    Renderer renderer = target.GetComponent<Renderer>();
    Collider collider = target.GetComponent<Collider>();
    Bounds box = renderer != null ? renderer.bounds : collider != null ? collider.bounds : new Bounds(target.transform.position, Vector3.zero);
    Vector3[] screen = (widget != null ? widget.worldCorners : new[] { box.min, box.max }).Select(camera.WorldToScreenPoint).ToArray();
    float left = Mathf.Max(0, screen.Min(p => p.x)), bottom = Mathf.Max(0, screen.Min(p => p.y));
    float right = Mathf.Min(Screen.width, screen.Max(p => p.x)), top = Mathf.Min(Screen.height, screen.Max(p => p.y));
    if (left > right || bottom > top) System.Console.WriteLine("not on the screen: " + arg);
    else EngineHost.MousePosition = new Vector3((left + right) / 2, (bottom + top) / 2);
    return true;
  }

  static GameObject Find(string name) {
    int hash = name.LastIndexOf('#'), n;
    if (hash < 0 || !int.TryParse(name.Substring(hash + 1), out n)) return GameObject.Find(name);
    return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name == name.Substring(0, hash)).ElementAtOrDefault(n - 1);
  }
}
