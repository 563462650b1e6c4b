/*
 * A slide-out HUD panel for sending one to five idle people to harvest the currently selected
 * building. EnterPage reads the building and its desired HarvestAction, clamps the available
 * people to the five rows, and fills the reward, tool and consumable panels through UpdateItems
 * and SetPeopleSelected. Process polls the shared MenuEvent slot each frame, filters it through an
 * optional whitelist, and routes the row, harvest, equip, consumable and exit buttons.
 * StartHarvest checks people, tool and XP level, then passes the water and consumable cost to
 * Economy.SpendResources with PaidForHarvestCallback, which allocates the people, starts the
 * harvest and returns to the HUD. m_HarvestTarget and m_HarvestAction are set in EnterPage and are
 * read by Process, StartHarvest and the callback.
 */
using UnityEngine;
using System.Collections.Generic;
using Jet;
using Jet.SVG;
using Jet.Menus;
using Debug = Jet.Debug;

//---------------------------------------------------------------------------------------------------------
// MenuLayerHUDHarvest
//---------------------------------------------------------------------------------------------------------
public class MenuLayerHUDHarvest : MenuLayerSlideOutMenu
{
    /// <summary>
    /// StartHarvest requires the player to hold at least this many of the current season's tool
    /// resource before any cost is spent.
    /// </summary>
    private const int c_RequiredNumberOfTools = 1;
    public delegate void OnCommitHarvest();

    /// <summary>
    /// The building read from GameWorld's selection in EnterPage; ExitPage sets it back to null.
    /// </summary>
    private HarvestableBuilding m_HarvestTarget = null;
    private HarvestAction m_HarvestAction;

    /// <summary>
    /// The five person rows built in Instance, where row index i stands for sending i + 1 people.
    /// </summary>
    private List<PersonItem> m_People = new List<PersonItem>();
    /// <summary>
    /// The idle-people count clamped to m_People.Count; rows at or above this index are greyed, and
    /// Process refreshes it while the page has focus.
    /// </summary>
    private int m_AvailablePeople = 0;
    /// <summary>
    /// Zero means no row is chosen; otherwise it is 1 to 5 and matches the chosen row index plus
    /// one.
    /// </summary>
    private int m_PeopleSelected = 0;

    //Top Row Items
    private HarvestItem m_Reward;

    //Col Left Row 2
    private HarvestItem m_Equip;

    //Col Two Row 3
    private HarvestItem m_Consumable;

    private SVGPanel m_ButtonBG;
    private SVGText m_ButtonText;
    private SVGText m_Title;
    private SVGEntity m_ExitButton;

  
    private SVGEntity m_Root;

    /// <summary>
    /// When empty every action passes; once anything is added, Process consumes and drops any event
    /// not listed.
    /// </summary>
    private List<MenuAction> m_MenuActionWhitelist = new List<MenuAction>();

    /// <summary>
    /// These values are the MenuEvent ids; eOne to eFive must stay consecutive because Process
    /// subtracts eOne to get the row index.
    /// </summary>
    public enum MenuAction
    {
        eExit          = 601,
        eHarvest       = 602,
        eOne           = 603,
        eTwo           = 604,
        eThree         = 605,
        eFour          = 606,
        eFive          = 607,
        eEquip         = 608,
        eConsumable    = 609
    };

    // Create any items that are needed for this object before we a are fully instanced.
    public override bool Instance()
    {
        bool ret = base.Instance();

        m_ButtonBG = GetSVGResource().Find("Button01_006") as SVGPanel;
        m_ButtonText = GetSVGResource().FindText("Harvest");
        m_Title = GetSVGResource().FindText("VAR:HarvestTitle");

        m_Reward     = new HarvestItem(GetSVGResource(), "Reward");
        m_Equip      = new HarvestItem(GetSVGResource(), "Equip");
        m_Consumable = new HarvestItem(GetSVGResource(), "Consumable");

        // Looks up People1 to People5, so the row count also caps how many people can be sent.
        for (int i = 0; i < 5; ++i)
        {
            m_People.Add(new PersonItem(GetSVGResource(), "People" + (i + 1)));
        }

        m_ExitButton = GetSVGResource().Find("Exit_Null");
        
        m_Root = GetSVGResource().GetHierarchy().GetRoot();

        return ret;
    }

