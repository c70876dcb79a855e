using System.IO;
using UnityEngine;
using Xunit;

public class MetaTests {
  // Steam and the network manager, which the menu holds before any of the meta game's managers.
  static GameObject Menu() {
    EngineHost.Reset();
    Steamworks.SteamStandIn.SignInOwner(7656119, "Tester");
    new GameObject("steam").AddComponent(typeof(GameManager).Assembly.GetType("SteamManager"));
    var m = new GameObject("managers");
    m.AddComponent<NetworkManager>();
    EngineHost.RunFrame();
    return m;
  }

  static T Data<T>(GameObject m, string file) where T : DataHandler<T> {
    var h = m.AddComponent<T>();
    h.dataFiles = new[] { file };
    h.ignoreFromChecksum = new string[0];
    return h;
  }

  // The objects of the meta game that its managers look up: data handlers, the game manager with
  // the ship (disabled, so its Start that lays out the galaxy map stays out) and the local tech tree.
  static GameManager MetaGame() {
    var m = Menu();
    m.SetActive(false);
    m.AddComponent<ModifierHandler>();
    m.AddComponent<GameDataManager>().handlers = new MonoBehaviour[] { Data<MapQuestManager>(m, "questitems"),
      Data<LootHandler>(m, "lootlist"), Data<LootTableHandler>(m, "loottables"), Data<ShipLayoutManager>(m, "shiptemplates") };
    m.AddComponent<NameGenerator>();
    m.AddComponent<PaperdollManager>();
    m.AddComponent<ProgressManager>();
    m.SetActive(true);
    EngineHost.RunFrame();
    var g = new GameObject("game");
    g.SetActive(false);
    g.AddComponent<Ship>();
    var gm = g.AddComponent<GameManager>();
    gm.enabled = false;
    g.SetActive(true);
    TechTree.Create(1);
    return gm;
  }

  [Fact]
  public void ANewCrewMemberGetsAClassAndGearWithinWhatTheyCanCarry() {
    MetaGame();
    for (int i = 0; i < 10; i++) {
      var c = Singleton<CrewManager>.instance.CreateRandom(1);
      Assert.NotEqual(CharacterClass.none, c.stats.characterClass);
      Assert.NotEqual(InventoryWeaponItem.empty, c.weapon);
      Assert.True(c.actualStats.RemainingWeight() >= 0, c.name);
      Assert.False(string.IsNullOrEmpty(c.name));
    }
    Assert.Equal(10, Singleton<CrewManager>.instance.crew.Count);
  }

  [Fact]
  public void OptionsAppliedInTheMenuComeBackFromConfigXmlOnTheNextStart() {
    Menu();
    Singleton<SettingsManager>.DestroyInstance();
    Singleton<InputManager>.DestroyInstance();
    File.Delete(SettingsManager.userPath + "config.xml");
    var s = Singleton<SettingsManager>.CreateInstance();
    Assert.Equal(0.6f, s.musicLevel);
    s.SetSoundOptions(0.25f, 0.75f);
    s.SetNetworkVisibility(NetworkVisibility.inviteOnly);
    s.SetLowHPWarningLimit(0.9f);
    s.SetAutoRun(false);
    Singleton<InputManager>.instance.SetBind(InputAction.chat, (int)KeyCode.Q);
    s.ApplySettings();

    Singleton<SettingsManager>.DestroyInstance();
    Singleton<InputManager>.DestroyInstance();
    s = Singleton<SettingsManager>.CreateInstance();
    Assert.Equal(0.25f, s.musicLevel);
    Assert.Equal(0.75f, s.soundLevel);
    Assert.Equal(NetworkVisibility.inviteOnly, s.networkVisibility);
    Assert.Equal(SettingsManager.LowHPWarningMaxLimit, s.LowHPWarningLimit);
    Assert.False(s.autoRun);
    Assert.Equal((int)KeyCode.Q, Singleton<InputManager>.instance.GetKeyBind(InputAction.chat));
  }

  [Fact]
  public void LanguageLooksATextUpByItsKeyAndKeepsTextsItDoesNotKnow() {
    string cwd = Directory.GetCurrentDirectory(), dir = Path.Combine(Path.GetTempPath(), "lang" + System.Guid.NewGuid());
    Directory.CreateDirectory(Path.Combine(dir, "Language"));
    File.WriteAllText(Path.Combine(dir, "Language", "Default.tsv"), "Key\tText\nstr0007\tCrew\n");
    File.WriteAllText(Path.Combine(dir, "Language", "English.tsv"), "Key\tText\nstr0007\tMiehistö\n");
    Directory.SetCurrentDirectory(dir);
    try {
      Language.ReverseDictionary.Clear();
      Language.DictionaryCollection.Clear();
      Assert.Equal("Miehistö", Language.GetTranslationByOriginal("Crew"));
      Assert.Equal("Ship", Language.GetTranslationByOriginal("Ship"));
      Assert.Equal("No translation found!", Language.GetTranslationByKey("str0008"));
      Assert.Equal("str0008", Language.AddToReverseDictionary("Ship"));
    } finally {
      Directory.SetCurrentDirectory(cwd);
      Language.ReverseDictionary.Clear();
      Language.DictionaryCollection.Clear();
    }
  }
}
