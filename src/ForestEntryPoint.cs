/*
 * A forest harvest point whose harvest actions stay hidden until the quest system makes them
 * visible, and whose workers swing an axe while a harvest that uses one is running.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Jet.SVG;


public class ForestEntryPoint : HarvestableBuilding
{
    #region Behaviour methods
    #endregion

    protected override List<HarvestAction> GetFilteredHarvestActions()
    {
        if (QuestManager.Instance().GetElementVisibility(UIElement.eAction_HarvestEntryPoint))
        {
            return base.GetFilteredHarvestActions();
        }
        else
        {
            return new List<HarvestAction>();
        }
    }

    public override AnimationMappings.AnimationID GetAIInteractionAnimation(PeopleManager.Person person)
    {
        if (IsHarvesting())
        {
            HarvestAction action = m_HarvestAction;
            // The tool is looked up for the season in which the harvest began, so a later change
            // of season doesn't change the animation.
            if (action.GetToolId(m_SeasonHarvestActionStarted) == "Axe")
            {
                return AnimationMappings.AnimationID.Interact_WithAxe;
            }
            return AnimationMappings.AnimationID.Interact;
        }

        return base.GetAIInteractionAnimation(person);
    }
}
