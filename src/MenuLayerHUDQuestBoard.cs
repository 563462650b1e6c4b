/*
 * Shows the player's quests as a slide-out board of nine card slots backed by a scroll panel,
 * where finished quests can be claimed and others discarded. The static m_Quests list of
 * MenuOptionQuestCard.Data is the shared model. RefreshQuests appends to it from QuestManager, and
 * Process animates each entry's removal and slide-in ratios and drops entries whose removal has
 * finished. The scroll panel maps visible slots to list indices. EnterPage and the "qstref" event
 * only raise m_ListRefreshRequired, and Process carries out the rebuild later.
 */
using System.Collections.Generic;
using Jet.Menus;
using Jet.SVG;
using UnityEngine;

public class MenuLayerHUDQuestBoard : MenuLayerSlideOutMenu
{
    /// <summary>
    /// Event codes posted by the board's buttons. Each claim and discard value is its base plus a
    /// card slot, so eClaim3 is 1013 and decodes to slot 3.
    /// </summary>
    public enum MenuAction
    {
        eExit = 1001,
        eClaim0 = 1010,
        eClaim1,
        eClaim2,
        eClaim3,
        eClaim4,
        eClaim5,
        eClaim6,
        eClaim7,
        eClaim8,
        eDiscard0 = 1020,
        eDiscard1,
        eDiscard2,
        eDiscard3,
        eDiscard4,
        eDiscard5,
        eDiscard6,
        eDiscard7,
        eDiscard8,
    }

    /// <summary>
    /// Index into m_Quests saved when the discard popup is queued, and read back by
    /// DiscardSelectedQuest once the player confirms.
    /// </summary>
    private int m_DiscardQuestIndex = 0;
    private List<QuestCard>  m_QuestNodes = new List<QuestCard>();
    private List<int> m_LockoutTimers = new List<int>();
    /// <summary>
    /// Static, so the list outlives the layer and is shared with callers of GetSortedQuests. Each
    /// entry carries its quest plus the removal and offset ratios that Process animates.
    /// </summary>
    private static List<MenuOptionQuestCard.Data> m_Quests = new List<MenuOptionQuestCard.Data>();
    /// <summary>
    /// While empty, every action is handled; once it holds entries, any other action is consumed
    /// and ignored.
    /// </summary>
    private List<MenuAction> m_MenuActionWhitelist = new List<MenuAction>();
    /// <summary>
    /// Filled once from the debug quest list when the show-all cheat is on, then reused on every
    /// refresh.
    /// </summary>
    private List<QuestType> m_DebugAllQuests = new List<QuestType>();
    private MenuScrollPanel m_ScrollPanel = null;
    private bool m_IsOpen = false;
    private bool m_ListRefreshRequired = false;

    public override bool Instance()
    {
        bool bOK = base.Instance();

        // Nine cards, bound to the SVG entries "Quest0" to "Quest8", matching the nine claim and
        // discard slots.
        int quests = 9;
        // Create our quest card nodes.
        for(int i = 0; i < quests; i++)
        {
            QuestCard card = new QuestCard();
            card.SetMenuData(GetSVGResource().Find("Quest" + i));
            m_QuestNodes.Add(card);
        }
        GetSVGResource().Find("DialogTitle_BG1").SetShouldFlushText(true);

        m_ScrollPanel = FindScrollPanel("Quests_Null");
        // The handler only raises m_ListRefreshRequired; the list itself is rebuilt on a later
        // Process call.
        EventManager.Instance().RegisterForEvent(OnQuestsRefreshed, "qstref");
        return bOK;
    }

    public override void EnterPage()
    {
        base.EnterPage();
        // Starting from an empty list means every quest is appended afresh, in sorted order, by
        // the next RefreshQuests.
        m_Quests.Clear();
        m_ListRefreshRequired = true;
        QuestManager.Instance().RefreshQuests();

        if(MenuRoot.Instance().IsIPadAspect())
        {
            GetSVGResource().Find("Right:TopRight").SetScale(0.8f);
            GetSVGResource().Find("Right:BottomRight").SetScale(0.8f);
        }
        MenuLayerHUDProgressIndicators.SuppressCharacterMessageBubbles(20.0f);
    }

    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if (!base.ExitPage(action))
        {
            return false;
        }

