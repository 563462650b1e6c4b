/*
 * Shows queued text messages one at a time, each at one of five screen locations. Static
 * QueueMessage and ParseAndQueueMessage append to a shared list. Process shows the head once no
 * message is open and the sub-animation player has finished: it sets the text, starts a teletype
 * reveal and plays the location's "In" sequence. An open message is dismissed by a touch, by its
 * timer running out, or by a pending clear-all. A dismiss while still teletyping only turns
 * teletyping off; the next one plays the "Out" sequence and removes the head. The queue and open
 * flag are static, so every instance shares them.
 */
using System.Collections.Generic;
using UnityEngine;
using Jet;
using Debug = Jet.Debug;
using Jet.SVG;
using Jet.Menus;

public class MenuLayerMessage : Jet.Menus.MenuLayer
{
    /// <summary>
    /// Index of the sub-animation player that runs every In and Out sequence; its Finished state
    /// gates showing, hiding and exiting.
    /// </summary>
    enum AnimPlayer
    {
        eMessages,
    }

    public enum Location
    {
        eTutorialBottom,
        eTutorialLeft,
        eTutorialRight,
        eNarrator,
        eObjective,

        eCount
    }

    /// <summary>
    /// One pending message; an m_Timer of -1 means it stays until dismissed by touch or clear-all.
    /// </summary>
    class QueuedMessage
    {
        public Location m_Location;
        public string m_Message = string.Empty;
        public float m_Timer = -1.0f;
    }

    /// <summary>
    /// True while m_Messages[0] is on screen; only Process changes it.
    /// </summary>
    static bool m_IsOpen = false;
    static List<QueuedMessage> m_Messages = new List<QueuedMessage>();

    private enum MenuAction
    {
        /// <summary>
        /// Menu event raised for the message box; Process clears it and swallows that frame's
        /// touch.
        /// </summary>
        eMessageBox = 1701
    }

    /// <summary>
    /// Set by ClearAllMessages and reset in Process once the queue has been emptied.
    /// </summary>
    public static bool m_ClearAllMessages = false;

    SVGEntity m_Root;
    /// <summary>
    /// Both arrays are indexed by (int)Location; eCount sizes them to five entries.
    /// </summary>
    SVGText[] m_MessageText = new SVGText[(int)Location.eCount];
    string[] m_AnimationPostfix = new string[(int)Location.eCount];

    Location m_ActiveLocation;

    public override bool Instance()
    {
        bool retVal = base.Instance();

        m_MessageText[(int)Location.eTutorialBottom] = GetSVGResource().FindText("VAR:MsgBtm");
        m_MessageText[(int)Location.eTutorialLeft]   = GetSVGResource().FindText("VAR:MsgLeft");
        m_MessageText[(int)Location.eTutorialRight]  = GetSVGResource().FindText("VAR:MsgRight");
        m_MessageText[(int)Location.eObjective]      = GetSVGResource().FindText("VAR:MsgObj");
        m_MessageText[(int)Location.eNarrator]       = GetSVGResource().FindText("VAR:MsgNar");

        // Appended to "In" or "Out" to name a sequence, e.g. eNarrator plays "In_Nar" and
        // "Out_Nar".
        m_AnimationPostfix[(int)Location.eTutorialBottom] = "_Btm";
        m_AnimationPostfix[(int)Location.eTutorialLeft]   = "_Left";
        m_AnimationPostfix[(int)Location.eTutorialRight]  = "_Right";
        m_AnimationPostfix[(int)Location.eObjective]      = "_Obj";
        m_AnimationPostfix[(int)Location.eNarrator]       = "_Nar";

        m_Root = GetSVGResource().Find("Root");

        return retVal;
    }

    public override void EnterPage()
    {
        base.EnterPage();

        // On iPad aspect the side message groups are scaled to 0.8.
        if (MenuRoot.Instance().IsIPadAspect())
        {
            GetSVGResource().Find("Left:Align").SetScale(0.8f);
            GetSVGResource().Find("Right:Align").SetScale(0.8f);
        }
    }

    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if (base.ExitPage(action) == false)
            return (false);

        // Refuses to exit while an In or Out sequence is still playing.
        if( GetSubAnimationPlayer( (int)AnimPlayer.eMessages ).Finished() == false )
            return false;
        
