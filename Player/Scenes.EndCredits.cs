// Scene 3, EndCredits: the credits that roll once the crew has gone through the stable wormhole.
using UnityEngine;

public static partial class Scenes {
  // Under "UI Root": the credits' scroll view, filled from Data/Credits.xml by the menu's credits
  // handler (here without the menu's settings and scroll reset), scrolled by EndCreditsScroller from
  // below the view to past its last line, and the label that tells a multiplayer crew whom it waits
  // for.
  public static void EndCredits() {
    var ui = new GameObject("UI Root");
    ui.AddComponent<UIRoot>();
    Add<Camera>("Camera", ui.transform).gameObject.AddComponent<UICamera>();
    var scroller = Add<EndCreditsScroller>("End Credits", ui.transform);
    scroller.scrollView = Add<UIScrollView>("Credits Scroll View", scroller.transform);
    scroller.panel = scroller.scrollView.gameObject.AddComponent<UIPanel>();
    scroller.startOffset = -400f;
    scroller.endOffset = 400f;
    scroller.multiplayerLabel = Add<UILabel>("Multiplayer Label", scroller.transform);
    scroller.multiplayerLabelAlphaTween = Off(scroller.multiplayerLabel.gameObject.AddComponent<TweenAlpha>());
    var credits = scroller.gameObject.AddComponent<MainMenuCreditsHandler>();
    credits.EndCreditsBypass = true;
    credits.ScrollViewObject = scroller.scrollView.gameObject;
    credits.CreditsHeaderPrefab = Prefab<UILabel>("Header").gameObject;
    credits.CreditsNamePrefab = Prefab<UILabel>("Name").gameObject;
  }
}
