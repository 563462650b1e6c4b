/*
 * Provides a message-box popup whose overrides only call the MenuLayerMessageBox base. Once the
 * popup has focus, Process reads the shared menu event but takes no action on it.
 */
using UnityEngine;
using Jet.Menus;
using Jet.SVG;

public class MenuLayerTemplatePopup : MenuLayerMessageBox
{
    public MenuLayerTemplatePopup()
    {
    }

    public override bool Instance()
    {
        return base.Instance();
    }

    public override void EnterPage()
    {
        base.EnterPage();
    }

    public override bool ExitPage( eMenuAction action = eMenuAction.eAction_Select )
    {
        if( !base.ExitPage( action ) ) 
        {
            return false;
        }
        
        return true;
    }

    public override bool Animate()
    {
        return base.Animate();
    }

    public override void Process()
    {
        base.Process();
        if( !HasFocus() ) 
        {
            return; // we are a popup
        }

        // The event is never reset here, so it stays set for whatever reads MenuEvent next.
        int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;

        if ( menuEvent != 0 )
        {
            
        }
    }

    public override void Render( float Delta )
    {
        base.Render( Delta );
    }
}
