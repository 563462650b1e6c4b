/*
 * Shared tuning values: colors, gameplay limits, frame and loading rates, feedback timings, the
 * save file name, resource and sound names, audio ranges, asset paths and feature flags. Most are
 * compile-time constants. The colors are static readonly because they are built by a method call
 * when the class loads. IAP_ENABLED, FB_ENABLED and TUTORIAL_ENABLED are plain static fields, so
 * they can be switched at runtime.
 */
using UnityEngine;

public class GameConfig
{
    static public readonly Color COLOR_WARNING = MathUtils.ColorFromRGBA(255, 180, 0, 255);
    static public readonly Color COLOR_OK = MathUtils.ColorFromRGBA(0, 255, 0, 255);
    /// <summary>
    /// Has the same value as COLOR_OK, but it is a separate field, so changing one leaves the other
    /// as it is.
    /// </summary>
    static public readonly Color COLOR_CONFIRM = MathUtils.ColorFromRGBA(0, 255, 0, 255);

    // Debug props
    public const bool DEBUG_MENU_ALLOWED = false;

    // Gameplay variables
    public const int LEVEL_CAP_SOFT = 50;

    // Others
    public const int TARGET_FRAMERATE = 60;
    /// <summary>
    /// Caps how many buildings load in a single frame, spreading the loading work over several
    /// frames.
    /// </summary>
    public const int BUILDINGS_TO_LOAD_PER_FRAME = 5;
    public const int MIN_NUM_OF_PEOPLE = 15;

    // feedback
    public const float FLOAT_AWAY_LIFETIME = 1.75f;
    public const float FLOAT_AWAY_SPEED = 2.25f;

    // persistence
    public const string GAME_WORLD_DEFAULT_FILE_NAME = "GameWorldSave9.dat";

    public const float YZ_MENU_FADE_TME = 0.25f;

    public const int MAX_ACTIVE_QUESTS = 9;

    // Resources:
    public const string RESOURCE_ID_WATER = "Water";

    // Audio / Sounds
    public const float AUDIO_VOLUME_MUSIC = 0.5f;
    public const float AUDIO_VOLUME_SFX = 0.25f;
    public const string SFX_TOUCHDOWN = "SFX_ButtonTouchDown";
    public const string SFX_TOUCHUP = "SFX_ButtonPress";
    /// <summary>
    /// The listener height range runs from -10 up to 35, and the minimum must stay below the
    /// maximum.
    /// </summary>
    public const float AUDIO_LISTENER_HEIGHT_MIN = -10f;
    public const float AUDIO_LISTENER_HEIGHT_MAX = 35f;


    // UI Scaling
    public const float IPAD_ASPECT_SCALE = 0.8f;

    // Crafting
    public const int MAX_CRAFTING_SLOTS = 4;

    // Built Template Scaling
    public const string BUILDING_FALLBACK_ICON_PATH = "SVG/PNG/BuildingRenders/TestCube_3x3";

    // FB
    public const int FB_POSTCARDS_COUNT = 5;

    // time between fetches
    public const int FB_MESSAGE_FETCH_COOLDOWN = 30;
    /// <summary>
    /// The fetch frequency of 1800 is sixty times the 30 cooldown.
    /// </summary>
    public const int FB_MESSAGE_FETCH_FREQUENCY = 1800;

    public static bool IAP_ENABLED = true;
    public static bool FB_ENABLED = true;

    public const bool QUEST_MANAGER_REPORT_FILTER_RESULTS = false;

    // Tutorial
    public static bool TUTORIAL_ENABLED = true;
    public const int TUTORIAL_OVERRIDE_HARVEST_TIME = 10;
    public const int TUTORIAL_LEVEL_BLOCK = 3;

    public const bool ENABLE_SELECTION_POST_EFFECT = false;
}
