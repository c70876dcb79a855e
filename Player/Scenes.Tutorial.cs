// The tutorial's hints, as the editor sets them up: the tutorial manager beside the game manager, its
// "UI Tutorial" panel (kept across scenes), a hint's icon, which opens its window when clicked, and the
// window, whose buttons close the hint (confirmed, the next of its chain follows) or hide it for later.
// Blank placeholder art. The arrows that point at what a hint asks for.
using UnityEngine;

public static partial class Scenes {
  // Scene 1: the tutorial manager on the game manager's object.
  static void Tutorial(TutorialManager tutorial) {
    (tutorial.uiTutorial = new GameObject("UI Tutorial")).AddComponent<UIPanel>();
    var window = Fill(Prefab<TutorialWindowController>("Tutorial Window"), true);
    window.gameObject.AddComponent<UISprite>();
    Click(Go("tutorialCloseButton", window.transform, true).AddComponent<UIButton>(), window, "CloseWindow");
    Click(Go("tutorialHideButton", window.transform, true).AddComponent<UIButton>(), window, "HideWindow");
    var icon = Prefab<TutorialIconController>("Tutorial Icon");
    icon.gameObject.AddComponent<UISprite>();
    icon.gameObject.AddComponent<BoxCollider>();
    icon.tutorialWindowPrefab = window.gameObject;
    tutorial.tutorialIconPrefab = icon.gameObject;
    Fill(tutorial);
  }

  // The arrows that point at what the tutorial (or an event) asks for: an arrow's prefab, a blank
  // sprite, and the camera that places the arrows on the screen.
  static PointyArrowSystem Arrows(PointyArrowSystem arrows) {
    arrows.PointyArrowPrefabs.Add(Fill(Prefab<PointyArrow>("Pointy Arrow"), true).gameObject);
    return Fill(arrows, true);
  }
}
