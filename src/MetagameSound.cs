/// <summary>
/// Indexes metagame sound cues grouped by sound set: button clicks, warp and warning sounds,
/// inventory handling cues, star map cues, low-fi clicks, soft notifications, tech tree sounds and
/// trade sounds.
/// </summary>
public enum MetagameSound
{
    /// <summary>
    /// none is -1, so a field can hold no sound while hoverSmall, the first real cue, takes 0.
    /// </summary>
    none = -1,

    //Audio Names
    hoverSmall,
    clickButton,
    hoverButton,
    click01,
    click02,
    click03,
    click04,
    click05,
    click06,
    click07,
    click08,
    click09,
    click10,
    click11,
    click12,
    click13,
    click14,
    click15,
    click16,
    click17,
    click18,
    click19,
    click20,
    click21,
    click22,
    click23,
    click24,
    click25,
    click26,
    click27,
    click28,

    /// <summary>
    /// Values count on without gaps: click01 is 3 and click28 is 30, so warpLoop lands on 31.
    /// </summary>
    warpLoop,
    warpStop,
    warpStart,
    warningBox,

    //Inventory sounds
    INV_blade,
    INV_small_bullet_gun,
    INV_armor_heavy,
    INV_energy_crystal,
    INV_armor_light,
    INV_armor_heaviest,
    INV_small_blade,
    INV_helmet_heavy,
    INV_helmet_light,

    //Star Map Sounds
    disintegrate,
    materialize,
    missionStart,

    // SciFi_Interface_Clicks_SET2_9
    INV_device1,
    INV_device2,
    INV_heavy1,
    INV_heavy2,
    INV_heavy3,
    INV_medium1,
    INV_medium2,
    INV_medium3,
    INV_medium4,
    INV_small1,
    INV_small2,
    INV_small3,
    INV_small_energy_gun,
    INV_medium_heavy1,
    INV_medium_heavy2,

    //Low Fi Sounds
    load_matter,
    /// <summary>
    /// Low-fi names are not in numeric order; click_short05 is 63 while click_short01 comes later
    /// at 66, so sorting by name does not match the values.
    /// </summary>
    click_short05,

    click_short09,
    downer1,
    click_short01,
    downer2,
    downer4,
    click_short10,
    downer3,
    click_short08,
    click_short06,
    click_short02,
    click_short04,
    downer5,
    click_short07,
    click_short03,
    low1,
    lofi_go_back_3,
    low4,
    lofi_click_action2,
    lofi_click_action4_error,
    lofi_go_back_1,
    lofi_click_action3_error,
    low3,
    lofi_go_back2,
    low2,
    lofi_go_back4,
    lofi_click_action1,
    mainmenuhover,
    mainmenunotification,
    mainmenuclick2,
    mainmeuclick,

    //Soft notifications
    upper2,
    softdrone3_harder,
    notification4_long_drama,
    notification_ready3,
    notification3_more_errorish,
    upper5,
    softdrone2,
    notification_ready1,
    softdrone1,
    upper3,
    upper4,
    softdrone4,
    notification5_severe_alert,
    upper1,
    notification2,
    notification_ready4,
    notification_ready2,
    notification_ready6_more_errorish,
    notification_ready5,
    notification1,

    //Click 13
    click13_low,

    //Gallery asset
    QDT_activation,
    techtree_confirm,
    techtree_select,
    techtree_unable_to_select,

    buyItem1,
    sellItem,
    transferItem,

    /// <summary>
    /// buyItem2 and sellItem2 are separate values, 122 and 123, alongside buyItem1 and sellItem.
    /// </summary>
    buyItem2,
    sellItem2,
    gearButton,
    buildModule,
	/// <summary>
	/// numSounds sits last and equals 126, the number of cues from hoverSmall at 0 to buildModule
	/// at 125; adding a member before it changes its value.
	/// </summary>
	numSounds
}