    public override void EnterPage()
    {
        base.EnterPage();

        // Hidden on entry; UpdateItems shows it again when the action has a consumable, and
        // SetPeopleSelected does so for a water cost.
        m_Consumable.SetVisible(false);
        // The asserts only report; the lines after them dereference the target and the action
        // either way.
        m_HarvestTarget = GameWorld.GetInstance().GetSelectedBuilding() as HarvestableBuilding;
        Debug.Assert(m_HarvestTarget != null, "Can't harvest if no harvestable building is selected");

        m_HarvestAction = HarvestDatabase.Instance().GetAction(m_HarvestTarget.GetDesiredHarvestAction());
        Debug.Assert(m_HarvestAction != null, "Can't harvest if no DesiredHarvestAction is selected");

        // Prefers the dictionary phrase keyed by ActionId and, when that lookup returns null,
        // falls back to the season's resource id used as a text tag.
        string harvestTitle = DictionaryManager.GetPhraseFromDefultDictionary(m_HarvestAction.ActionId);
        if (harvestTitle != null)
        {
            m_Title.SetText(harvestTitle);
        }
        else
        {
            m_Title.SetTextTag( m_HarvestAction.GetResourceId(Singleton<WeatherManager>.Instance().GetCurrentSeason()) );
        }
        m_Reward.m_Title.SetVisible(false);

        m_AvailablePeople = GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount();
        // For example, 8 idle people become 5, one per row.
        if (m_AvailablePeople > m_People.Count)
        {
            m_AvailablePeople = m_People.Count;
        }

        UpdateItems();

        // Each entry starts with no row chosen, which dims the button and shows +0 with the "no
        // people" text.
        SetPeopleSelected(0);

        if( MenuRoot.Instance().IsIPadAspect() )
        {
			// On iPad-aspect screens the whole window is drawn at 0.8 scale.
			GetSVGResource().Find("Window_Null").SetScale( 0.8f );
        }

        // Reports the opening of this panel together with the building's database id.
        EventManager.Instance().TriggerEvent("opnhvst", m_HarvestTarget.GetDatabaseID() );
    }

    public override bool ExitPage(Jet.Menus.eMenuAction action = Jet.Menus.eMenuAction.eAction_Select)
    {
        if (!base.ExitPage(action))
        {
            return false;
        }

        m_HarvestTarget = null;

        return true;
    }

    public override bool Animate()
    {
        return base.Animate();
    }

    /// <summary>
    /// Runs as the spend delegate given to SpendResources in StartHarvest. It finds the first
    /// chosen row again (row index 2 means 3 people), allocates that many people to m_HarvestTarget
    /// for harvesting, starts the harvest, clears the world selection and returns to the HUD, so
    /// m_HarvestTarget must still be set when it runs.
    /// </summary>
    public void PaidForHarvestCallback()
    {

        //Find how many people to send.
        int selectedIndex = -1;
        int numPeopleToSend = 0;

        for (int i = 0; i < m_People.Count; ++i)
        {
            if (m_People[i].IsChosen())
            {
                selectedIndex = i;
                numPeopleToSend = i + 1;
                break;
            }
        }

        // With no chosen row this asks for zero people.
        List<PeopleManager.Person> people = GameWorld.GetInstance().GetPeopleManager().AllocatePeople(numPeopleToSend, m_HarvestTarget,  PeopleManager.Person.BuildingAllocationReason.eHarvesting  );

        m_HarvestTarget.StartHarvesting(people);

        GameWorld.GetInstance().CancelCurrentSelection();

        MenuRoot.Instance().StartMenu("HUD", false);
    }

