/*
 * Shows a seven-slot daily reward popup and grants the current day's reward when the player
 * accepts. Instance scales the layout for some aspect ratios, adds a particle system and wraps
 * seven slot groups in DailyRewardItem. EnterPage gets the current reward day from
 * DailyRewardsManager, fills each slot from DailyRewardDatabase by day number, and keeps the
 * current day's data in m_Prize. Process handles exit and accept events, and accept calls
 * AwardPrize before Dismiss. ExitPage reports the popup as seen only after the base exit succeeds.
 */
using System.Collections.Generic;
using Jet;
using Jet.Menus;
using Jet.SVG;
using UnityEngine;
using Debug = Jet.Debug;

public class MenuLayerDailyRewardsPopup : MenuLayerMessageBox 
{
	/// <summary>
	/// References to the parts of one slot, each looked up beneath that slot's root entity.
	/// </summary>
	private class DailyRewardItem
	{
		public SVGText m_DayCount;
		public SVGText m_Amount;
		public SVGImage m_Icon;
		public SVGEntity m_Tick;
		public SVGEntity m_ClaimButton;
		public SVGEntity m_Claimed_NULL;
		public SVGEntity m_RewardFrame;

		public DailyRewardItem( SVGEntity root )
		{
			m_DayCount = root.Find(root, "DayCount", typeof(SVGText)) as SVGText;
			m_Amount = root.Find( root, "VAR:RewardAmount", typeof(SVGText)) as SVGText;	
			m_Icon = root.Find( root, "RewardIcon01", typeof(SVGImage)) as SVGImage;
			m_Tick = root.Find( root, "Icon_Tick", typeof(SVGEntity));
			m_ClaimButton = root.Find( root, "ClaimButton_NULL", typeof(SVGEntity));
			m_Claimed_NULL = root.Find(root, "Claimed_NULL", typeof(SVGEntity));
			m_RewardFrame = root.Find<SVGEntity>( "HUD_MedMeterFrame" );
		}
	}

	/// <summary>
	/// Loaded with an effect and triggered when the player accepts the reward.
	/// </summary>
	private SVGParticleSystem m_ParticleSystem;

	List<DailyRewardItem> m_DailyRewardItems = new List<DailyRewardItem>();

	/// <summary>
	/// Receives the current day's icon texture in EnterPage.
	/// </summary>
	SVGImage m_RewardIconExitAnim;
	
	/// <summary>
	/// The current day's reward data, set in EnterPage. AwardPrize does nothing while it is null.
	/// </summary>
	DailyRewardDatabase.DailyRewardData m_Prize;
	private SVGEntity m_AspectScaleNull;

	public override bool Instance()
	{
		
		// Build template for alert messages and references to the DOM
		bool result = base.Instance();

		m_AspectScaleNull = GetSVGResource().Find("AspectScaleNull");
		// The iPad aspect is checked first. Any other aspect keeps the default scale.
		if(MenuRoot.Instance().IsIPadAspect()) 
		{
			m_AspectScaleNull.SetScale(0.8f);
		}
		else if(MenuRoot.Instance().IsIPhone4Aspect()) 
		{
			m_AspectScaleNull.SetScale(0.7f);
		}

		// Particle system
		m_ParticleSystem = new SVGParticleSystem();
		GetSVGResource().Find("FX_Burst").AddChild( m_ParticleSystem );

		GetSVGResource().Find("Close_NULL").SetVisible(false);

		m_RewardIconExitAnim = GetSVGResource().FindImage("ResourceIcon_Blank");

		// The order of these adds maps the slots to days: list index i shows day i + 1, so
		// Slot1_NULL is day 1.
		m_DailyRewardItems.Add( new DailyRewardItem(GetSVGResource().Find("Slot1_NULL")) );
		m_DailyRewardItems.Add( new DailyRewardItem(GetSVGResource().Find("Slot2_NULL")) );
		m_DailyRewardItems.Add( new DailyRewardItem(GetSVGResource().Find("Slot3_NULL")) );
		m_DailyRewardItems.Add( new DailyRewardItem(GetSVGResource().Find("Slot4_NULL")) );
		m_DailyRewardItems.Add( new DailyRewardItem(GetSVGResource().Find("Slot5_NULL")) );
		m_DailyRewardItems.Add( new DailyRewardItem(GetSVGResource().Find("Slot6_NULL")) );
		m_DailyRewardItems.Add( new DailyRewardItem(GetSVGResource().Find("Slot7_NULL")) );

		return result;
	}

