/// <summary>
/// String identifiers for game events. They cover selection, moving the camp fire or buildings,
/// season change, building damage, repair, refresh and renderer disabling, quests, Facebook message
/// fetching, opening the harvest, store, speed-up and missing-materials menus, harvest progress, a
/// full store, building and jetty clicks, building completion, stat updates, achievements, local
/// notifications, closing the level-up screen and language choice. Each one is a const string, so
/// its value is compiled into every place that uses it, and changing a value means recompiling code
/// built against it. Most values are short abbreviations, while the two selection events use full
/// words. All values are currently distinct. Any new value must stay unique, or two events would
/// share one string and anything matching on it could not tell them apart.
/// </summary>
public class GameEvents
{
    public const string GAME_EVENT_ID_SELECT_BUILDING = "SelectBuilding";
    public const string GAME_EVENT_ID_CLEAR_SELECTION = "ClearSelection";

    public const string GAME_EVENT_CAMP_FIRE_MOVED = "cfmove";
    public const string GAME_EVENT_BUILDING_MOVED = "bmove";

    public const string GAME_EVENT_SEASON_CHANGE = "season";

    public const string GAME_EVENT_DAILY_DAMAGE = "dlydmg";
    public const string GAME_EVENT_DAMAGE_ALL_BUILDINGS = "dmgall";
    public const string GAME_EVENT_REPAIR_ALL_BUILDINGS = "repall";
    public const string GAME_EVENT_LOD_DISABLE_ALL_BUILDING_RENDERERS = "loddisall";

    public const string GAME_EVENT_REFRESH_ALL_BUILDINGS = "refall";

    public const string GAME_EVENT_QUESTS_REFRESHED         = "qstref";
    public const string GAME_EVENT_QUESTS_CLAIMED           = "qstClaim";

    public const string GAME_EVENT_QUEST_COMPLETE           = "qstComp";

    public const string GAME_EVENT_FACEBOOK_FETCHING_MESSAGES = "fbfetch";
    public const string GAME_EVENT_FACEBOOK_RECIEVED_MESSAGES = "fbreciv";
    public const string GAME_EVENT_FACEBOOK_REMOVED_MESSAGES = "fbremv";

    public const string GAME_EVENT_OPEN_HARVEST             = "opnhvst";
    public const string GAME_EVENT_OPEN_STORE               = "opnstore";
    public const string GAME_EVENT_OPEN_SPEEDUP             = "openspd";
    public const string GAME_EVENT_OPEN_MISSING_MATERIALS   = "opnmissm";


    public const string GAME_EVENT_HARVEST_COMPLETE         = "hvstcmp";
    public const string GAME_EVENT_HARVEST_RETURNED         = "hvstret";
    public const string GAME_EVENT_HARVEST_COLLECTED        = "hvstcol";

    public const string GAME_EVENT_STORE_FULL               = "strful";
    public const string GAME_EVENT_BUILDING_SELECTED        = "bsel";
    public const string GAME_EVENT_JETTY_CLICKED            = "jtyclik";

    public const string GAME_EVENT_BUILDING_COMPLETE        = "bldcmplt";

    public const string GAME_EVENT_STAT_UPDATED             = "statup";

    public const string GAME_EVENT_ACHIEVEMENT_REPORTED     = "achvrep";
    public const string GAME_EVENT_ACHIEVEMENT_CLAIMED      = "achClaim";
    public const string GAME_EVENT_ACHIEVEMENS_LOADED       = "achvload";

    public const string GAME_EVENT_QUEUE_LOCAL_NOTIFICATIONS = "queLN";
    public const string GAME_EVENT_LEVEL_UP_CLOSED          = "lvlClose";

    public const string GAME_EVENT_LANGUAGE_SELECTED        = "langSel";
}
