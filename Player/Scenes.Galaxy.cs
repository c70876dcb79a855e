// Scene 1's galaxy map as the editor sets it up: the meta game's UI camera, the map in its scroll
// view, the camera that renders the map area, the markers of places out of view, the target info
// popup, the fuel converter's buttons and the salvage window.
using System;
using System.Linq;
using UnityEngine;

public static partial class Scenes {
  // The meta game's UI camera, as NGUI sets it up: orthographic over the UI root, which is scaled to
  // 2 units for the screen's height; it takes the pointer's events on the meta game's UI layer,
  // where the tooltip that follows the pointer finds it, and it is the camera through which the
  // meta game finds the pointer on its UI.
  static UICamera MetaGameUICamera(GameObject ui, Tooltip tooltip) {
    ui.transform.localScale = Vector3.one * 2f / Screen.height;
    var camera = Add<Camera>("Camera", ui.transform);
    camera.orthographic = true;
    camera.orthographicSize = 1;
    camera.nearClipPlane = -10;
    camera.cullingMask = 1 << ui.layer;
    tooltip.gameObject.layer = ui.layer;
    var ui3D = ui.AddComponent<MetaGame3DUIHandler>();
    ui3D.metaGameUICamera = camera;
    return ui3D.uiCamera = camera.gameObject.AddComponent<UICamera>();
  }

  // The galaxy map inside its scroll view, whose panel clips the map area in the middle of the
  // screen (the height that the map's render camera shows); the map's sprite takes the pointer
  // over the map, on the UI layer, where a drag moves the scroll view, and its targets, which are
  // added to it, do the same. The render camera stays over the map area while the scroll view
  // moves the map. The main screen's options panel and the map's UI blocker start hidden. The
  // map's sprite lies under the screens that open over it (their widgets are deeper), so that the
  // pointer finds theirs.
  static GalaxyMap GalaxyMapIn(GameObject ui, MainScreenHandler main) {
    var scroll = Add<UIGalaxyScrollView>("Galaxy Scroll View", ui.transform);
    scroll.movement = UIScrollView.Movement.Unrestricted;
    var panel = scroll.gameObject.AddComponent<UIPanel>();
    panel.clipping = UIDrawCall.Clipping.SoftClip;
    panel.baseClipRegion = new Vector4(0, 0, 1280, 560.616f);
    var galaxy = Add<GalaxyMap>("Galaxy Map", scroll.transform);
    galaxy.scrollView = scroll;
    galaxy.mapSprite = Add<UI2DSprite>("mapSprite", galaxy.transform);
    galaxy.mapSprite.gameObject.AddComponent<BoxCollider>();
    galaxy.mapSprite.depth = -10;
    (galaxy.scrollDragger = galaxy.mapSprite.gameObject.AddComponent<UIDragScrollView>()).scrollView = scroll;
    scroll.gameObject.layer = galaxy.gameObject.layer = galaxy.mapSprite.gameObject.layer = ui.layer;
    galaxy.uiCamera = ui.transform.Find("Camera").GetComponent<Camera>();
    galaxy.galaxyMapCamera = Add<Camera>("Galaxy Map Camera", ui.transform);
    galaxy.galaxyMapCamera.orthographic = true;
    galaxy.uiBlocker = Hidden(Go("uiBlocker", galaxy.transform));
    Hidden(main.OptionsPanel);
    return galaxy;
  }

  // The markers on the map area's edge, one for each place they track, on the quest screen's map
  // tab, and one of a quest planet's kind for each of the three missions a giver hands out at once
  // (GalaxyMap.GetValidQuestTargetList), each claiming its own: each shows its icon (a widget above
  // the map's, with its collider) while its place is out of view; a click on a quest planet's or the
  // abyss's focuses the map on it.
  static void LocationIndicators(QuestScreen quest) {
    var places = (GalaxyMapLocationIndicator.Locations[])Enum.GetValues(typeof(GalaxyMapLocationIndicator.Locations));
    foreach (var place in places.SelectMany(p => Enumerable.Repeat(p, p == GalaxyMapLocationIndicator.Locations.CompanyQuestPlanet || p == GalaxyMapLocationIndicator.Locations.PrimordialQuestPlanet ? 3 : 1))) {
      var marker = Add<GalaxyMapLocationIndicator>(place + " Indicator", quest.mapPanel.transform);
      marker.trackLocation = place;
      (marker.icon = Pointed(marker.gameObject.AddComponent<UI2DSprite>(), 40)).depth = 5;
    }
  }

  // The target info popup that a hovered target shows, hidden until then; the targets are given it,
  // as its background and text are found under it.
  static void TargetInfo(GalaxyMap galaxy) {
    var info = Add<GalaxyMapTargetInfo>("GalaxyMapTargetInfo", galaxy.transform);
    info.popupBackground = Add<UISprite>("Background", info.transform);
    Add<UILabel>("Text", info.transform);
    galaxy.galaxyMapTargeInfo = Hidden(Fill(info).gameObject);
    foreach (GameObject target in new[] { galaxy.planetPrefab, galaxy.wormholePrefabs[0] })
      target.GetComponent<GalaxyMapItemController>().galaxyMapTargeInfo = galaxy.galaxyMapTargeInfo;
  }

  // The fuel converter's buttons (shown once their technology is researched), each with its
  // tooltip, toggle matter or research points as the fuel paid.
  static FuelConverter FuelConverterButtons(FuelConverter fuel) {
    fuel.matterConversionButton = Button("matterConversionButton", fuel.gameObject, fuel, "ToggleMatterConversion");
    fuel.rpConversionButton = Button("rpConversionButton", fuel.gameObject, fuel, "ToggleRpConversion");
    foreach (UIButton button in new[] { fuel.matterConversionButton, fuel.rpConversionButton }) Add<UILabel>("Label", button.transform);
    fuel.matterConversionTooltip = fuel.matterConversionButton.gameObject.AddComponent<ShowTooltip>();
    fuel.rpConversionTooltip = fuel.rpConversionButton.gameObject.AddComponent<ShowTooltip>();
    return Fill(fuel);
  }

  // The salvage window of a claimed enemy ship, hidden until the meta game opens it: its blocker
  // and its box, whose salvage button starts the salvage and whose exit button closes it.
  static SalvageManager Salvage(SalvageManager salvage) {
    salvage.salvageRoot = Hidden(Go("salvageRoot", salvage.transform));
    salvage.uiBlocker = Hidden(Go("uiBlocker", salvage.salvageRoot.transform));
    salvage.blockerAlpha = salvage.uiBlocker.AddComponent<TweenAlpha>();
    (salvage.blockerAlphaTweener = salvage.salvageRoot.AddComponent<UIPlayTween>()).tweenTarget = salvage.uiBlocker;
    GameObject box = salvage.salvageShipBox = Hidden(Go("salvageShipBox", salvage.salvageRoot.transform));
    salvage.salvageButton = Button("salvageButton", box, salvage, "OnSalvageButtonPressed").gameObject;
    salvage.exitButton = Button("exitButton", box, salvage, "OnKeepExploringButtonPressed").gameObject;
    salvage.exitLabel = Add<UILabel>("Label", salvage.exitButton.transform);
    salvage.itemsListLabel = Add<UILabel>("itemsListLabel", box.transform);
    salvage.progressBar = Hidden(Go("progressBar", box.transform)).AddComponent<UIProgressBar>();
    salvage.progressBarLabel = Add<UILabel>("Label", salvage.progressBar.transform);
    salvage.alphaTweener = salvage.progressBarLabel.gameObject.AddComponent<TweenAlpha>();
    return salvage;
  }
}
