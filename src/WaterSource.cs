/*
 * A harvestable building that adds each finished harvest's claimed amount to the HarvestWater stat
 * and plays a bucket animation while harvesting.
 */
using UnityEngine;
using Jet.SVG;

public class WaterSource : HarvestableBuilding
{
    public override void FinishHarvesting()
    {
        base.FinishHarvesting();
        Jet.Singleton<StatsManager>.Instance().AddToStat("HarvestWater", HarvestClaimed, null);
    }
    public override AnimationMappings.AnimationID GetAIInteractionAnimation(PeopleManager.Person person)
    {
        if (IsHarvesting())
            return AnimationMappings.AnimationID.Interact_WithBucket;

        return base.GetAIInteractionAnimation(person);
    }
}