	public override void EnterPage()
	{
		base.EnterPage ();

		int rewardDay = DailyRewardsManager.Instance().GetRewardDay();

		// Populate the slots.
		for ( int i = 0; i < m_DailyRewardItems.Count; i++ )
		{
			// Day numbers are 1-based to match both GetRewardDay and GetDataForDay.
			int rewardDayNumber = i + 1;

			DailyRewardItem item = m_DailyRewardItems[i];
			DailyRewardDatabase.DailyRewardData rewardData = DailyRewardDatabase.Instance().GetDataForDay( rewardDayNumber );

			item.m_DayCount.SetTextTag( "Day" + rewardDayNumber.ToString());
			// The amount is cleared first, so crate slots show no number.
			item.m_Amount.SetText("" );

			// The first matching check wins: small crate, then large crate, then coins, then
			// premium. Data with both coins and premium shows only coins.
			if ( rewardData.m_Crate == DailyRewardDatabase.DailyRewardDataType.eSmallCrate )
			{
				item.m_Icon.SetTexture("SVG/PNG/ResourceIcon_SmallCrate.png");
			}
			else if ( rewardData.m_Crate == DailyRewardDatabase.DailyRewardDataType.eLargeCrate )
			{
				item.m_Icon.SetTexture("SVG/PNG/ResourceIcon_LargeCrate.png");
			}
			else if ( rewardData.m_Coins > 0 )
			{
				item.m_Icon.SetTexture("SVG/PNG/ResourceIcon_Coins.png");
				item.m_Amount.SetText( rewardData.m_Coins.ToString());
			}
			else if ( rewardData.m_Premium > 0 )
			{
				item.m_Icon.SetTexture("SVG/PNG/ResourceIcon_Premium.png");
				item.m_Amount.SetText( rewardData.m_Premium.ToString());
			}
			else
			{
				Debug.LogError("Daily reward data is not a crate and has no coins or premium");
				item.m_Icon.SetTexture("SVG/PNG/ResourceIcon_Coins.png");
				// Falls back to 10 coins written onto the day's data object. For the current day,
				// that same object becomes m_Prize, so the shown amount matches what AwardPrize
				// adds.
				rewardData.m_Coins = 10;
				item.m_Amount.SetText( rewardData.m_Coins.ToString());
			}

			// Each slot is in one of three states. The current day shows the claim button. Earlier
			// days show a tick at 0.5 opacity. Later days show neither.
			if ( rewardDayNumber == rewardDay )
			{
				item.m_ClaimButton.SetVisible( true );
				item.m_Tick.SetVisible( false );
				item.m_Claimed_NULL.SetOpacity( 1f );

				// Store the reward icon so we can animate it when the player collects it.
				m_RewardIconExitAnim.SetTexture(item.m_Icon.GetTexturePath());

				// Store off the reward data.
				m_Prize = rewardData;
			}
			else if ( rewardDayNumber < rewardDay )
			{
				item.m_ClaimButton.SetVisible( false );
				item.m_Tick.SetVisible( true );
				item.m_Claimed_NULL.SetOpacity( 0.5f );
			}
			else
			{
				item.m_ClaimButton.SetVisible( false );
				item.m_Tick.SetVisible( false );
				item.m_Claimed_NULL.SetOpacity( 1f );
			}
		}

	}

	public override bool ExitPage( eMenuAction action = eMenuAction.eAction_Select )
	{
		// The seen notification is sent only when the base exit succeeds.
		if( !base.ExitPage(action) ) return false;
		DailyRewardsManager.Instance().OnDailyRewardSeen();
		return true;
	}

	public override bool Animate ()
	{
		return base.Animate ();
	}
	
	public override void Process()
	{
		base.Process ();
		// Without focus the layer neither marks touch nor handles events.
		if ( !HasFocus() ) return;

		CameraController.GetInstance().SetMenusHasTouch();

		int event_val = MenuRoot.Instance().GetMenuVars().MenuEvent;
		switch ( event_val )
		{
		case (int)MenuActions.MENU_ACTION_EXIT:
		{
			MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuEvent.MENU_NULL_EVENT;
			Dismiss();
		}
		break;
		case (int)MenuActions.MENU_ACTION_ACCEPT:
		{
			// The event is cleared and the prize awarded before the popup is removed. The sound
			// and burst effect follow afterwards.
			MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuEvent.MENU_NULL_EVENT;
			AwardPrize ();
			Dismiss();
			
			AudioManager.Instance().PlaySFX("SFX_PositiveSmall");

			m_ParticleSystem.LoadSystem( "2DVFX/LevelUpExplosion" );
			m_ParticleSystem.Trigger();
		}
		break;
		}
	}

	public void AwardPrize()
	{
		if ( m_Prize != null )
		{
			// The claim is reported for every prize type. Only the default branch changes the
			// player's currency here.
			DailyRewardsManager.Instance().OnClaimDailyReward( m_Prize );

			switch ( m_Prize.m_Crate )
			{
			case DailyRewardDatabase.DailyRewardDataType.eSmallCrate:
			{
				// Trigger a small crate animation, taking the player to the level up screen.
				// This is part of the level up procedure and is handled elsewhere.
			}
			break;
			case DailyRewardDatabase.DailyRewardDataType.eLargeCrate:
			{
				// Trigger a large crate animation, taking the player to the level up screen.
				// This is part of the level up procedure and is handled elsewhere.
			}
			break;

			case DailyRewardDatabase.DailyRewardDataType.eDayData:
			case DailyRewardDatabase.DailyRewardDataType.eNone:
			default:
			{
				// Coins and premium are both added, so a zero in either leaves that balance
				// unchanged.
				Economy.Instance().Coins += m_Prize.m_Coins;
				Economy.Instance().Premium += m_Prize.m_Premium;
			}
			break;
			}
		}
	}

	public void Dismiss()
	{
		// Removes the popup by its registered name and clears any pending menu event.
		MenuRoot.Instance().RemovePopup("MenuLayerDailyRewardsPopup");
		MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuEvent.MENU_NULL_EVENT;
	}

	public override void Render(float Delta)
	{
		base.Render(Delta);
	}

}
