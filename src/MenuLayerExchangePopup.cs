/*
 * Offers to cover a shortfall in coins, people and named resources with premium currency, or with
 * a watched advert. Callers pass the required ResourceBundle and two callbacks through SetData
 * before the page opens. EnterPage runs UpdateItems, which fills up to six slots with each deficit
 * and its premium price, sums the prices into m_TotalPremium and decides whether the advert button
 * appears. Process then converts, sends the player to the IAP menu, cancels, or starts an advert.
 * An advert reward seen on a later frame converts with no premium charge. Every path that closes
 * the popup removes it by name and clears the menu event.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Jet;
using Jet.Menus;
using Jet.SVG;
using Debug = Jet.Debug;

public class MenuLayerExchangePopup : MenuLayerMessageBox
{
	/// <summary>
	/// Event codes start at 10000. Process casts the raw menu event to this enum, and any other
	/// non-null event matches no case and is left in place.
	/// </summary>
	private enum MenuAction 
	{
		eExit = 10000,
		eExchange,
		eAdvert,
	};

	/// <summary>
	/// Groups one slot's entities, found from the root name plus a suffix. For example, "Item0"
	/// gives Item0_Title, Item0_Count, Item0_Cost and Item0_Icon.
	/// </summary>
	public class ExchangeResource
	{
		public ExchangeResource( SVGResource svgResource, string rootName )
		{
			m_Root = svgResource.Find( rootName );
			m_Title = svgResource.FindText( string.Format("{0}_Title", rootName ));
			m_Quantity = svgResource.FindText( string.Format("{0}_Count", rootName ));
			m_Cost = svgResource.FindText( string.Format("{0}_Cost", rootName ));
			m_Icon = svgResource.FindImage( string.Format("{0}_Icon", rootName ));
		}

		public SVGEntity	m_Root;
		public SVGText		m_Title;
		public SVGText		m_Quantity;
		public SVGText		m_Cost;
		public SVGImage		m_Icon;

		public void SetVisible( bool visible )
		{
			m_Root.SetVisible( visible );
		}

		public void	SetTitle( string text )
		{
			m_Title.SetTextTag( text );
		}

		/// <summary>
		/// Shows "x" followed by the count, so 3 becomes "x3", and makes the slot visible.
		/// </summary>
		public void SetQuanitiy( int required )
		{
			m_Quantity.SetText( "x"+required.ToString() );
			SetVisible( true );
		}

		/// <summary>
		/// Shows the cost followed by the dictionary's premium symbol phrase and makes the slot
		/// visible.
		/// </summary>
		public void SetPremiumCost( int cost )
		{
			m_Cost.SetText( string.Format( "{0} {1}", cost.ToString(), DictionaryManager.Instance().GetDictionary().GetPhrase( "PremiumSymbol" )));
			SetVisible( true );
		}

		public void SetIcon( string name )
		{
			Economy.Instance().SetResourceIcon( m_Icon, name );
		}
	}

	private SVGText m_Exchange;

	// Inputs
	private ResourceBundle m_Costs;
	/// <summary>
	/// Sum of the premium prices of the shown deficits. UpdateItems recomputes it, and an advert
	/// conversion zeroes it.
	/// </summary>
	private int m_TotalPremium;
	private ResourceBundle.SpendResourcesDelegate m_OnConversion;
	private ResourceBundle.SpendResourcesDelegate m_OnCancel;

	private List<ExchangeResource> m_Items = new List<ExchangeResource>(); 

	private	SVGEntity m_Items_Null;
	private SVGEntity m_ExchangeButton;
	private SVGEntity m_AdvertButton;

	/// <summary>
	/// Set by InitAdvertOption. It gates both the advert button and the advert-reward handling in
	/// Process.
	/// </summary>
	private bool m_AdvertOptionEnabled = true;

	public override bool Instance()
	{
		// Build template for alert messages and references to the DOM
		bool result = base.Instance();

		// Six slots means at most six deficits can be offered.
		m_Items.Add( new ExchangeResource( GetSVGResource(), "Item0" ));
		m_Items.Add( new ExchangeResource( GetSVGResource(), "Item1" ));
		m_Items.Add( new ExchangeResource( GetSVGResource(), "Item2" ));
		m_Items.Add( new ExchangeResource( GetSVGResource(), "Item3" ));
		m_Items.Add( new ExchangeResource( GetSVGResource(), "Item4" ));
		m_Items.Add( new ExchangeResource( GetSVGResource(), "Item5" ));

		m_Exchange = GetSVGResource().FindText("Exchange" );
		m_Items_Null = GetSVGResource().Find( "Items_Null" );
		m_ExchangeButton = GetSVGResource().Find("Exchange_Null" );
		m_AdvertButton = GetSVGResource().Find("AdvertButton" );

		return result;
	}

	private void InitAdvertOption()
	{
		// Depends on the total premium, which is why UpdateItems calls this only after the totals
		// are computed.
		m_AdvertOptionEnabled = AdvertisingManager.Instance().CanAdvertBeUsedToSpeedUp( m_TotalPremium );
		m_AdvertButton.SetVisible(m_AdvertOptionEnabled);
		if ( m_AdvertOptionEnabled )
		{
			// When both buttons show, the exchange button mirrors the advert button's X. Otherwise
			// it is centred.
			m_ExchangeButton.SetPositionX(-m_AdvertButton.GetPosition().x);
		}
		else
		{
			m_ExchangeButton.SetPositionX(0);
		}
	}

	public override void EnterPage ()
	{
		base.EnterPage ();

		// Seeing the popup will cause the user to skip a previously unclaimed reward if they have exited
		// the popup without explicitly agreeing to claim the fractional element of the resource they will benefit
		// from.
		AdvertisingManager.Instance().ResetUnclaimedRewards();

		// SetData must be called before the page is entered, and again after each exit.
		Debug.Assert( m_Costs != null, "Costs cannot be null. Did you call SetCost?" );
		UpdateItems();

		// mission skip opened
		EventManager.Instance().TriggerEvent("opnmissm");
	}

	public override bool ExitPage( eMenuAction action = eMenuAction.eAction_Select )
	{
		if( !base.ExitPage(action) ) return false;

		// Cleared after a successful exit, so stale costs cannot be reused by the next EnterPage.
		m_Costs = null;
		m_OnConversion = null;

		return true;
	}
	
	public override bool Animate ()
	{
		return base.Animate ();
	}
	
	public override void Process()
	{
		base.Process ();

		// Don't process any input if the user is currently watching an advertisement.
		if ( AdvertisingManager.Instance().IsShowingAdvert() )
		{
			return;
		}

		// Handle the case where the player has watched an advert while this popup was still on screen.
		if ( m_AdvertOptionEnabled && AdvertisingManager.Instance().GetNumUnclaimedRewards() > 0 )
		{
			// Resets the unclaimed rewards and clears the event before converting, so one reward
			// is used once. fromAdvert makes the conversion charge no premium.
			AdvertisingManager.Instance().ResetUnclaimedRewards();
			MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuEvent.MENU_NULL_EVENT;
			PerformConversion( true );
			if (m_OnConversion != null)
			{
				m_OnConversion();
			}

			MenuRoot.Instance().RemovePopup("MenuLayerExchangePopup");
			return;
		}

		int event_val = MenuRoot.Instance().GetMenuVars().MenuEvent;

		if ( event_val != (int)MenuEvent.MENU_NULL_EVENT )
		{
			switch( (MenuAction)event_val )
			{
				case MenuAction.eExit:
				{
					if (m_OnCancel != null)
					{
						m_OnCancel();
					}

					MenuRoot.Instance().RemovePopup("MenuLayerExchangePopup");

					MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuEvent.MENU_NULL_EVENT;
				}
				break;

				case MenuAction.eExchange:
				{
					// Exactly enough premium counts as enough. Otherwise the cancel callback runs
					// and the IAP menu opens. The popup is removed in both cases.
					if( m_TotalPremium <= Economy.Instance().Premium )
					{
						PerformConversion();
						if (m_OnConversion != null)
						{
							m_OnConversion();
						}
					}
					else
					{
						if (m_OnCancel != null)
						{
							m_OnCancel();
						}

						MenuRoot.Instance().StartMenu( "IAP", false );
					}

					MenuRoot.Instance().RemovePopup("MenuLayerExchangePopup");

					MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuEvent.MENU_NULL_EVENT;
				}
				break;

				case MenuAction.eAdvert:
				{
					// Only starts the advert. Its reward is picked up by the unclaimed-rewards
					// check on a later frame.
					if ( m_AdvertOptionEnabled )
					{
						AdvertisingManager.Instance().AttemptToShowAdvert();
					}
					MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuEvent.MENU_NULL_EVENT;
				}
				break;
			}

		}

	}

	public void UpdateItems()
	{
		// The total and all slots are reset, so a repeat call carries nothing over. Used slots are
		// shown again by SetQuanitiy and SetPremiumCost.
		m_TotalPremium = 0;

		// Clear and hide unused resource items.
		for ( int i = 0; i < m_Items.Count; i++ )
		{
			m_Items[i].SetVisible(false);
		}

		// Populate resource items.
		int itemsPopulated = 0;
		{
			// Coins and people are priced at fixed rates from settings. Named resources are priced
			// by Economy in CreateItemOnDeficit.
			CreateItemOnDeficitFixedRate( "Coins", Economy.Instance().Coins, m_Costs.m_Coins, SettingsDatabase.Instance().GetFloatSetting("COIN_TO_PREMIUM"), ref itemsPopulated );
			CreateItemOnDeficitFixedRate( "People", GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount(), m_Costs.m_People, SettingsDatabase.Instance().GetFloatSetting("PERSON_TO_PREMIUM"), ref itemsPopulated );

			foreach ( KeyValuePair<string,int> keyValue in m_Costs.m_Resources )
			{
				CreateItemOnDeficit( keyValue.Key, Economy.Instance().GetResourceAmount(keyValue.Key), keyValue.Value, ref itemsPopulated );
			}
		}

		// Reposition the resource block based on the number of resources being shown.
		switch ( itemsPopulated )
		{
		// Zero items also land here. From 2 to 4 items, each extra item shifts the block left by
		// 170, so 3 items give -340. Five and six items shrink the block and use their own
		// offsets.
		case 1:
		default:
			m_Items_Null.SetScale(1.0f);
			m_Items_Null.SetPositionX(0);
			break;

		case 2:
			m_Items_Null.SetScale(1.0f);
			m_Items_Null.SetPositionX(-160+-10);
			break;

		case 3:
			m_Items_Null.SetScale(1.0f);
			m_Items_Null.SetPositionX(-320+-20);
			break;

		case 4:
			m_Items_Null.SetScale(1.0f);
			m_Items_Null.SetPositionX(-480+-30);
			break;

		case 5:
			m_Items_Null.SetScale(0.9f);
			m_Items_Null.SetPositionX(-600+0);
			break;

		case 6:
			m_Items_Null.SetScale(0.7f);
			m_Items_Null.SetPositionX(-590+0);
			break;
		}

		// Reword the exchange label for exchange if ther isn't enough premium.
		// (ie. You technically CAN convert resources...just not the amount to purchase your requirements)
		if ( m_TotalPremium <= Economy.Instance().Premium )
		{
			// For example, with 50 premium owned and a total of 50, the exchange label is shown
			// rather than the store prompt.
			m_Exchange.SetText( string.Format( DictionaryManager.Instance().GetDictionary().GetPhrase("ExchangeForPremium"), m_TotalPremium ));
		}
		else
		{
			m_Exchange.SetTextTag( "GoToStore" );
		}

		// be sure to use new total premium cost, that may have been changed by adding extra items 
		InitAdvertOption();
	}

	private void CreateItemOnDeficitFixedRate( string title, int owned, int required, float exchangeRate, ref int itemIndex )
	{
		// A zero or negative deficit still gets a cost, but that cost is used only when the
		// deficit is positive. CeilToInt rounds up: a rate of 0.3 with a deficit of 7 gives 2.1,
		// which becomes 3.
		int deficit = required - owned;
		int cost = Mathf.CeilToInt( exchangeRate * deficit );

		if( deficit > 0 )
		{
			// When all six slots are used, the item is logged and skipped, and neither the index
			// nor the total changes.
			if( itemIndex >= m_Items.Count )
			{
				Debug.LogError( "Too many items to exchange, player will not be offered " + title );
			}
			else
			{
				m_Items[itemIndex].SetIcon( title );
				m_Items[itemIndex].SetTitle( title );
				m_Items[itemIndex].SetQuanitiy( deficit );
				m_Items[itemIndex].SetPremiumCost( cost );

				++itemIndex;
				m_TotalPremium += cost;
			}
		}
	}

	private void CreateItemOnDeficit( string itemID, int owned, int required, ref int itemIndex )
	{
		int deficit = required - owned;
		// Economy prices the whole deficit for this resource ID.
		int cost = Economy.Instance().GetPremiumCostForResource( itemID, deficit );

		if( deficit > 0 )
		{
			if( itemIndex >= m_Items.Count )
			{
				Debug.LogError( "Too many items to exchange, player will not be offered " + itemID );
			}
			else
			{
				m_Items[itemIndex].SetIcon( itemID );
				m_Items[itemIndex].SetTitle( itemID );
				m_Items[itemIndex].SetQuanitiy( deficit );
				m_Items[itemIndex].SetPremiumCost( cost );

				++itemIndex;
				m_TotalPremium += cost;
			}
		}
	}

	private void PerformConversion( bool fromAdvert = false )
	{
		if( fromAdvert )
		{
			m_TotalPremium = 0;
		}

		ResourceBundle spendBundle = new ResourceBundle();
		// Each amount is the smaller of required and owned, so the player spends what they have
		// and premium covers the rest. For example, a cost of 500 coins with 320 owned spends 320
		// coins plus m_TotalPremium.
		spendBundle.m_Coins = Math.Min( m_Costs.m_Coins, Economy.Instance().Coins );
		spendBundle.m_People = Math.Min( m_Costs.m_People, GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount());
		spendBundle.m_Premium = m_TotalPremium;

		foreach ( KeyValuePair<string,int> keyValue in m_Costs.m_Resources )
		{
			spendBundle.m_Resources.Add( keyValue.Key, Math.Min( keyValue.Value, Economy.Instance().GetResourceAmount( keyValue.Key )));
		}

		// OnSpend is passed as the completion callback and has an empty body.
		Economy.Instance().SpendResources( spendBundle, OnSpend, null );
	}

	public void OnAward( ResourceBundle change )
	{
		// We don't care about the reward.
	}

	public void OnSpend( )
	{
	}

	/// <summary>
	/// Must be called before EnterPage. The callbacks may be null, since Process checks them before
	/// calling.
	/// </summary>
	public void SetData( ResourceBundle costs, ResourceBundle.SpendResourcesDelegate onConversion, ResourceBundle.SpendResourcesDelegate onCancel )
	{
		m_Costs = costs;
		m_OnConversion = onConversion;
		m_OnCancel = onCancel;
	}
	
	public ResourceBundle GetCosts()
	{
		return m_Costs;
	}

	public override void Render(float Delta)
	{
		base.Render(Delta);
	}
}
