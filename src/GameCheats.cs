/// <summary>
/// Static, changeable switches kept in one place for other code to read or toggle at runtime. All
/// of them start false except OBEY_SOFT_CAP. Nothing in this class acts on them itself.
/// </summary>
public class GameCheats
{
    public static bool BYPASS_BUILD_TIMES = false;
    public static bool BUILD_MENU_IS_FREE= false;
    public static bool SKIP_HARVEST_TIME = false;
    public static bool SKIP_CRAFTING_TIME = false;
    public static bool CRAFTING_IS_FREE = false;
    public static bool IGNORE_STORE_LIMIT = false;
    public static bool CAN_MOVE_ANYTHING = false;
    public static bool CAN_SELECT_ANYTHING = false;
    public static bool CAN_REMOVE_ANYTHING = false;
    public static bool CAN_BUILD_ANYTHING = false;
    public static bool CAN_BUILD_ANYWHERE = false;
    public static bool LAYOUT_SCAVEGABLES = false;
    public static bool SHOW_ALL_QUESTS_AT_BOARD = false;
    public static bool OBEY_SOFT_CAP = true;
};