        return true;
    }

    public override void Process()
    {
        base.Process();

        bool bInterceptInput = false;
        // Only eMessageBox is consumed here; any other event value is left in MenuEvent.
        int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
        if (menuEvent > 0)
        {
            MenuAction action = (MenuAction)menuEvent;
            switch (action)
            {
                case MenuAction.eMessageBox:
                    bInterceptInput = true;
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    break;
            }
        }

        if (m_IsOpen)
        {
            // A pending clear-all request counts as a dismiss even without a touch.
            bool bClearMessage = m_ClearAllMessages;

            TouchData touch = MenuControllers.GetTouchData(0);
            if (touch.touchThisFrame)
            {
                // Any touch dismisses, but input is consumed only when that touch also raised
                // eMessageBox.
                if(bInterceptInput == true)
                {
                    InputManager.Instance().ConsumeInput();
                    CameraController.GetInstance().SetMenusHasTouch();
                }
                
                bClearMessage = true;
            }

            // While open, the head of the queue is the message on screen. Example: a timer of 3
            // counts down by deltaTime each Process and dismisses after about 3 s.
            if (m_Messages[0].m_Timer != -1.0f)
            {
                m_Messages[0].m_Timer -= Time.deltaTime;
                if (m_Messages[0].m_Timer <= 0.0f)
                {
                    bClearMessage = true;
                }
            }

            if( bClearMessage )
            {
                // Two-step dismiss: the first trigger stops teletyping and leaves the message
                // open; a later trigger closes it.
                if (m_MessageText[(int)m_ActiveLocation].IsTeleTyping())
                {
                    m_MessageText[(int)m_ActiveLocation].SetTeleTypingEnabled(false);
                }
                else
                {
                    PlayOutAnimationForActiveLoction();
                    m_Messages.RemoveAt(0);

                    m_IsOpen = false;

                    // The head is removed first, then the rest of the queue is dropped and the
                    // flag reset.
                    if (m_ClearAllMessages)
                    {
                        m_Messages.Clear();
                        m_ClearAllMessages = false;
                    }
                }
            }
        }
        else
        {
            // Waiting for Finished keeps the next message from starting until the previous Out
            // sequence is done.
            if (m_Messages.Count > 0 && !m_IsOpen && GetSubAnimationPlayer((int)AnimPlayer.eMessages).Finished())
            {
                m_IsOpen = true;
                m_ActiveLocation = m_Messages[0].m_Location;
                m_MessageText[(int)m_ActiveLocation].SetText(m_Messages[0].m_Message);
                m_MessageText[(int)m_ActiveLocation].TriggerTeleTypeReveal();
                PlayInAnimationForActiveLoction();
            }
        }

        // When closed, visibility only updates after the Out sequence finishes, so the root stays
        // visible while it plays.
        if ((!m_IsOpen && GetSubAnimationPlayer((int)AnimPlayer.eMessages).Finished()) ||
            m_IsOpen)
        {
            m_Root.SetVisible(m_IsOpen);
        }
    }

    public static string GetPhrase(string tag)
    {
        return DictionaryManager.Instance().GetDictionary().GetPhrase(tag);
    }

    /// <summary>
    /// With the default timer of -1 the message stays until touched.
    /// </summary>
    public static void QueueMessage(string msg, Location loc = Location.eTutorialBottom, float timer = -1.0f)
    {
        QueuedMessage newMessage = new QueuedMessage();
        newMessage.m_Message = msg;
        newMessage.m_Timer = timer;
        newMessage.m_Location = loc;

        m_Messages.Add(newMessage);
    }

    public static void ParseAndQueueMessage(string toParse)
    {
        // Expects "tag:location" with an optional ":seconds", e.g. "Intro:left:4" queues the
        // phrase for Intro on the left for 4 s; at least one ':' is required because parse[1] is
        // read unconditionally.
        string[] parse = toParse.Split(':');

        string phrase = GetPhrase(parse[0]);
        Location loc = StringToLocation(parse[1]);

        float timer = -1.0f;
        if (parse.Length > 2)
        {

            // Invariant culture makes "2.5" parse the same regardless of the device locale.
            timer = float.Parse(parse[2], System.Globalization.CultureInfo.InvariantCulture);
        }

        MenuLayerMessage.QueueMessage(phrase, loc, timer);
    }

    public static void ClearAllMessages()
    {
        // Only raises the flag; Process empties the queue when the open message is next dismissed,
        // and with an empty queue nothing is flagged.
        if (m_Messages.Count > 0)
        {
            m_ClearAllMessages = true;
        }
    }

    public static int GetMessageQueueCount()
    {
        return m_Messages.Count;
    }

    public static MenuLayerMessage.Location StringToLocation(string tag)
    {
        // Matching is case-insensitive; an unknown tag logs a warning and falls back to the bottom
        // location.
        tag = tag.ToLowerInvariant();
        switch (tag)
        {
            case "btm": return MenuLayerMessage.Location.eTutorialBottom;
            case "left": return MenuLayerMessage.Location.eTutorialLeft;
            case "right": return MenuLayerMessage.Location.eTutorialRight;
            case "nar": return MenuLayerMessage.Location.eNarrator;
            case "obj": return MenuLayerMessage.Location.eObjective;
        }
        Jet.Debug.LogWarning("MenuLayerMessage::StringToLocation: string not found (" + tag + ")");
        return MenuLayerMessage.Location.eTutorialBottom;
    }

    public static string LocationToString(MenuLayerMessage.Location loc)
    {
        switch(loc)
        {
            case Location.eTutorialBottom: return "btm";
            case Location.eTutorialLeft: return "left";
            case Location.eTutorialRight: return "right";
            case Location.eNarrator: return "nar";
            case Location.eObjective: return "obj";
        }

        // Values outside the five locations, such as eCount, log a warning and yield an empty
        // string.
        Jet.Debug.LogWarning("MenuLayerMessage::LocationToString: string not found (" + loc + ")");
        return string.Empty;
    }

    private void PlayInAnimationForActiveLoction()
    {
        string animName = "In" + m_AnimationPostfix[(int)m_ActiveLocation];
        // Both sequences play on the same sub-animation player, so its Finished state covers
        // whichever ran last.
        GetSubAnimationPlayer((int)AnimPlayer.eMessages).PlaySequence(animName, 0, 1.0f, false, 0.0f);
    }

    private void PlayOutAnimationForActiveLoction()
    {
        string animName = "Out" + m_AnimationPostfix[(int)m_ActiveLocation];
        GetSubAnimationPlayer((int)AnimPlayer.eMessages).PlaySequence(animName, 0, 1.0f, false, 0.0f);
    }
}
