// Scene 1's quest screen and distress panel as the editor sets them up: the map tab (request
// missions, the quest-giver dropdown, choose team, start, the map centred on the ship or the boss),
// the crew list and the landing party, the team tab (select all, the ASS level dropdown, start),
// and the distress panel's buttons.
using UnityEngine;

public static partial class Scenes {
  // Before the rest of the quest screen is filled: its two tabs' panels and what the player works
  // on them.
  static QuestScreen Quest(QuestScreen quest) {
    quest.mapPanel = Add<UIWidget>("mapPanel", quest.transform);
    quest.teamPanel = Add<UIWidget>("teamPanel", quest.transform);
    GameObject map = quest.mapPanel.gameObject, team = quest.teamPanel.gameObject;
    quest.tabMap = Tab("tabMap", quest, "ProcessMapTab");
    quest.tabTeam = Tab("tabTeam", quest, "ProcessTeamTab");
    // The select-location button and the start button, whose sprite goes with its label, lie
    // together under the map area's right end, off the map.
    quest.selectLocButton = Button("selectLocButton", map, quest, "ProcessTeamTab");
    quest.selectLocationButtonText = Add<UILabel>("Label", quest.selectLocButton.transform);
    quest.startButton = Button("startButton", map, quest, "StartQuest");
    quest.selectLocButton.transform.localPosition = quest.startButton.transform.localPosition = new Vector3(560, -330);
    quest.startButton.gameObject.AddComponent<BoxCollider>();
    Add<UILabel>("Label", quest.startButton.transform);
    // The buttons that centre the galaxy map on the ship and on the boss planet, beside them.
    Button("focusShipButton", map, quest, "FocusGalaxyMapOnPlayerShip").transform.localPosition = new Vector3(400, -330);
    Button("focusBossButton", map, quest, "FocusGalaxyMapOnBossPlanet").transform.localPosition = new Vector3(460, -330);
    // The quest givers (filled in by the galaxy map): its request button, which pulses while a
    // giver has missions, and its dropdown, a button with its label, in a box of its own under the
    // map area's left end.
    quest.RequestMissionsButtonObject = Add<UIButton>("rqstMssnBttn", map.transform).gameObject;
    Add<UILabel>("Label", quest.RequestMissionsButtonObject.transform);
    quest.requestMissionsTweener = quest.RequestMissionsButtonObject.AddComponent<TweenScale>();
    quest.QuestGiversButtonObject = Go("Quest Givers", map.transform);
    quest.QuestGiversButtonObject.transform.localPosition = new Vector3(-560, -330);
    quest.QuestGiversActualButtonObjectBecauseSomeoneDecidedToTrollWithTheOtherObject = Dropdown("QuestGiversDropdown", quest.QuestGiversButtonObject.transform).gameObject;

    // A crew member clicked or dragged in one list is dropped on the other: a list whose scroll
    // view's grid takes it. The crew list and the landing party lie side by side under the map
    // area. The lists stay laid out while the map tab is shown, which orders the crew.
    quest.crewGrid = List("Crew List", quest.gameObject, -460, out quest.crewScrollView);
    quest.teamGrid = List("Landing Party List", quest.gameObject, 460, out quest.landingPartyScrollView);
    Add<UILabel>("Label", Button("selectAllPartyMembersButton", team, quest, "SelectAllMembers").transform);
    quest.actualStartButton = Button("actualStartButton", team, quest, "StartQuest");
    quest.actualStartButton.gameObject.AddComponent<BoxCollider>();
    quest.actualStartButtonLabel = Add<UILabel>("Label", quest.actualStartButton.transform);
    quest.assLevelDropdownList = Dropdown("assLevelDropdownList", quest.transform);
    Changed(quest.assLevelDropdownList, quest, "OnAssLevelDropdownValueChange");
    // Its label shows the level picked.
    quest.assLevelDropdownList.onChange.Add(new EventDelegate(quest.assLevelDropdownList.GetComponentInChildren<UILabel>(), "SetCurrentSelection"));
    return quest;
  }