    /// <summary>
    /// Checks in order: a chosen row within the available count, the season's tool in stock, then
    /// the XP unlock level. Each of the first two failures queues an OK popup; an XP level below
    /// UnlocksAtXpLevel leaves the method without spending or showing anything.
    /// </summary>
    public void StartHarvest()
    {

        //Find how many people to send.
        int selectedIndex = -1;
        int numPeopleToSend = 0;

        for (int i = 0; i < m_People.Count; ++i)
        {
            if (m_People[i].IsChosen())
            {
                selectedIndex = i;
                numPeopleToSend = i + 1;
                break;
            }
        }

        ResourceBundle costs = new ResourceBundle();

        // For example, row 4 chosen while only 3 people are idle fails here.
        if (selectedIndex < 0 || numPeopleToSend > m_AvailablePeople)
        {
            MenuLayerGenericPopup.PopupData popupData = new MenuLayerGenericPopup.PopupData();
            popupData.AddOption("OK", null);

            popupData.m_Title   = "Harvest_NotEnoughPeople_Title";
            popupData.m_Message = "Harvest_NotEnoughPeople_Msg";

            MenuLayerGenericPopup.QueuePopup(popupData);
        }

        else if (Singleton<Economy>.Instance().HasResources(new ResourceBundle(m_HarvestAction.GetToolId(Singleton<WeatherManager>.Instance().GetCurrentSeason()), c_RequiredNumberOfTools)) == false)
        {
            // Reached when the economy does not hold c_RequiredNumberOfTools of the current
            // season's tool id.
            MenuLayerGenericPopup.PopupData popupData = new MenuLayerGenericPopup.PopupData();
            popupData.AddOption("OK", null);

            popupData.m_Title = "Harvest_MissingRequirement_Title";
            popupData.m_Message = "Harvest_MissingRequirement_Msg";

            MenuLayerGenericPopup.QueuePopup(popupData);
        }
        else if (Singleton<Economy>.Instance().XpLevelTruncated >= m_HarvestAction.UnlocksAtXpLevel)
        {
            // Water depends on how many people are sent, while the consumable amount is fixed for
            // the action; either one is added to the bundle only when positive.
            int waterRequired = m_HarvestAction.GetWaterRequired(numPeopleToSend);

            if (waterRequired > 0)
            {
                costs.SetResource("Water", waterRequired);
            }

            if (m_HarvestAction.ConsumableAmount > 0)
            {
                costs.SetResource(m_HarvestAction.ConsumableId, m_HarvestAction.ConsumableAmount);
            }

            // No people are allocated here; that happens in PaidForHarvestCallback, which is
            // handed to the economy as the spend delegate.
            Singleton<Economy>.Instance().SpendResources(costs, new ResourceBundle.SpendResourcesDelegate(PaidForHarvestCallback), null);
        }
    }

