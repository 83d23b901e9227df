// The game's settings: PlayerPrefs key names, server addresses (from the environment, loopback by default), design size, sounds.
using System;
using UnityEngine;

public static class AppConfig
{
    //PlayerPrefs keys
    public const string VERSION = "VERSION";
    public const string loginUserName = "loginUserName";
    /// <summary>
    /// Holds LANGUAGE_CN or LANGUAGE_EN; App.Awake writes LANGUAGE_CN when the key is absent, so a
    /// first run starts in Chinese.
    /// </summary>
    public const string LANGUAGE = "LANGUAGE";
    public const string NEWBIE_BATTLE = "NEWBIE_BATTLE";
    public const string NEWBIE_TEAM = "NEWBIE_TEAM";
    public const string SETTING_MUSIC = "SETTING_MUSIC";
    public const string SETTING_SOUND = "SETTING_SOUND";

    //PlayerPrefs[LANGUAGE] values
    public const string LANGUAGE_CN = "ch_cn";
    public const string LANGUAGE_EN = "en";

    //servers
    public static string HttpIP = setting("GAME_HTTP_IP", "http://127.0.0.1:8088/");
    /// <summary>
    /// Falls back to HttpIP's resolved value, not to its default; static fields initialise in
    /// textual order, so HttpIP is already set here. E.g. only GAME_HTTP_IP set: both fields hold
    /// that value.
    /// </summary>
    public static string _HttpIP = setting("GAME_VERSION_HTTP_IP", HttpIP);
    public static string serverIP = setting("GAME_SERVER_IP", "127.0.0.1");
    /// <summary>
    /// int.Parse throws on a non-numeric GAME_SERVER_PORT, which fails the type initializer, so
    /// every later use of AppConfig throws TypeInitializationException.
    /// </summary>
    public static int serverPort = int.Parse(setting("GAME_SERVER_PORT", "8089"));
    public const string tranformCode = "pelvabex";

    /// <summary>
    /// Design size in portrait, width 720 by height 1280.
    /// </summary>
    public static readonly Vector2 DEFAULT_RESOLUTION = new Vector2(720, 1280);
    public const string DEFALUT_FONT = "Arial";
    public const string SORT_LAYER_UI = "UI";

    //Resources/Audio
    public const string SOUND_BATTLE_FAIL = "battle-fail";
    public const string SOUND_BATTLE_WIN = "battle-win";
    public const string SOUND_BURNING = "burning";
    public const string SOUND_BUTTON_CLICK = "button-click";
    public const string SOUND_CLICK_INVAILD_POKER = "click-invalid-poker";
    public const string SOUND_CLOSE_ALERTVIEW = "close-alertview";
    public const string SOUND_EXPLODE = "explode";
    public const string SOUND_FREEZER = "freezer";
    public const string SOUND_GIFT = "gift";
    public const string SOUND_HIT_GOLDEN_EGG = "hit-golden-egg";
    public const string SOUND_MAGIC_WIND = "magic-wind";
    public const string SOUND_POO = "poo";
    public const string SOUND_RAIN = "rain";
    public const string SOUND_SHOW_ALERTVIEW = "show-alertview";
    public const string SOUND_SHOW_ROOM_POKER = "show-room-poker";
    public const string SOUND_TIME_TICK = "time-tick";

    /// <summary>
    /// Reads a process environment variable; an unset or empty one gives defaultValue, so an empty
    /// variable cannot blank a server address.
    /// </summary>
    static string setting(string name, string defaultValue)
    {
        string value = Environment.GetEnvironmentVariable(name);
        return string.IsNullOrEmpty(value) ? defaultValue : value;
    }
}
