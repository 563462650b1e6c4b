/*
 * Maps AnimationID values to animation name strings by array index, and picks a carry or idle
 * animation from the name of a carried resource. The enum order and the s_AnimationNames order
 * must match entry for entry, because the lookup is a plain cast to int.
 */
using UnityEngine;

public class AnimationMappings {

	public enum AnimationID
	{
		Celebrate = 0,
		Walk,
		Run,
		Idle,
		Idle_Special,
		Idle_Special2,
		Interact,
		Carry_Water,
		Carry_Wood,
		Carry_Box,
		IdleWith_Water,
		IdleWith_Wood,
		IdleWith_Box,
		Interact_WithAxe,
		Interact_WithHammer,
		RowingBoat_Left,
		RowingBoat_Right,
		Interact_WithScythe,
		Interact_WithSpade,
		Interact_Build,
		Interact_Build2,
		Interact_WithBucket,
		Fishing_Cast,
		Fishing_Idle,
		Interact_Scavenge,
		Invalid
	};

	/// <summary>
	/// Indexed by (int)AnimationID. Invalid, the last enum value, has no entry, so a new
	/// animation's name must go at the same position as its enum value.
	/// </summary>
	public static string[] s_AnimationNames = new string[]
	{
		"celebrate",
		"walk",
		"Run",
		"idle",
		"idle_special",
		"idle_special2",
		"interact",
		"Carry_Water",
		"Carry_Wood",
		"Carry_Box",
		"IdleWith_Water",
		"IdleWith_Wood",
		"IdleWith_Box",
		"Interact_WithAxe",
		"Interact_WithHammer",
		"RowingBoat_Left",
		"RowingBoat_Right",
		"Interact_WithScythe",
		"Interact_WithSpade",
		"Interact_Build",
		"Interact_Build2",
		"Interact_WithBucket",
		"Fishing_Cast",
		"Fishing_Idle",
		"Interact_Scavenge"

	};

	public static string GetAnimationName(AnimationID id)
	{
		if (id == AnimationID.Invalid)
			return string.Empty;

		return s_AnimationNames[(int)id];
	}

	/// <summary>
	/// A null or empty resource means nothing is carried. Matching is exact and case-sensitive, so
	/// any other name, such as "water", gets the box animation.
	/// </summary>
	public static AnimationID GetWalkAnimationForResource(string resource)
	{
		if (resource == null || resource.Length <= 0)
			return AnimationID.Walk;

		if (resource.Equals("Water"))
			return AnimationID.Carry_Water;

		if (resource.Equals("Wood"))
			return AnimationID.Carry_Wood;

		return AnimationID.Carry_Box;
	}

	public static AnimationID GetIdleAnimationForResource(string resource)
	{
		if (resource == null || resource.Length <= 0)
			return AnimationID.Idle;

		if (resource.Equals("Water"))
			return AnimationID.IdleWith_Water;

		if (resource.Equals("Wood"))
			return AnimationID.IdleWith_Wood;

		return AnimationID.IdleWith_Box;
	}
}