  // The galaxy map's quest givers, on the quest screen's map tab: the request button and the
  // dropdown, whose choice is the giver asked and its label.
  static GalaxyMap QuestGivers(GalaxyMap galaxy, QuestScreen quest) {
    Click(galaxy.rqstMssnBttn = quest.RequestMissionsButtonObject.GetComponent<UIButton>(), galaxy, "RequestMissions");
    GameObject givers = quest.QuestGiversActualButtonObjectBecauseSomeoneDecidedToTrollWithTheOtherObject;
    galaxy.QuestGiversDropdown = givers.GetComponent<UIPopupList>();
    galaxy.qstGvrBttn = givers.AddComponent<UIButton>();
    galaxy.qstGvrLbl = givers.GetComponentInChildren<UILabel>();
    Changed(galaxy.QuestGiversDropdown, galaxy, "OnQuestGiverDropdownValueChanged");
    galaxy.QuestGiversDropdown.onChange.Add(new EventDelegate(galaxy, "RefreshQuestGiverDropdownLabel"));
    return galaxy;
  }

  // The distress button on the quest screen, and the distress window, hidden until a signal: its
  // texts and buttons (switch the signal off, accept with a team, ignore).
  static DistressHandler Distress(DistressHandler distress, QuestScreen quest) {
    Click(quest.distreassButton, distress, "ToggleDistressSignal");
    GameObject box = distress.distressBox = Hidden(Go("distressBox", distress.transform));
    distress.uiBlocker = Hidden(Go("uiBlocker", distress.transform));
    distress.titleLabel = Add<UILabel>("titleLabel", box.transform);
    distress.messageLabel = Add<UILabel>("messageLabel", box.transform);
    distress.deactivateButton = Button("deactivateButton", box, distress, "ToggleDistressSignal").gameObject;
    distress.teamSelectionButton = Button("teamSelectionButton", box, distress, "OnTeamSelectButtonPressed").gameObject;
    distress.denyButton = Button("denyButton", box, distress, "IgnoreDistressEvent").gameObject;
    distress.denyButtonLabel = Add<UILabel>("Label", distress.denyButton.transform);
    return distress;
  }

  static UIToolTipButton Tab(string name, QuestScreen quest, string method) {
    var tab = Add<UIToolTipButton>(name, quest.transform);
    Add<UILabel>("Label", tab.transform);
    Click(tab, quest, method);
    return tab;
  }

  // A popup list as a button with its collider and label.
  static UIPopupList Dropdown(string name, Transform parent) {
    var list = Add<UIPopupList>(name, parent);
    list.gameObject.AddComponent<BoxCollider>();
    Add<UILabel>("Label", list.transform);
    return list;
  }

  // A popup list's onChange that hands the list's new value to method on target.
  static void Changed(UIPopupList list, MonoBehaviour target, string method) {
    var changed = new EventDelegate(target, method);
    changed.parameters[0] = new EventDelegate.Parameter(list, "value");
    list.onChange.Add(changed);
  }

  // A list 880 by 120 pixels at x, under the map area: its widget, above the map's and below the
  // cards', and collider take the pointer over it (a card dropped there); its scroll view's panel
  // clips it; its grid's cards lie 90 pixels apart.
  static UISortableGrid List(string name, GameObject panel, float x, out UIScrollView view) {
    var list = Add<UIDragDropContainer>(name, panel.transform);
    list.transform.localPosition = new Vector3(x, -440);
    var area = list.gameObject.AddComponent<UIWidget>();
    area.SetDimensions(880, 120);
    area.depth = -1;
    list.gameObject.AddComponent<BoxCollider>().size = new Vector3(880, 120, 0);
    view = Add<UIScrollView>("Scroll View", list.transform);
    var clip = view.gameObject.AddComponent<UIPanel>();
    clip.clipping = UIDrawCall.Clipping.SoftClip;
    clip.baseClipRegion = new Vector4(0, 0, 880, 120);
    var grid = Add<UISortableGrid>("Grid", view.transform);
    grid.cellWidth = 90;
    list.reparentTarget = grid.transform;
    return grid;
  }
}
