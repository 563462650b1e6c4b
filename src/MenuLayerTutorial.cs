/*
 * Shows a tutorial overlay whose Root node is visible only while the first sub-animation player is
 * still running. Callers get that player through GetSubAnimationPlayer(), which hides Root
 * straight away; the next focused Process shows Root again if the player has not finished.
 */
using UnityEngine;
using Jet.Menus;
using Jet.SVG;

public class MenuLayerTutorial : MenuLayerHUDBase
{
    private enum AnimPlayer
    {
        eExternal,
    };

    private SVGEntity m_Root;

    public MenuLayerTutorial()
    {

    }

    public override bool Instance()
    {
        bool status = base.Instance();
        m_Root = GetSVGResource().Find("Root");
        return status;
    }

    public override void EnterPage()
    {
        base.EnterPage();

        // On iPad-shaped screens the left and right aligned groups are shrunk to 80% of their
        // size.
        if( MenuRoot.Instance().IsIPadAspect() )
        {
            ((GeNode)GetSVGResource().Find("Left:Align")).SetScale(0.8f);
            ((GeNode)GetSVGResource().Find("Right:Align")).SetScale(0.8f);
        }
    }

    public override bool ExitPage( eMenuAction action = eMenuAction.eAction_Select )
    {
        if( !base.ExitPage( action ) ) 
        {
            return false;
        }
        
        return true;
    }

    public override void Process()
    {
        base.Process();
        if( !HasFocus() ) 
        {
            return;
        }

        m_Root.SetVisible(!GetSubAnimationPlayer(0).Finished());
    }

    public SVGSubAnimationPlayer GetSubAnimationPlayer()
    {
        m_Root.SetVisible(false);
        return GetSubAnimationPlayer(0);
    }
}
