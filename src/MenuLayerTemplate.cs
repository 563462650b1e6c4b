/*
 * Provides a menu layer whose overrides each only call the MenuLayer base; Process returns early
 * when the layer has no focus, and has nothing further to do either way.
 */
using UnityEngine;
using Jet.Menus;
using Jet.SVG;

public class MenuLayerTemplate : MenuLayer
{
    public MenuLayerTemplate()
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
            return;
        }
    }

    public override void Render( float Delta )
    {
        base.Render( Delta );
    }
}