        MenuLayerHUDProgressIndicators.SuppressCharacterMessageBubbles(20.0f);
        return true;
    }

    public override void Process()
    {
        base.Process();
        if (!HasFocus())
        {
            return;
        }
        // Cards animate, and rebuilds are deferred, only after the slide-out animation has
        // finished; until then the else branch keeps the cards parked.
        m_IsOpen = (GetAnimationPlayer().IsComplete());

        if (m_IsOpen)
        {
            bool bRefreshNeeded = false;
            float fLeaveScreenSpeed = 4.0f;
            float fMoveInto4CornerSpeed = 5.0f;
            bool bCardBeingRemoved = false;
            float fListItemHeight = 3.0f;
            float fListSpacing = m_ScrollPanel.GetSpacing().y;
            float fVertOffset = 0.0f;

            // Animate and position
            for(int i = m_Quests.Count - 1; i >= 0; --i)
            {
                // Walking backwards lets RemoveAt drop an entry without skipping the next one. A
                // flagged card first slides out, its RemovalRatio rising 4 per second (about 0.25
                // s to reach 1). Its YOffsetRatio then rises 3 per second, and when that reaches 1
                // the entry is removed.
                if(m_Quests[i].m_ToBeRemoved)
                {
                    bCardBeingRemoved = true;
                    m_Quests[i].m_RemovalRatio += Time.deltaTime * fLeaveScreenSpeed;
                    if(m_Quests[i].m_RemovalRatio >= 1.0f)
                    {
                        // Animate the items above us to move down.
                        m_Quests[i].m_RemovalRatio = 1.0f;
                        m_Quests[i].m_YOffsetRatio += Time.deltaTime * fListItemHeight;
                        if (m_Quests[i].m_YOffsetRatio >= 1.0f)
                        {
                            m_Quests[i].m_YOffsetRatio = 1.0f;
                            bRefreshNeeded = true;
                            m_Quests.RemoveAt(i);
                        }
                    }
                }
            }
            // Each card's offset is the negative running sum of spacing times YOffsetRatio for the
            // cards above it, so a removed card's changing ratio shifts every card below it.
            for (int i = 0; i < m_Quests.Count; ++i)
            {
                m_Quests[i].m_YOffset = -fVertOffset;
                fVertOffset += fListSpacing * m_Quests[i].m_YOffsetRatio;
                if(!m_Quests[i].m_ToBeRemoved && m_Quests[i].m_RemovalRatio > 0.0f)
                {
                    // Cards slide back in one after another. A card moves only when it is first,
                    // when the card above is being removed, or when the card above is already
                    // under 0.8. Example: with the card above at 0.9, this card waits until that
                    // one drops below 0.8, about 0.02 s at 5 per second.
                    if (i == 0 || m_Quests[i - 1].m_RemovalRatio < 0.8f || m_Quests[i - 1].m_ToBeRemoved)
                    {
                        m_Quests[i].m_RemovalRatio -= Time.deltaTime * fMoveInto4CornerSpeed;
                        if (m_Quests[i].m_RemovalRatio < 0.0f)
                        {
                            m_Quests[i].m_RemovalRatio = 0.0f;
                        }
                    }
                }
            }

            if(bRefreshNeeded)
            {
                // Reached only after an entry left the list, so the panel's virtual size shrinks
                // to match.
                m_ScrollPanel.SetVirtualSize(m_Quests.Count);
                m_ScrollPanel.RefreshItems();
            }

            // A pending rebuild waits while any card is mid-removal, so new entries are not
            // appended while removed ones still sit in the list.
            if(m_ListRefreshRequired && !bCardBeingRemoved)
            {
                RefreshQuests();
            }
        }
        else
        {
            if(m_ListRefreshRequired)
            {
                RefreshQuests();
            }
            // Parking every card fully out while the board is still opening makes the cards
            // cascade in once the animation completes.
            for (int i = 0; i < m_Quests.Count; ++i)
            {
                m_Quests[i].m_RemovalRatio = 1.0f;
            }
        }

        if(QuestManager.Instance().IsTutorialQuestBoardQuestActive())
        {
            CameraController.GetInstance().SetMenusHasTouch();
        }

        // Handle Menu interactions
        // ------------------------
        int nAction = MenuRoot.Instance().GetMenuVars().MenuEvent;
        if (nAction != 0)
        {
            var action = (MenuAction)nAction;
            // The event is cleared before returning so a blocked action is not picked up again on
            // a later frame.
            if(m_MenuActionWhitelist.Count > 0 && !m_MenuActionWhitelist.Contains(action))
            {
                MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                return;
            }
            switch (action)
            {
                case MenuAction.eExit:
                {
                    MenuRoot.Instance().StartMenu("HUD", false);
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                }
                break;

                case MenuAction.eClaim0:
                case MenuAction.eClaim1:
                case MenuAction.eClaim2:
                case MenuAction.eClaim3:
                case MenuAction.eClaim4:
                case MenuAction.eClaim5:
                case MenuAction.eClaim6:
                case MenuAction.eClaim7:
                case MenuAction.eClaim8:
                {
                    // The slot is relative to the visible cards; the scroll panel converts it to
                    // an m_Quests index, and the bound check skips slots past the end of the list.
                    // Only complete quests are claimed, and they are then flagged to slide off.
                    int pos = nAction - (int)MenuAction.eClaim0;
                    int index = m_ScrollPanel.GetVirtualIndex(pos);
                    if(index < m_Quests.Count)
                    {
                        QuestType quest = m_Quests[index].m_QuestData;
                        if(quest.IsComplete())
                        {
                            quest.Claim();
                            AudioManager.Instance().PlaySFX("SFX_PositiveSmall");
                            m_Quests[index].m_ToBeRemoved = true;
                        }
                    }

                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                }
                break;

                case MenuAction.eDiscard0:
                case MenuAction.eDiscard1:
                case MenuAction.eDiscard2:
                case MenuAction.eDiscard3:
                case MenuAction.eDiscard4:
                case MenuAction.eDiscard5:
                case MenuAction.eDiscard6:
                case MenuAction.eDiscard7:
                case MenuAction.eDiscard8:
                {
                    int pos = nAction - (int)MenuAction.eDiscard0;
                    
                    // The scroll panel maps the visible slot to the m_Quests index, which is
                    // stored for the popup callback.
                    m_DiscardQuestIndex = m_ScrollPanel.GetVirtualIndex(pos);
                    string sBody = Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase("WarnDiscardQuest");
                    // The cooldown setting is in seconds and is shown in whole minutes by integer
                    // division, so 900 gives 15 and 90 gives 1.
                    string sMessage = string.Format(sBody, SettingsDatabase.Instance().GetIntSetting("QUEST_COOLDOWN_TIME_SEC") / 60);
                    var data = new MenuLayerGenericPopup.PopupData {
                        m_Title = "WarnDiscardQuestTitle",
                        m_Message = sMessage,
                    };
                    // Only the Discard option has a callback; choosing Cancel just leaves
                    // m_DiscardQuestIndex unused.
                    data.AddOption("Discard", DiscardSelectedQuest);
                    data.AddOption("Cancel");
                    MenuLayerGenericPopup.QueuePopup(data);

                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                }
                break;

            }

        }

    }

    public bool IsOpen()
    {
        return m_IsOpen;
    }

    /// <summary>
    /// True only when the opening animation is done, the board is open and the last card has fully
    /// slid in; an empty board returns false.
    /// </summary>
    public bool IsFullyOpen()
    {
        if(!GetAnimationPlayer().IsComplete())
        {
            return false;
        }
        if(!IsOpen())
        {
            return false;
        }
        if(m_Quests.Count > 0 && m_Quests[m_Quests.Count-1].m_RemovalRatio <= 0.0f)
        {
            return true;
        }
        return false;
    }

    private void RefreshQuests()
    {
        // The debug list is fetched only while the cache is still empty.
        if(GameCheats.SHOW_ALL_QUESTS_AT_BOARD && m_DebugAllQuests.Count <= 0)
        {
            m_DebugAllQuests = new List<QuestType>(QuestManager.Instance().DBGGetAllQuests());
        }

        m_ListRefreshRequired = false;
        // The copy keeps the sort below from reordering QuestManager's own list. With the cheat
        // on, the cached debug list is sorted instead.
        List<QuestType> quests = new List<QuestType>(QuestManager.Instance().GetActiveQuests());
        if(GameCheats.SHOW_ALL_QUESTS_AT_BOARD)
        {
            quests = m_DebugAllQuests;
        }

        List<QuestType> storedWaitQuests = new List<QuestType>();

        // Complete quests go before incomplete ones and other pairs compare equal. List.Sort is
        // not stable, so the order within each group may differ between refreshes.
        quests.Sort(
            delegate (QuestType c1, QuestType c2)
            {
                if (c1.IsComplete() && !c2.IsComplete())
                {
                    return -1;
                }
                else if (!c1.IsComplete() && c2.IsComplete())
                {
                    return 1;
                }
                return 0;
            }
        );

        // Find 'best' wait quest. First one to refresh.
        int bestWaitIndex = -1;
        // A wait quest counts only if it expires no later than the current game time plus the
        // cooldown, and the earliest one wins; with <=, a later tie replaces an earlier one.
        // Example: time 1000 and cooldown 600 give a limit of 1600. Wait quests expiring at 1500
        // and 1200 pick 1200, and one at 1700 is never chosen.
        int nLowest = PlayerProfile.Instance().GetGameTime() + SettingsDatabase.Instance().GetIntSetting("QUEST_COOLDOWN_TIME_SEC");
        for(int i = 0; i < quests.Count; ++i)
        {
            QuestType quest = quests[i];
            if(quest is QuestTypeWait)
            {
                storedWaitQuests.Add(quest);
                if(quest.ExpiresAt <= nLowest)
                {
                    bestWaitIndex = storedWaitQuests.Count - 1;
                    nLowest = quest.ExpiresAt;
                }
            }
            else
            {
                // New quests are appended at the end, so cards already shown keep their places and
                // their animation state.
                if(!HasQuest(quest))
                {
                    MenuOptionQuestCard.Data data = new MenuOptionQuestCard.Data();
                    data.m_QuestData = quest;
                    m_Quests.Add(data);
                }
            }
        }
        // The wait quest is shown only when no other card is present, checked after the non-wait
        // quests have been appended.
        if(m_Quests.Count == 0 && bestWaitIndex > -1)
        {
            // Show the next wait quest, and stash the others.
            if(!HasQuest(storedWaitQuests[bestWaitIndex]))
            {
                MenuOptionQuestCard.Data data = new MenuOptionQuestCard.Data();
                data.m_QuestData = storedWaitQuests[bestWaitIndex];
                m_Quests.Add(data);
            }
        }
        else
        {
            // Remove any old wait quests when we have quests to show.
            for (int i = 0; i < m_Quests.Count; ++i)
            {
                // Wait cards are flagged to slide off only while the board holds more than one
                // card, so a lone wait card stays.
                if(m_Quests[i].m_QuestData is QuestTypeWait && m_Quests.Count > 1)
                {
                    m_Quests[i].m_ToBeRemoved = true;
                }
            }
        }

        // The panel is resized on every rebuild so its slots cover the whole list, including cards
        // still animating off.
        m_ScrollPanel.SetVirtualSize(m_Quests.Count);
        m_ScrollPanel.RefreshItems();
    }

    public bool HasQuest(QuestType quest)
    {
        for (int i = 0; i < m_Quests.Count; ++i)
        {
            // Reference comparison, so only the same quest object matches, not an equal one.
            if(m_Quests[i].m_QuestData == quest)
            {
                return true;
            }
        }
        return false;
    }

    public static List<MenuOptionQuestCard.Data> GetSortedQuests()
    {
        // Returns the live static list itself, so callers see later changes and share any edits
        // they make.
        return m_Quests;
    }

    public void OnQuestsRefreshed(object data)
    {
        m_ListRefreshRequired = true;
    }

    private void DiscardSelectedQuest(MenuLayerGenericPopup.PopupData data)
    {
        // Uses the index stored when the discard popup was opened.
        QuestType quest = m_Quests[m_DiscardQuestIndex].m_QuestData;
        // Flagging the entry makes its card animate off while the quest is cancelled.
        m_Quests[m_DiscardQuestIndex].m_ToBeRemoved = true;
        quest.Cancel();
    }

    public void WhitelistMenuAction(MenuAction action)
    {
        // Adding any entry switches Process into whitelist mode; ClearMenuActionWhitelist restores
        // handling of all actions.
        m_MenuActionWhitelist.Add(action);
    }

    public void ClearMenuActionWhitelist()
    {
        m_MenuActionWhitelist.Clear();
    }
}
