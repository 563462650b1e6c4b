/*
 * Base for tutorial quests, holding a shared focal point and a helper that randomises a value
 * around itself.
 */
using UnityEngine;
using Jet;

public class QuestTypeTutorial : QuestType
{
	protected Vector3 m_FocalPoint = new Vector3(14.5f, 3.74f, 4.5f);

	public QuestTypeTutorial() : base()
	{
	}

	protected float GetFuzzyFloat(float value, float percentage = 0.15f)
	{
		float range = value * percentage;
		return Random.Range(value - range, value + range);
	}
}
