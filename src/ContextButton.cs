/// <summary>
/// One action offered in the context menu over a selected building. The id is what
/// Building.OnContextButton compares against and, with no title, the label tag shown.
/// </summary>
public class ContextButton
{
    /// <summary>
    /// Icon texture paths shared by several buildings' buttons.
    /// </summary>
    public class Icon
    {
        public const string Sell = "HUDIcon_Sell.png";
        public const string Info = "HUDIcon_Info.png";
        public const string Quests = "HUDIcon_Quests.png";
        public const string Scavenge = "HUDIcon_Scavenge.png";
        public const string Axe = "HUDIcon_Axe.png";
        public const string SpeedUp = "HUDIcon_SpeedUp.png";
        public const string Cross = "Close.png";
    }

    public string m_ID;
    public string m_Title;
    public string m_Icon;
    public bool m_CanPerformOnDamagedBuilding;
    public bool m_ForceShowGreyedOut;
    public bool m_AutoOpenIfOnlyOption;

    /// <summary>
    /// A plain button: usable on a destroyed building, never forced grey, never auto-run.
    /// </summary>
    public ContextButton(string id, string icon) : this(id, icon, true, false, false)
    {
    }

    public ContextButton(string id, string icon, bool canPerformOnDamagedBuilding, bool forceShowGreyedOut, bool autoOpenIfOnlyOption)
    {
        m_ID = id;
        m_Title = string.Empty;
        m_Icon = icon;
        m_CanPerformOnDamagedBuilding = canPerformOnDamagedBuilding;
        m_ForceShowGreyedOut = forceShowGreyedOut;
        m_AutoOpenIfOnlyOption = autoOpenIfOnlyOption;
    }

}
