/*
 * Shows a popup whose title, message, dismiss button and up to three option buttons all come from
 * one static PopupData. QueuePopup stores that data and asks MenuRoot to queue this layer by name.
 * Instance looks up the SVG elements, EnterPage fills them through UpdatePopup, and Process runs
 * the update callback each focused frame. Process also turns a button's MenuEvent into the
 * matching option callback and removes the popup. The data field is static, so the layer reads
 * whatever the latest QueuePopup call stored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jet;
using Debug = Jet.Debug;
using Jet.Menus;
using Jet.SVG;

public class MenuLayerGenericPopup : MenuLayerMessageBox
{
    /// <summary>
    /// Callers fill this before QueuePopup; AddOption keeps m_OptionLabels and m_OptionCallbacks
    /// the same length so index i of one matches index i of the other.
    /// </summary>
    public class PopupData
    {
        public string m_Title = string.Empty;
        public string m_Message = string.Empty;
        public bool m_HasDimissButton;
        /// <summary>
        /// Called on every frame the popup has focus, and the popup is redrawn right after, so it
        /// can change the text or options, or set m_ForceClosed.
        /// </summary>
        public GenericPopupCallback m_UpdateCallback;
        /// <summary>
        /// Read by UpdatePopup, which removes the popup instead of redrawing it when this is true.
        /// </summary>
        public bool m_ForceClosed;
        public List<GenericPopupCallback> m_OptionCallbacks = new List<GenericPopupCallback>();
        public List<string> m_OptionLabels = new List<string>();
        
        //--------------------
        public delegate void GenericPopupCallback( PopupData data );
        
        //--------------------
        public void AddOption( string label, GenericPopupCallback callback = null ) 
        {
            // Option labels are translated once, here, when GetPhrase finds a phrase; otherwise
            // the raw label is kept. Title and message are instead translated on every
            // UpdatePopup.
            string dicLabel = DictionaryManager.Instance().GetDictionary().GetPhrase( label );
            if (dicLabel != null)
            {
                m_OptionLabels.Add( dicLabel );
            }
            else
            {
                m_OptionLabels.Add( label );
            }
            // A null callback is still added so later labels keep their index; FireOptionCallback
            // skips null entries.
            m_OptionCallbacks.Add( callback );
        }
    }
    
    /// <summary>
    /// Matched against MenuRoot's MenuEvent; for example an event of 10002 is eButtonTwo and fires
    /// the callback at index 1.
    /// </summary>
    enum MenuAction
    {
        eExit = 10000,
        eButtonOne = 10001, 
        eButtonTwo = 10002, 
        eButtonThree = 10003,
    }
    
    /// <summary>
    /// The order matters: UpdatePopup casts the option count straight to this enum, so 0 to 3
    /// options map to these four values in turn.
    /// </summary>
    enum Layout
    {
        eZeroButtons,
        eOneButtons,
        eTwoButtons,
        eThreeButtons,
    }
    
    /// <summary>
    /// Replaced by UpdatePopup as soon as the page is entered.
    /// </summary>
    private Layout                  m_CurrentLayout = Layout.eOneButtons; // always showing 1 buttons in case this is a simple popup
    
    private SVGEntity               m_LayoutOneButtons;
    private SVGEntity               m_LayoutTwoButtons;
    private SVGEntity               m_LayoutThreeButtons;
    private SVGEntity               m_ExitButton;
    
    private SVGText                 m_Title;
    private SVGText                 m_Message;
    private SVGText[]               m_OneButtonsText = new SVGText[1];
    private SVGText[]               m_TwoButtonsText = new SVGText[2];
    private SVGText[]               m_ThreeButtonsText = new SVGText[3];
    
    private static PopupData        m_PopupData;

    //--------------------
    public override bool Instance()
    {
        bool result = base.Instance();

        // These names must match the elements in the SVG resource. Text slot i in each array holds
        // the label for button i+1 of that layout.
        m_LayoutOneButtons = GetSVGResource().Find( "Buttons_1" );
        m_LayoutTwoButtons = GetSVGResource().Find( "Buttons_2" );
        m_LayoutThreeButtons = GetSVGResource().Find( "Buttons_3" );
        m_ExitButton = GetSVGResource().Find( "Exit_Null" );
        
        m_Title = GetSVGResource().FindText( "Var:Title" );
        m_Message = GetSVGResource().FindText( "Var:Message" );
        m_OneButtonsText[0] = GetSVGResource().FindText( "Buttons_1.1_Text" );
        m_TwoButtonsText[0] = GetSVGResource().FindText( "Buttons_2.1_Text" );
        m_TwoButtonsText[1] = GetSVGResource().FindText( "Buttons_2.2_Text" );
        m_ThreeButtonsText[0] = GetSVGResource().FindText( "Buttons_3.1_Text" );
        m_ThreeButtonsText[1] = GetSVGResource().FindText( "Buttons_3.2_Text" );
        m_ThreeButtonsText[2] = GetSVGResource().FindText( "Buttons_3.3_Text" );
        return result;
    }

    //---------------------
    public override void EnterPage()
    {
        base.EnterPage();
        // Fills in text and layout before the first Process frame.
        UpdatePopup();
    }
    
    //---------------------
    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if (!base.ExitPage(action))
        {
            return false;   
        }

        return true;
    }

    //---------------------
    public override void Process()
    {
        base.Process();

        // Without focus, neither the update callback nor the button events are handled.
        if (!HasFocus())
        {
            return;
        }
        CameraController.GetInstance().SetMenusHasTouch();
        
        if (m_PopupData.m_UpdateCallback != null)
        {
            m_PopupData.m_UpdateCallback(m_PopupData);
            UpdatePopup();
        }
        
        int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
        // Zero or less means no event. A positive value outside MenuAction matches no case and
        // MenuEvent is left as it is.
        if ( menuEvent > 0 )
        {
            switch( (MenuAction)( menuEvent ) )
            {
                // exit
                case MenuAction.eExit:
                {
                    // The dismiss button closes the popup without firing any option callback.
                    MenuRoot.Instance().RemovePopup( "MenuLayerGenericPopup" );
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    break;
                }
                
                // option 1
                case MenuAction.eButtonOne:
                {
                    // The callback runs before the popup is removed. MenuEvent is then reset to 0
                    // so the same press is not handled again next frame.
                    FireOptionCallback( 0 );
                    MenuRoot.Instance().RemovePopup( "MenuLayerGenericPopup" );
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    
                    break;
                }
                
                // option 2
                case MenuAction.eButtonTwo:
                {
                    FireOptionCallback( 1 );
                    MenuRoot.Instance().RemovePopup( "MenuLayerGenericPopup" );
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    break;
                }
                
                // option 3
                case MenuAction.eButtonThree:
                {
                    FireOptionCallback( 2 );
                    MenuRoot.Instance().RemovePopup( "MenuLayerGenericPopup" );
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    break;
                }
                
            }
        }
    }
    
    //----------------------
    private void FireOptionCallback( int index )
    {
        // The count check means a button index with no matching option does nothing.
        if ( m_PopupData.m_OptionCallbacks.Count > index && m_PopupData.m_OptionCallbacks[index] != null )
        {
            m_PopupData.m_OptionCallbacks[index]( m_PopupData );
        }
    }

    //----------------------
    private void UpdatePopup()
    {
        // Did the callback say we need to get outta here?
        if (m_PopupData.m_ForceClosed)
        {
            // Returning here leaves the text and layout as they were.
            MenuRoot.Instance().RemovePopup( "MenuLayerGenericPopup" );
            return;
        }
        
        // pick correct layout
        m_CurrentLayout = (Layout)m_PopupData.m_OptionLabels.Count;
        
        m_LayoutOneButtons.SetVisible( m_CurrentLayout == Layout.eOneButtons );
        m_LayoutTwoButtons.SetVisible( m_CurrentLayout == Layout.eTwoButtons );
        m_LayoutThreeButtons.SetVisible( m_CurrentLayout == Layout.eThreeButtons );
        
        // replace text
        string dicTitle = DictionaryManager.Instance().GetDictionary().GetPhrase( m_PopupData.m_Title );
        string dicMessage = DictionaryManager.Instance().GetDictionary().GetPhrase( m_PopupData.m_Message );
        
        // Falls back to the untranslated text when the dictionary has no phrase for it.
        if (dicTitle != null)
        {
            m_Title.SetText( dicTitle );
        }
        else
        {
            m_Title.SetText( m_PopupData.m_Title );
        }
        
        if (dicMessage != null)
        {
            m_Message.SetText( dicMessage );
        }
        else
        {
            m_Message.SetText( m_PopupData.m_Message );
        }
        
        m_ExitButton.SetVisible( m_PopupData.m_HasDimissButton );
        
        // Labels are set as stored, since AddOption has already translated them.
        switch( m_CurrentLayout )
        {
            case Layout.eZeroButtons:
                break;
                
            case Layout.eOneButtons:
                m_OneButtonsText[0].SetText( m_PopupData.m_OptionLabels[0] );
                break;
                
            case Layout.eTwoButtons:
                m_TwoButtonsText[0].SetText( m_PopupData.m_OptionLabels[0] );
                m_TwoButtonsText[1].SetText( m_PopupData.m_OptionLabels[1] );
                break;
                
            case Layout.eThreeButtons:
                m_ThreeButtonsText[0].SetText( m_PopupData.m_OptionLabels[0] );
                m_ThreeButtonsText[1].SetText( m_PopupData.m_OptionLabels[1] );
                m_ThreeButtonsText[2].SetText( m_PopupData.m_OptionLabels[2] );
                break;
        }
    }
    
    //------------------------
    // Static Function for setting the data for the popup
    //------------------------
    public static void QueuePopup( PopupData data )
    {
        // Layout has values for at most three options, so a fourth would have no layout or button
        // slots.
        Jet.Debug.Assert( data.m_OptionLabels.Count < 4, "Too many options added" );
        m_PopupData = data;
        // MenuRoot creates the popup later under this name; it must match the name passed to
        // RemovePopup.
        MenuRoot.Instance().QueuePopup( "MenuLayerGenericPopup" );
    }
}