    public override void Process()
    {
        base.Process();

        // Input and the live people count are handled only while this layer has focus.
        if (HasFocus() == false)
        {
            return;
        }

        // Keeps the available count and the rows' enabled state live while open (clamped to the
        // five rows as in EnterPage).
        int availablePeople = Mathf.Min(GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount(), m_People.Count);
        if (availablePeople != m_AvailablePeople)
        {
            m_AvailablePeople = availablePeople;
            UpdatePeople();
        }

        // MenuEvent is a shared slot; each case sets it back to 0 so one press is handled once,
        // and ids that match no case are left as they are.
        int globalMenuAction = MenuRoot.Instance().GetMenuVars().MenuEvent;

        if (globalMenuAction != 0)
        {
            MenuAction mainMenuAction = (MenuAction)globalMenuAction;

            if (m_MenuActionWhitelist.Count > 0 && !m_MenuActionWhitelist.Contains(mainMenuAction))
            {
                MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
            }
            else
            {
                switch (mainMenuAction)
                {
                    case MenuAction.eExit:
                        {
							MenuRoot.Instance().StartMenu("HUD", false);
                            MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                            break;
                        }
                    case MenuAction.eHarvest:
                        {
                            // Pressing harvest with no row chosen only consumes the event.
                            if (m_PeopleSelected > 0)
                            {
                                StartHarvest();
                            }
                            MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                            break;
                        }
                    case MenuAction.eOne:
                    case MenuAction.eTwo:
                    case MenuAction.eThree:
                    case MenuAction.eFour:
                    case MenuAction.eFive:
                        {
                            // For example, eThree (605) minus eOne (603) gives 2, so 3 people are
                            // chosen if at least 3 are available; a press on a greyed row changes
                            // nothing but UpdateItems still runs.
                            int buttonNumber = MenuRoot.Instance().GetMenuVars().MenuEvent - (int)MenuAction.eOne;

                            if (buttonNumber < m_AvailablePeople)
                            {
                                SetPeopleSelected(buttonNumber + 1);
                            }

                            UpdateItems();

                            MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                            break;
                        }
                    case MenuAction.eEquip:
                        {
                            // Opens the source popup for the season's tool only when the action
                            // has a tool for that season.
                            if (string.IsNullOrEmpty(m_HarvestAction.GetToolId(Singleton<WeatherManager>.Instance().GetCurrentSeason())) == false)
                            {
                                TechTree.Instance().ShowResourceSourcePopup(m_HarvestAction.GetToolId(Singleton<WeatherManager>.Instance().GetCurrentSeason()));
                            }
                            MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                            break;
                        }
                    case MenuAction.eConsumable:
                        {
                            // Uses the resource id SetName last gave, either the consumable id or
                            // "Water".
                            TechTree.Instance().ShowResourceSourcePopup(m_Consumable.GetName());
                            MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                            break;
                        }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the reward visibility, the tool panel, each row's time, the consumable panel and
    /// the row active states from m_HarvestAction and the current season. The exit button is shown
    /// first and hidden again at the end while the tutorial harvest quest is active.
    /// </summary>
    private void UpdateItems()
    {
        m_ExitButton.SetVisible(true);

        if (m_AvailablePeople > 0)
        {
            m_Reward.SetVisible(true);
        }
        else
        {
            m_Reward.SetVisible(false);
        }

        // The tool id is looked up per season, so the panel follows the season current at the time
        // of the call.
        m_Equip.SetIcon(m_HarvestAction.GetToolId(Singleton<WeatherManager>.Instance().GetCurrentSeason()));
        m_Equip.SetName(m_HarvestAction.GetToolId(Singleton<WeatherManager>.Instance().GetCurrentSeason()));
        m_Equip.m_Icon.SetVisible(string.IsNullOrEmpty(m_HarvestAction.GetToolId(Singleton<WeatherManager>.Instance().GetCurrentSeason())) == false);
        m_Equip.m_Quantity.SetVisible(false);

        // The whole equip panel is hidden when the season has no tool id.
        m_Equip.SetVisible(m_HarvestAction.GetToolId(Singleton<WeatherManager>.Instance().GetCurrentSeason()).Length > 0);

        //Time
        for (int i = 0; i < m_People.Count; ++i)
        {
            // Row i shows the time for i + 1 people, cast to whole seconds and formatted as at
            // most the two largest units.
            float secondsToComplete = m_HarvestAction.GetSecondsToComplete(i + 1);
            m_People[i].m_Time.SetNumber((int)secondsToComplete, SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);
        }

		//Resource
		if( m_HarvestAction.ConsumableAmount > 0 )
		{
			// The quantity reads "have/need", for example 3/5, in the warning colour when the
			// economy holds less than the need.
			m_Consumable.SetVisible( true ) ;

			// set colour
		    if (Singleton<Economy>.Instance().HasResources(new ResourceBundle(m_HarvestAction.ConsumableId, m_HarvestAction.ConsumableAmount)))
		    {
				m_Consumable.m_Quantity.SetFillColour( GameConfig.COLOR_OK ) ;
		    }
		    else
		    {
				m_Consumable.m_Quantity.SetFillColour( GameConfig.COLOR_WARNING ) ;
		    }

            m_Consumable.SetName(m_HarvestAction.ConsumableId);
            m_Consumable.SetIcon(m_HarvestAction.ConsumableId);
            m_Consumable.m_Quantity.SetText(Singleton<Economy>.Instance().GetResourceAmount(m_HarvestAction.ConsumableId) + "/" + m_HarvestAction.ConsumableAmount);
        }

        // Runs after the items are filled so the greying of rows matches m_AvailablePeople.
        UpdatePeople();

        if (QuestManager.Instance().IsTutorialHarvestQuestActive())
        {
            m_ExitButton.SetVisible(false);
        }
    }

    /// <summary>
    /// Rows at or above m_AvailablePeople are greyed; they can still be pressed, but Process
    /// ignores them.
    /// </summary>
    private void UpdatePeople()
    {
        for (int i = 0; i < m_People.Count; ++i)
        {
            m_People[i].SetActive(i < m_AvailablePeople);
        }
    }

    /// <summary>
    /// Stores the count and marks only row amount - 1 as chosen, so 0 clears every row. For a
    /// positive count it shows the water cost for that many people in the consumable panel, then
    /// sets the reward icon and quantity and the button text. For example, amount 3 gives the
    /// SendXPeople phrase formatted with 3 and "+N", where N is GetAmountOnComplete(3) cast to int.
    /// </summary>
    private void SetPeopleSelected(int amount)
    {
        m_PeopleSelected = amount;

        for (int i = 0; i < m_People.Count; ++i)
        {
            m_People[i].SetChosen(i == (amount - 1));
        }

        if (amount > 0)
        {
            m_ButtonBG.SetOpacity(1.0f);

            int waterRequired = 0;
            waterRequired = m_HarvestAction.GetWaterRequired(amount);

            if (waterRequired > 0)
            {
                // An action with both a water cost and a consumable only logs an error here and
                // leaves the consumable panel as UpdateItems set it.
                if (m_HarvestAction.ConsumableAmount > 0)
                {

                    Debug.LogError("HARVEST ACTION HAS BOTH CONSUMABLE AND WATER COST!!!!");
                }
                else
                {
                    if (waterRequired > 0)
                    {
                        m_Consumable.SetVisible(true);

                        // set colour
                        if (Singleton<Economy>.Instance().HasResources(new ResourceBundle("Water", waterRequired)))
                        {
                            m_Consumable.m_Quantity.SetFillColour(GameConfig.COLOR_OK);
                        }
                        else
                        {
                            m_Consumable.m_Quantity.SetFillColour(GameConfig.COLOR_WARNING);
                        }

                        // Renaming the panel to Water makes the consumable button in Process open
                        // the source popup for water.
                        m_Consumable.SetIcon("Water");
                        m_Consumable.SetName("Water");
                        m_Consumable.m_Quantity.SetText(Singleton<Economy>.Instance().GetResourceAmount("Water") + "/" + waterRequired);
                    }
                    else
                    {
                        m_Consumable.SetVisible(false);
                    }
                }
            }
            else
            {
                // With no water cost, the panel is shown only when the action has its own
                // consumable.
                m_Consumable.SetVisible(m_HarvestAction.ConsumableAmount > 0);
            }
        }
        else
        {
            // Half opacity marks the harvest button as having no row chosen.
            m_ButtonBG.SetOpacity(0.5f);
        }

        m_Reward.SetName(m_HarvestAction.GetResourceId(Singleton<WeatherManager>.Instance().GetCurrentSeason()));

        // var string
        string buttonText;

        // check if people are idle
		if( amount == 0 )
		{
			// With nothing chosen, the text tells apart an empty workforce from a missing choice.
			if( m_AvailablePeople == 0 )
			{
				buttonText = DictionaryManager.Instance().GetDictionary().GetPhrase( "NoPeopleAvailable" ) ;
			}
			else
			{
				buttonText = DictionaryManager.Instance().GetDictionary().GetPhrase( "NoPeopleSelected" ) ;
			}

        	m_Reward.SetIcon(m_HarvestAction.GetResourceId(Singleton<WeatherManager>.Instance().GetCurrentSeason()));
        	m_Reward.SetQuantity("+0") ;
		}
		else
		{
			// A count above one uses the SendXPeople phrase with the count filled into its {0}
			// slot.
			if( amount > 1 )
			{
				// send X people
				string countStr = DictionaryManager.Instance().GetDictionary().GetPhrase( "SendXPeople" ) ;

				buttonText = string.Format( countStr, amount ) ;
			}
			else
			{
				// send 1 person
				buttonText = DictionaryManager.Instance().GetDictionary().GetPhrase( "Send1Person" ) ;
			}

			// set quantity
			string quantityStr = string.Format( "+{0}", (int)m_HarvestAction.GetAmountOnComplete( amount ) ) ;

			// The reward amount is computed for the chosen count and truncated to an int.
			m_Reward.SetQuantity(quantityStr) ;

	        m_Reward.SetIcon(m_HarvestAction.GetResourceId(Singleton<WeatherManager>.Instance().GetCurrentSeason()));
		}
		
		m_ButtonText.SetText( buttonText ) ;

        MenuLayerHUDProgressIndicators.HarvestItem.RefreshBG( m_ButtonText, m_ButtonBG ) ;
    }

    public int GetPeopleSelected()
    {
        return m_PeopleSelected;
    }

    public HarvestAction GetHarvestAction()
    {
        return m_HarvestAction;
    }

    /// <summary>
    /// The whitelist only grows through this method until ClearMenuActionWhitelist empties it,
    /// which turns filtering off again.
    /// </summary>
    public void WhitelistMenuAction(MenuAction action)
    {
        m_MenuActionWhitelist.Add(action);
    }

    public void ClearMenuActionWhitelist()
    {
        m_MenuActionWhitelist.Clear();
    }

    /// <summary>
    /// Groups the elements of one panel, found under rootName with the suffixes _Icon, _Title,
    /// _Count and _Name.
    /// </summary>
    class HarvestItem
    {
        public SVGEntity m_Root;
        public SVGText m_Title;
        public SVGText m_Quantity;
        public SVGImage m_Icon;
        public SVGText m_ResourceName;
        private string m_ResourceId = string.Empty;

        public HarvestItem(SVGResource svgResource, string rootName)
        {
            m_Root = svgResource.Find(rootName);
            m_Icon = svgResource.FindImage(rootName + "_Icon");
            m_Title = svgResource.FindText(rootName + "_Title");
            m_Quantity = svgResource.FindText(rootName + "_Count");
            m_ResourceName = svgResource.FindText(rootName + "_Name");
        }

        public void SetVisible(bool visible)
        {
            m_Root.SetVisible(visible);
        }

        /// <summary>
        /// A count of zero or less hides the quantity text instead of showing it.
        /// </summary>
        public void SetQuantity(int amount)
        {
            if (amount > 0)
            {
                m_Quantity.SetText(amount.ToString());
                m_Quantity.SetVisible(true);
            }
            else
            {
                m_Quantity.SetVisible(false);
            }
        }

        /// <summary>
        /// Writes the text as given and leaves the visibility unchanged.
        /// </summary>
        public void SetQuantity(string amount)
        {
                m_Quantity.SetText(amount);
        }

        /// <summary>
        /// Keeps the raw resource id while the text element shows the phrase for that tag, so
        /// GetName returns the id.
        /// </summary>
        public void SetName(string name)
        {
            m_ResourceId = name;
            m_ResourceName.SetTextTag(name);
        }

        /// <summary>The resource id last given to SetName (the text shows its phrase).</summary>
        public string GetName()
        {
            return m_ResourceId;
        }

        public void SetIcon(string resourceID)
        {
			Singleton<Economy>.Instance().SetResourceIcon( m_Icon, resourceID ) ;
        }
    }

    /// <summary>
    /// One person row: the _Button image shows only while the row is chosen, and the _Image is
    /// tinted by the active state.
    /// </summary>
    class PersonItem
    {
        public SVGEntity m_Root;
        public SVGEntity m_Image;
        public SVGImage m_Button;
        public SVGText m_Time;

        bool m_IsChosen = false;
        bool m_IsActive = true;
        public PersonItem(SVGResource svgResource, string rootName)
        {
            m_Root = svgResource.Find(rootName);
            m_Button = svgResource.FindImage(rootName + "_Button");
            m_Image = svgResource.Find(rootName + "_Image");
            m_Time = svgResource.FindText(rootName + "_Time");
        }

        /// <summary>
        /// Inactive rows are drawn grey at 0.75 opacity; active rows are drawn white at full
        /// opacity.
        /// </summary>
        public void SetActive(bool isActive)
        {
            m_IsActive = isActive;

            if (isActive)
            {
                m_Image.SetOpacity(1.0f);
                m_Image.SetColour(Color.white);
            }
            else
            {
                m_Image.SetOpacity(0.75f);
                m_Image.SetColour(Color.grey);
            }
        }

        public bool IsActive()
        {
            return m_IsActive;
        }

        public void SetChosen(bool isChosen)
        {
            m_IsChosen = isChosen;

            if (isChosen)
            {
                m_Button.SetVisible(true);
            }
            else
            {
                m_Button.SetVisible(false);
            }
        }

        public bool IsChosen()
        {
            return m_IsChosen;
        }
    }

    public override void Render(float Delta)
    {
        base.Render(Delta);
    }
}
