/// <summary>
/// Parts of the HUD, menus and context buttons that the tutorial reveals one by one
/// (QuestManager.GetElementVisibility / SetElementVisibility).
/// </summary>
public enum UIElement
{
	eAction_HarvestEntryPoint,
	eBuild_OpenClose,
	eContext_CampFireInfo,
	eContext_Harvest,
	eContext_Remove,
	eContext_SpeedUp,
	eHUDCampFire_Notification,
	eHUD_Achievements,
	eHUD_Alert,
	eHUD_Coins,
	eHUD_Inbox,
	eHUD_Notifications,
	eHUD_People,
	eHUD_Premium,
	eHUD_QuestBoard,
	eHUD_SeasonPips,
	eHUD_Settings,
	eHUD_XP,
	eIndicators_CharacterMessages,
	eMenu_StoreHouse,
	eMenu_ToolShed,
}
