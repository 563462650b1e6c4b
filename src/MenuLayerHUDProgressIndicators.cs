/*
 * Draws world-anchored HUD widgets over the 3D scene: construction progress bars, health bars with
 * a repair icon, harvest bubbles, rising float-away icons and texts, resources flying to the store
 * or XP flying to the HUD, one character message bubble and a camp fire quest counter. Instance
 * fills fixed pools from numbered SVG nodes, so the SVG decides how many of each widget can show
 * at once. Each frame Process marks the widgets that game state wants and handles taps.
 * LateProcess then projects world positions into SVG space, runs the fades and returns finished
 * widgets to their pools. The claim icons, flying resources and bubble timers are static, so other
 * code's static calls share the pools that Instance fills.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Jet.Menus;
using Jet.SVG;

public class MenuLayerHUDProgressIndicators : MenuLayerHUDBase
{
	/// <summary>
	/// Container for the message bubble. Process sets its visibility from the quest manager, and
	/// HandleMenuActions counts a bubble tap only while it is visible.
	/// </summary>
	private SVGEntity m_CharacterMessages;

	/// <summary>
	/// In-use progress bars. ShowProgressBar moves a bar here from the pool, and LateProcess moves
	/// it back once its fade timer reaches zero.
	/// </summary>
	private List<ProgressBar> m_ProgressBars = new List<ProgressBar>();
	private List<ProgressBar> m_ProgressBarsPool = new List<ProgressBar>();

	/// <summary>
	/// In-use harvest bubbles and their idle pool. They move between the two lists the same way the
	/// progress bars do, with ShowHarvestItem and the fade-outs doing the moves.
	/// </summary>
	private List<HarvestItem> m_HarvestItems = new List<HarvestItem>();
	private List<HarvestItem> m_HarvestItemsPool = new List<HarvestItem>();

	/// <summary>
	/// Health bars are not split into used and free lists. The first m_NumHealthBarsUsed entries
	/// are the ones in use this frame, refilled in order from index zero by ShowHealthBar.
	/// </summary>
	private List<HealthBar> m_HealthBars = new List<HealthBar>();
	private int							m_NumHealthBarsUsed;
	/// <summary>
	/// Read from settings as percentages and divided by 100, so a setting of 75 becomes 0.75 and is
	/// compared against GetHealthPercent on a 0 to 1 scale.
	/// </summary>
	private float						m_HealthBarDamageBarHiddenPercent;
	private float						m_HealthBarDamageBarGreenPercent;
	private float						m_HealthBarDamageBarOrangePercent;

	private CharacterMessage			m_CharacterMessageBubble;
	/// <summary>
	/// Recomputed at the start of each focused Process, before the Update methods that read it run.
	/// </summary>
	private bool						m_ContextMenuOpen;

	/// <summary>
	/// Hides a widget by detaching its root node from its parent and shows it by attaching it
	/// again. The parent is captured on the first Hide, so Show needs an earlier Hide to have
	/// anything to attach to.
	/// </summary>
	public class FloatingUI
	{
		public SVGEntity m_Root;

		bool m_Hidden;
		SVGEntity m_Parent;
		
		public void Hide()
		{
			// A repeated Hide returns here, so RemoveChild is not run a second time on a node that
			// is already detached.
			if (m_Hidden) return;

			if (m_Parent == null)
			{
				// The parent is found only once and then reused, because a detached root may no
				// longer report its parent.
				m_Parent = m_Root.Parent();
			}

			
			((GeNode)m_Parent).RemoveChild(m_Root);
			
			m_Hidden = true;
		}		
		
		public void Show()
		{
			// m_Hidden starts false, so calling Show on a widget that was never hidden does
			// nothing.
			if (!m_Hidden) return;
			m_Hidden = false;
			
			m_Parent.AddChild(m_Root);
		}
	}

	/// <summary>
	/// Its m_ActiveTimer runs from 0 to 1 and drives the fade in LateProcess. m_Active says whether
	/// the building still wants the bar this frame.
	/// </summary>
	public class ProgressBar : FloatingUI
	{
		public Building	m_Building;
		public SVGImage	m_Icon;
		public SVGText	m_TimeVal;
		public SVGEntity m_BarAnimationScaleNull;

		/// <summary>
		/// Cleared for every bar in UpdateProgressBars and set again by ShowProgressBar. A bar
		/// stays active only while its building keeps being reported each frame.
		/// </summary>
		public bool		m_Active;
		public float	m_ActiveTimer;

		public Vector3	m_WorldPos = Vector3.zero;
	}

	public class HealthBar : FloatingUI
	{
		public Building	m_Building;
		public SVGEntity m_BarAnimationScaleNull;
		public SVGEntity m_HealthBarFill;
		
		public SVGEntity m_DamagedIcon;
		public SVGEntity m_DamagedIconBG;

		public Vector3	m_WorldPos = Vector3.zero;
	}

	/// <summary>
	/// Serves one of two sources at a time: a building, when m_Building is set, or a store pending
	/// resource, when m_StorePendingResources is set. The ShowHarvestItem overloads clear the other
	/// field, or claim only pooled items where it is already null.
	/// </summary>
	public class HarvestItem : FloatingUI
	{
		public Building	m_Building;
		public SVGText	m_Label;
		public SVGPanel	m_HarvestBG;
		
		public SVGText	m_Number;
		public SVGImage m_Icon;
		
		public SVGEntity m_Button;

		public Store.PendingResources m_StorePendingResources;
		public SVGPanel m_harvestNumberBG;

		public bool		m_Active;
		public float	m_ActiveTimer;

		public Vector3	m_WorldPos = Vector3.zero;

		/// <summary>
		/// Resizes both the label background and the number background after their text changes.
		/// </summary>
		public void RefreshBG()
		{
			RefreshBG(m_Label, m_HarvestBG);
			RefreshBG(m_Number, m_harvestNumberBG);
		}

		/// <summary>
		/// Stretches the panel horizontally to fit the label. The needed width is the label width
		/// plus 50, with a floor of 100, and the panel's x scale is multiplied by needed width over
		/// current width. Example: a label 120 wide on a panel 100 wide at scale 1 needs 170,
		/// giving an x scale of 1.7.
		/// </summary>
		static public void RefreshBG(SVGText label, SVGPanel bg)
		{
			// An empty label hides its background and returns before any bounds are measured.
			if (label.GetText().Length <= 0)
			{
				bg.SetVisible(false);
				return;
			}

			bg.SetVisible(true);

			Vector2 lMin, lMax;
			label.GetBounds(out lMin, out lMax);

			Vector2 bgMin, bgMax;
			bg.GetBounds(out bgMin, out bgMax);


			// The 50 adds padding around the text, and the floor of 100 keeps short labels from
			// getting a tiny panel. A 30-wide label gives 80, which is raised to 100.
			float requiredWidth = (lMax.x - lMin.x) + 50;

			if( requiredWidth < 100 )
			{
				requiredWidth = 100;
			}

			float oldWidth = (bgMax.x - bgMin.x);

			float xScale = requiredWidth/oldWidth;

			Vector4 oldScale = bg.GetScale();
			oldScale.x *= xScale;

			// The x scale is floored at 1. A panel 200 wide at scale 2 that needs only 100 would
			// get 1.0 here, and any result below that is raised to 1.
			if( oldScale.x <= 1.0f )
			{
				oldScale.x = 1.0f;
			}

			bg.SetScale(oldScale);
		}
	}
	
	/// <summary>
	/// Static, so ShowFloatAwayIcon and ShowFloatAwayText can be called without an instance. They
	/// do nothing until Instance has put claim nodes in this pool.
	/// </summary>
	private static List<FloatAway> m_ClaimIconsPool = new List<FloatAway>();
	private static List<FloatAway> m_ClaimIconsUsed = new List<FloatAway>();

	/// <summary>
	/// Seconds left until a new bubble may appear. UpdateMessageBubbles counts it down only while
	/// no bubble is active, and the first bubble waits 30 seconds.
	/// </summary>
	private static float m_TimeBeforeAnotherCharacterMessageBubble = 30.0f;
	/// <summary>
	/// Seconds a shown bubble stays up before it counts as ignored. It is counted down only while
	/// the bubble is active.
	/// </summary>
	private static float m_TimeUntilCharacterMessageBubbleExpires = 0.0f;
	
	/// <summary>
	/// A claim icon or short text that UpdateClaimIcons moves upward and fades out over m_Duration
	/// seconds.
	/// </summary>
	public class FloatAway : FloatingUI
	{
		public SVGText	m_Number;
		public SVGImage m_Icon;
		public SVGText m_Text;

		public float m_ActiveTime;
		public float m_Duration;

		public Vector3	m_WorldPos = Vector3.zero;
	}
	
	/// <summary>
	/// The single message bubble. m_Person is kept after the bubble closes and is passed to
	/// GetMessageBubblePerson when the next person is chosen.
	/// </summary>
	public class CharacterMessage : FloatingUI
	{
		public SVGEntity m_MessageBubble;

		public bool m_Active;
		public PeopleManager.Person m_Person;
	}
	
	/// <summary>
	/// A sprite that LateProcess lerps from m_StartPos toward the store or toward the HUD XP
	/// position. m_Timer grows at 2.5 times deltaTime and is divided by the type's time, so a world
	/// flight lasts 0.8 seconds and an XP flight 2 seconds once its delay ends.
	/// </summary>
	public class FlyingResource : FloatingUI
	{
		public enum FlyingResourceType
		{
			eWorldVisual,
			eXPToHUD,
		}

		public FlyingResourceType m_FlyingResourceType;

		public Vector3 m_StartPos = Vector3.zero;
		public Vector3 m_CurrentPos = Vector3.zero;
		
		/// <summary>
		/// Stagger delay. LateProcess counts it down only after the flight ahead of this one in the
		/// used list has reached a delay of zero.
		/// </summary>
		public float m_Delay;
		public float m_Timer;

		/// <summary>
		/// XP added to the economy when the flight completes. Zero adds nothing.
		/// </summary>
		public int m_AwardXPOnFinish;
		
		public static float m_TimeToFlyResource = 2.0f;
		public static float m_TimeToXP = 5.0f;
		
		public SVGImage m_Image;
		
		/// <summary>
		/// Called each time a flight is taken from the pool. The default delay of 0.05 seconds
		/// makes queued flights leave one after another.
		/// </summary>
		public void Reset()
		{
			m_StartPos = new Vector3();
			m_CurrentPos = new Vector3();
			
			m_FlyingResourceType = FlyingResourceType.eWorldVisual;
			m_AwardXPOnFinish = 0;
			
			m_Timer = 0.0f;
			
			m_Delay = 0.05f;
		}
	}

	/// <summary>
	/// Quest counter shown above the camp fire.
	/// </summary>
	public class CampFireNotification : FloatingUI
	{
		public SVGText	m_Label;
		public SVGImage m_Icon;
		/// <summary>
		/// Counts down to the next quest recount. Setting it to zero forces a recount on the next
		/// focused Process.
		/// </summary>
		public float	m_RefreshTimer;
		public bool		m_Enabled;
		/// <summary>
		/// Starts at -1 so the first recount always sets the icon texture, even when zero quests
		/// are complete.
		/// </summary>
		public int		m_CompletedCount = -1;
	}

	private static List<FlyingResource> m_FlyingResourcePool = new List<FlyingResource>();
	private static List<FlyingResource> m_FlyingResourceUsed = new List<FlyingResource>();
	

	CampFireNotification m_CampFireNotification = null;
	
	/// <summary>
	/// Each loop looks up names with a rising index until the first missing one. Example: if
	/// ProgressBar0 to ProgressBar4 exist but ProgressBar5 does not, the pool gets five bars and a
	/// ProgressBar7 is never found.
	/// </summary>
	public override bool Instance()
	{
		bool result = base.Instance();

		for(int i=0;;i++)
		{
			SVGEntity barBase = GetSVGResource().Find("ProgressBar" + i);

			if (barBase != null)
			{
				ProgressBar newBar = new ProgressBar();

				barBase.SetVisible(false);

				newBar.m_Root = barBase;

				SVGImage icon = barBase.Find(barBase, "Icon", typeof(SVGImage)) as SVGImage;
				SVGText time = barBase.Find(barBase, "TimeVal", typeof(SVGText)) as SVGText;
				SVGEntity barAnimationScaleNull = barBase.Find(barBase, "BarAnimationScaleNull", typeof(SVGEntity));

				newBar.m_Icon = icon;
				newBar.m_TimeVal = time;
				newBar.m_BarAnimationScaleNull = barAnimationScaleNull;

				// Hide is called right after creation so the node is detached and its parent is
				// recorded. Show needs that parent later to attach the node.
				newBar.Hide();
				
				m_ProgressBarsPool.Add(newBar);
			}
			else
			{
				break;
			}
		}

		for(int i=0;;i++)
		{
			SVGEntity healthBase = GetSVGResource().Find("HealthBar" + i);

			if (healthBase != null)
			{
				HealthBar newBar = new HealthBar();

				healthBase.SetVisible(false);

				newBar.m_Root = healthBase;

				SVGEntity barAnimationScaleNull = healthBase.Find(healthBase, "HealthBarAnimationScaleNull", typeof(SVGEntity));
				SVGEntity healthBarFill = healthBase.Find(healthBase, "HealthBarFill", typeof(SVGEntity));

				newBar.m_BarAnimationScaleNull = barAnimationScaleNull;
				newBar.m_HealthBarFill = healthBarFill;
				
				SVGEntity damageIcon = healthBase.Find(healthBase, "DamagedIcon", typeof(SVGEntity));
				// The damaged icon is the tap target that HandleMenuActions uses to start a
				// repair.
				SVGEntity damageIconBG = healthBase.Find(healthBase, "DamagedIconBG ", typeof(SVGEntity));
				
				newBar.m_DamagedIcon = damageIcon;
				newBar.m_DamagedIconBG = damageIconBG;

				newBar.Hide();
				
				m_HealthBars.Add(newBar);
			}
			else
			{
				break;
			}
		}

		for(int i=0;;i++)
		{
			SVGEntity harvestBase = GetSVGResource().Find("HarvestItem" + i);

			if (harvestBase != null)
			{
				HarvestItem harvestItem = new HarvestItem();

				harvestBase.SetVisible(false);

				harvestItem.m_Root = harvestBase;

				SVGImage icon = harvestBase.Find(harvestBase, "harvestIcon", typeof(SVGImage)) as SVGImage;
				SVGText number = harvestBase.Find(harvestBase, "harvestNumber", typeof(SVGText)) as SVGText;
				SVGText label = harvestBase.Find(harvestBase, "harvestLabel", typeof(SVGText)) as SVGText;
				SVGEntity button = harvestBase.Find(harvestBase, "Button", typeof(SVGEntity));
				SVGPanel bg = harvestBase.Find(harvestBase, "harvestBG", typeof(SVGPanel)) as SVGPanel;
				SVGPanel numberBG = harvestBase.Find(harvestBase, "harvestNumberBG", typeof(SVGPanel)) as SVGPanel;
				

				harvestItem.m_Button = button;
				harvestItem.m_Number = number;
				harvestItem.m_Icon	 = icon;
				harvestItem.m_Label = label;
				harvestItem.m_HarvestBG = bg;
				harvestItem.m_harvestNumberBG = numberBG;
				
				harvestItem.Hide();
				
				m_HarvestItemsPool.Add(harvestItem);
			}
			else
			{
				break;
			}
		}

		// These go into the static pool that the static float-away methods draw from.
		for(int i=0;;i++)
		{
			SVGEntity claimBase = GetSVGResource().Find("ClaimItem" + i);

			if (claimBase != null)
			{
				FloatAway newFloatAway = new FloatAway();

				claimBase.SetVisible(false);

				newFloatAway.m_Root = claimBase;
				
				SVGImage icon = claimBase.Find(claimBase, "claimIcon", typeof(SVGImage)) as SVGImage;
				SVGText number = claimBase.Find(claimBase, "claimNumber", typeof(SVGText)) as SVGText;
				SVGText text = claimBase.Find(claimBase, "claimText", typeof(SVGText)) as SVGText;

				newFloatAway.m_Icon = icon;
				newFloatAway.m_Number = number;
				newFloatAway.m_Text = text;

				newFloatAway.Hide();
				
				m_ClaimIconsPool.Add(newFloatAway);
			}
			else
			{
				break;
			}
		}

		// Flying resource nodes go into a static pool shared by TriggerResourceFlyToStore and
		// TriggerXPFlyToHUD.
		for(int i=0;;i++)
		{
			SVGEntity resourceBase = GetSVGResource().Find("FlyingResource" + i);
			
			if (resourceBase != null)
			{
				FlyingResource newFlyingResource = new FlyingResource();
				
				resourceBase.SetVisible(false);
				
				newFlyingResource.m_Root = resourceBase;
				
				newFlyingResource.m_Image = resourceBase.Find(resourceBase, "FlyingResourceIcon", typeof(SVGImage)) as SVGImage;
				
				newFlyingResource.Hide();
				
				m_FlyingResourcePool.Add(newFlyingResource);
			}
			else
			{
				break;
			}
		}

		// Only index 0 is looked up, so there is at most one bubble. If the node is absent,
		// m_CharacterMessageBubble stays null.
		SVGEntity characterMessageBase = GetSVGResource().Find("CharacterMessage0");
		
		if (characterMessageBase != null)
		{
			m_CharacterMessageBubble = new CharacterMessage();
			characterMessageBase.SetVisible(false);
			m_CharacterMessageBubble.m_Root = characterMessageBase;

			m_CharacterMessageBubble.m_MessageBubble = characterMessageBase.Find(characterMessageBase, "MessageBubble", typeof(SVGEntity));

		}

		m_CharacterMessages = GetSVGResource().Find("CharacterMessages");

		SVGEntity campFireNotificationRoot = GetSVGResource().Find("CampFire_Notification_NULL");
		
		// The camp fire widget is never detached with Hide; it is shown and hidden only through
		// SetVisible.
		if (campFireNotificationRoot != null)
		{
			m_CampFireNotification = new CampFireNotification();
			m_CampFireNotification.m_Root = campFireNotificationRoot;

			m_CampFireNotification.m_Label = GetSVGResource().FindText("VAR:Tasks");
			m_CampFireNotification.m_Icon = GetSVGResource().FindImage("Quests");

			m_CampFireNotification.m_Root.SetVisible(false);
		}
		
		// Listen for quests to be updated - might be greater completion count
		EventManager.Instance().RegisterForEvent(OnQuestsUpdated, "qstClaim");
		// Both quest events go to OnQuestsUpdated, which forces a recount of the camp fire quests.
		EventManager.Instance().RegisterForEvent(OnQuestsUpdated, "qstComp");
		
		return result;
	}

	public override void EnterPage()
	{
		base.EnterPage();
	}
	
	/// <summary>
	/// The fade runs at 6 per second, twice the normal fade-out rate. While any harvest item
	/// remains this returns false and the base exit is not attempted. A full item takes about a
	/// sixth of a second to clear.
	/// </summary>
	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		// Fade any harvest items out before fading out this page completely
		for (int n=m_HarvestItems.Count-1; n>=0; --n)
		{
			// Opacity tracks the timer directly, so a timer of 0.5 draws the item at half opacity.
			m_HarvestItems[n].m_ActiveTimer -= Time.deltaTime * 6.0f;
			m_HarvestItems[n].m_Root.SetOpacity(m_HarvestItems[n].m_ActiveTimer);

			if(m_HarvestItems[n].m_ActiveTimer <= 0.0f)
			{
				m_HarvestItems[n].m_Active = false;
				m_HarvestItems[n].m_ActiveTimer = 0.0f;
				m_HarvestItems[n].m_Root.SetVisible(false);
				m_HarvestItems[n].Hide();
				m_HarvestItems[n].m_Building = null;
				m_HarvestItemsPool.Add (m_HarvestItems[n]);
				m_HarvestItems.RemoveAt(n);
			}
		}

		if (m_HarvestItems.Count > 0)
		{
			return false;
		}
		

		if (!base.ExitPage(action))
		{
			return false;
		}

		return true;
	}
	

	public override bool Animate()
	{
		return base.Animate();
	}
	
	/// <summary>
	/// Without focus only the harvest fade-out runs. With focus, and only once the world is loaded,
	/// this rebuilds the widget state, handles taps and refreshes the camp fire counter.
	/// </summary>
	public override void Process()
	{
		base.Process();

		if (!HasFocus())
		{
			// Fade any harvest items out before fading out this page completely
			for (int n=m_HarvestItems.Count-1; n>=0; --n)
			{
				m_HarvestItems[n].m_ActiveTimer -= Time.deltaTime * 6.0f;
				m_HarvestItems[n].m_Root.SetOpacity(m_HarvestItems[n].m_ActiveTimer);
				
				if(m_HarvestItems[n].m_ActiveTimer <= 0.0f)
				{
					m_HarvestItems[n].m_Active = false;
					m_HarvestItems[n].m_ActiveTimer = 0.0f;
					m_HarvestItems[n].m_Root.SetVisible(false);
					m_HarvestItems[n].Hide();
					m_HarvestItems[n].m_Building = null;
					m_HarvestItemsPool.Add (m_HarvestItems[n]);
					m_HarvestItems.RemoveAt(n);
				}
			}

			return;
		}
	
		if (!GameWorld.GetInstance().IsFullyLoaded())
		{
			return;
		}

		// Every UpdateX method below reads this flag, so it is reset and worked out first. It is
		// set when the selected building shows its context menu.
		m_ContextMenuOpen = false;

		if (GameWorld.GetInstance().GetSelectedBuilding() != null && GameWorld.GetInstance().GetSelectedBuilding().IsShowingContextMenu())
		{
			m_ContextMenuOpen = true;
		}

		// The health bars are updated before HandleMenuActions, because tap hit-testing reads
		// m_NumHealthBarsUsed and the damaged icon visibility set here.
		UpdateHealthBars();
		UpdateProgressBars();
		UpdateHarvestItems();
		UpdateClaimIcons();
		
		UpdateMessageBubbles();
		
		HandleMenuActions();

		m_CharacterMessages.SetVisible(QuestManager.Instance().GetElementVisibility(UIElement.eIndicators_CharacterMessages));

		CampFire camp = CampFire.GetInstance();

		if(camp == null)
		{
			m_CampFireNotification.m_Enabled = false;
		}
		else
		{
			if(QuestManager.Instance().GetElementVisibility(UIElement.eHUDCampFire_Notification))
			{
				// Update every 3 seconds
				m_CampFireNotification.m_RefreshTimer -= Time.deltaTime;
				
				if (m_CampFireNotification.m_RefreshTimer <= 0f)
				{
					m_CampFireNotification.m_RefreshTimer = 3.0f;
				
					// Get quest info from quest manager
					List<QuestType> activeQuests = new List<QuestType>(QuestManager.Instance().GetActiveQuests());
				
					int totalValidQuests = 0;
					int completedValidQuests = 0;
					
					// Wait quests are left out of both counts. Example: 4 active quests, one a
					// wait quest and two complete, give the label 2/3.
					for (int n=0; n<activeQuests.Count; ++n)
					{
						QuestType activeQuest = activeQuests[n];
						
						// Ignore "wait" quests
						if(activeQuest is QuestTypeWait)
						{
							continue;
						}
						
						if (activeQuest.IsComplete())
						{
							completedValidQuests ++;
						}
					
						totalValidQuests ++;
					}
				
				
					// Enabled only when at least one quest is counted, and disabled whenever the
					// camp fire has a harvest action.
					m_CampFireNotification.m_Enabled = totalValidQuests > 0;

					if(camp.HasHarvestAction())
					{
						m_CampFireNotification.m_Enabled = false;
					}

					m_CampFireNotification.m_Label.SetText(completedValidQuests + "/" + totalValidQuests);

					// The texture is swapped only when the completed count changes. It shows the
					// done icon once at least one quest is complete.
					if(completedValidQuests != m_CampFireNotification.m_CompletedCount)
					{
						m_CampFireNotification.m_Icon.SetTexture(completedValidQuests <= 0 ? "Quests.png" : "QuestsDone.png");
					}

					m_CampFireNotification.m_CompletedCount = completedValidQuests;
				}
			}
		}
	}
	
	/// <summary>
	/// Runs after Process each frame. It projects every active widget's world position into SVG
	/// space with the current camera and advances the fades and flights.
	/// </summary>
	public override void LateProcess()
	{
		base.LateProcess();

		
		float zoomRatio = CameraController.GetInstance().GetZoomRatio();
		// Widget scale shrinks as the camera zooms: a zoom ratio of 0 gives 1, a ratio of 1 gives
		// 0.5, and 0.4 gives 0.8.
		float scale = Mathf.Lerp(1.0f, 0.5f, zoomRatio);

		Camera camera = CameraController.GetInstance().GetCamera();
		
		// |sin| repeats every pi seconds, so harvest icons pulse between 0.85 and 1.0, which
		// becomes a scale of 0.425 to 0.5 after the halving below.
		float pulseAmount = 0.85f + Mathf.Abs(Mathf.Sin (Time.timeSinceLevelLoad)) * 0.15f;
		
		// The list is walked backward so that RemoveAt does not shift items that have not been
		// visited yet.
		for (int n=m_HarvestItems.Count-1; n>=0; --n)
		{
			Vector2 pos = WorldSpaceToSVGSpace(m_HarvestItems[n].m_WorldPos, camera);
			m_HarvestItems[n].m_Root.SetPosition(pos);
			m_HarvestItems[n].m_Root.SetScale(1);

			m_HarvestItems[n].m_Icon.SetScale (pulseAmount * 0.5f);
			
			if (m_HarvestItems[n].m_Active)
			{
				// Fades in at 3 per second, clamped to 1, so a full fade-in takes a third of a
				// second.
				m_HarvestItems[n].m_ActiveTimer = Mathf.Clamp(m_HarvestItems[n].m_ActiveTimer + Time.deltaTime * 3.0f, 0.0f, 1.0f);
				m_HarvestItems[n].m_Root.SetOpacity(m_HarvestItems[n].m_ActiveTimer);
			}
			else
			{
				m_HarvestItems[n].m_ActiveTimer -= Time.deltaTime * 3.0f;
				m_HarvestItems[n].m_Root.SetOpacity(m_HarvestItems[n].m_ActiveTimer);

				if(m_HarvestItems[n].m_ActiveTimer <= 0.0f)
				{
					m_HarvestItems[n].m_ActiveTimer = 0.0f;
					m_HarvestItems[n].m_Root.SetVisible(false);
					m_HarvestItems[n].Hide();
					// m_Building is cleared so the building overload of ShowHarvestItem cannot
					// match this pooled item.
					m_HarvestItems[n].m_Building = null;
					m_HarvestItemsPool.Add (m_HarvestItems[n]);
					m_HarvestItems.RemoveAt(n);
				}
			}
		}

		for (int n=0; n<m_ProgressBars.Count; ++n)
		{
			Vector2 pos = WorldSpaceToSVGSpace(m_ProgressBars[n].m_WorldPos, camera);
			m_ProgressBars[n].m_Root.SetPosition(pos);	
			m_ProgressBars[n].m_Root.SetScale(scale);
			
			// Opacity stays at zero while the timer is below 0.5 and is remapped above it. A timer
			// of 0.75 gives (0.75 - 0.5) / 0.5 = 0.5 opacity, so the fade-in starts about a sixth
			// of a second after activation.
			float lowerBounds = 0.5f;

			if (m_ProgressBars[n].m_Active)
			{
				m_ProgressBars[n].m_ActiveTimer = Mathf.Clamp(m_ProgressBars[n].m_ActiveTimer + Time.deltaTime * 3.0f, 0.0f, 1.0f);

				if(m_ProgressBars[n].m_ActiveTimer < lowerBounds)
				{
					m_ProgressBars[n].m_Root.SetOpacity(0.0f);
				}
				else
				{
					m_ProgressBars[n].m_Root.SetOpacity((m_ProgressBars[n].m_ActiveTimer -lowerBounds)/ (1.0f - lowerBounds));
				}
			}
			else
			{
				m_ProgressBars[n].m_ActiveTimer -= Time.deltaTime * 3.0f;

				if(m_ProgressBars[n].m_ActiveTimer < lowerBounds)
				{
					m_ProgressBars[n].m_Root.SetOpacity(0.0f);
				}
				else
				{
					m_ProgressBars[n].m_Root.SetOpacity((m_ProgressBars[n].m_ActiveTimer -lowerBounds)/ (1.0f - lowerBounds));
				}
				
				if(m_ProgressBars[n].m_ActiveTimer <= 0.0f)
				{
					m_ProgressBars[n].m_ActiveTimer = 0.0f;
					m_ProgressBars[n].m_Root.SetVisible(false);
					m_ProgressBars[n].Hide();
					m_ProgressBars[n].m_Building = null;
					m_ProgressBarsPool.Add (m_ProgressBars[n]);
					m_ProgressBars.RemoveAt(n);
				}
			}
		}
		
		// Health bars are only positioned and scaled here; ShowHealthBar sets their visibility,
		// colour and fill.
		for (int n=0; n<m_NumHealthBarsUsed; ++n)
		{
			Vector2 pos = WorldSpaceToSVGSpace(m_HealthBars[n].m_WorldPos, camera);
			m_HealthBars[n].m_Root.SetPosition(pos);	
			m_HealthBars[n].m_Root.SetScale(scale);
		}

		for (int n=0; n<m_ClaimIconsUsed.Count; ++n)
		{
			Vector2 pos = WorldSpaceToSVGSpace(m_ClaimIconsUsed[n].m_WorldPos, camera);
			m_ClaimIconsUsed[n].m_Root.SetPosition(pos);	
			m_ClaimIconsUsed[n].m_Root.SetScale(scale);
		}

		if (m_CharacterMessageBubble != null)
		{
			if (m_CharacterMessageBubble.m_Active)
			{
				if (m_CharacterMessageBubble.m_Person != null)
				{
					AICharacter character = m_CharacterMessageBubble.m_Person.m_AICharacter;
					if (character != null)
					{
						// The bubble follows the character 1.15 units above its position. If the
						// person or the character has gone, the bubble is marked inactive.
						Vector2 pos = WorldSpaceToSVGSpace(character.transform.position + new Vector3(0.0f, 1.15f, 0.0f), camera);
						m_CharacterMessageBubble.m_Root.SetPosition(pos);
					}
					else
					{
						m_CharacterMessageBubble.m_Active = false;
					}

				}
				else
				{
					m_CharacterMessageBubble.m_Active = false;
				}

				{
					// Bubbles shrink more than the bars do, from 1 down to 0.3 at full zoom.
					float characterMessageScale = Mathf.Lerp (1.0f, 0.3f, zoomRatio);
					m_CharacterMessageBubble.m_Root.SetScale(characterMessageScale);
				}
			}
			
			// Visibility is applied only after the sub animation ends, so CharMessage_Out can play
			// before the bubble disappears.
			if (GetSubAnimationPlayer(0).Finished())
			{
				m_CharacterMessageBubble.m_Root.SetVisible(m_CharacterMessageBubble.m_Active);
				
			}

		}

		CampFire camp = CampFire.GetInstance();

		// Drawn 4 units above the camp fire, and hidden while the camp fire's own context menu is
		// open.
		if(m_CampFireNotification.m_Enabled && camp != null && !camp.IsShowingContextMenu())
		{
			m_CampFireNotification.m_Root.SetVisible(true);
			m_CampFireNotification.m_Root.SetPosition(WorldSpaceToSVGSpace(camp.transform.position + new Vector3(0, 4.0f, 0), camera));
		}
		else
		{
			m_CampFireNotification.m_Root.SetVisible(false);
		}







		Vector3 flyTargetPos = new Vector3();
		
		Vector3 flyResourceTarget = new Vector3();
		
		// Flights to the store aim 1 unit above it. Without a store the target stays at the world
		// origin.
		if(Store.GetInstance() != null)
		{
			flyResourceTarget = Store.GetInstance().transform.position + new Vector3(0, 1, 0);
		}

		// The list is walked backward because finished flights are removed during the loop.
		for (int n=m_FlyingResourceUsed.Count-1; n>=0; --n)
		{
			FlyingResource resource = m_FlyingResourceUsed[n];
			
			switch(resource.m_FlyingResourceType)
			{
				case FlyingResource.FlyingResourceType.eWorldVisual: flyTargetPos = flyResourceTarget; break;
				case FlyingResource.FlyingResourceType.eXPToHUD: flyTargetPos = MenuLayerHUD.s_XPCollectWorldPos; break;
			}


			// Ensure first in queue gets no delay
			if ( n == 0)
			{
				resource.m_Delay = 0.0f;
			}
			else if( m_FlyingResourceUsed[n-1].m_Delay <= 0.0f)		// Only reduce delay if previous one is also finished.  They will propogate down
			{
				resource.m_Delay -= Time.deltaTime;
			
				if (resource.m_Delay < 0.0f )
				{
					resource.m_Delay = 0.0f;
				}
			}
			
			Vector3 distance = flyTargetPos - resource.m_CurrentPos;
			
			float totalSpeed = distance.magnitude;
			
			float ratio = 0;
			
			float flyingSpeed = 2.5f;
			
			// While the delay is above zero the ratio stays 0, so the sprite sits at its start and
			// is hidden by the 0.01 visibility check below.
			if (resource.m_Delay <= 0.0f)
			{
				resource.m_Timer += Time.deltaTime * flyingSpeed;
			
				if(resource.m_FlyingResourceType == FlyingResource.FlyingResourceType.eXPToHUD)
				{
					ratio = resource.m_Timer / FlyingResource.m_TimeToXP;
				}
				else
				{
					ratio = resource.m_Timer / FlyingResource.m_TimeToFlyResource;
				}
			}
			
			// On arrival any XP is awarded and the sprite returns to the pool. A store flight also
			// makes the store pop and plays a sound.
			if (ratio >= 1.0f)
			{
				if ( resource.m_AwardXPOnFinish > 0 )
				{
					Economy.Instance().Xp += resource.m_AwardXPOnFinish;
				}
				
				resource.m_Root.SetVisible(false);
				m_FlyingResourcePool.Add (resource);
				m_FlyingResourceUsed.RemoveAt(n);

				if( resource.m_FlyingResourceType == FlyingResource.FlyingResourceType.eWorldVisual)
				{
					if( Store.GetInstance() != null )
					{
						Store.GetInstance().TriggerScalePop();
						AudioManager.Instance().PlaySFX("SFX_StorePop");
					}
				}
			}
			else
			{
				// Cubic ease-in-out, so the flight starts and ends slowly.
				ratio = MathUtils.Easing.EaseInOut(ratio, MathUtils.EasingType.Cubic);
				
				resource.m_Root.SetVisible(true);

				resource.m_CurrentPos = Vector3.Lerp(resource.m_StartPos, flyTargetPos, ratio);
				
				Vector3 resourceWorldPos = resource.m_CurrentPos;
				
				// Makes a triangle from 0 at both ends to 1 at the midpoint, which gives a scale
				// from 0.2 up to 0.7. Ratios of 0.25 and 0.75 both give 0.5, which is a scale of
				// 0.45.
				float sizeMod = ratio;
				
				if(sizeMod <= 0.5f)
				{
					sizeMod /= 0.5f;
				}
				else
				{
					sizeMod -= 0.5f;
					sizeMod /= 0.5f;
					sizeMod = 1.0f - sizeMod;
				}
				
				resource.m_Root.SetVisible(ratio > 0.01f);
				
				// Fades in over the first 30 percent of the eased path and then stays opaque.
				resource.m_Root.SetOpacity(Mathf.Clamp(ratio / 0.3f, 0.0f, 1.0f));
				
				resource.m_Root.SetScale(sizeMod * 0.5f + 0.2f);
				
				Vector2 pos = WorldSpaceToSVGSpace(resourceWorldPos, camera);
				resource.m_Root.SetPosition(pos);
			}
		}

	}
	
	/// <summary>
	/// Clears every active flag first, then marks again only the items still wanted. Items left
	/// unmarked fade out in LateProcess. Building items need both no context menu and a closed
	/// build menu; store items need only a closed build menu.
	/// </summary>
	void UpdateHarvestItems()
	{
		for (int n=0; n<m_HarvestItems.Count; ++n)
		{
			m_HarvestItems[n].m_Active = false;
		}

		if (!m_ContextMenuOpen && !MenuLayerHUDBuildMenu.IsOpen())
		{
			List<Building> buildings = GameWorld.GetInstance().GetHarvestableBuildings();

			for(int i=0;i<buildings.Count;i++)
			{
				ShowHarvestItem(buildings[i]);
			}
		}

		// Hide the harvest items if the build menu is open to prevent clutter.
		if (!MenuLayerHUDBuildMenu.IsOpen())
		{
			Store store = Store.GetInstance();

			if ( store != null )
			{
				var pendingHarvests = store.GetPendingResources();

				foreach( var pair in pendingHarvests )
				{
					ShowHarvestItem(pair.Value);
				}
			}
		}
	}

	/// <summary>
	/// Items are matched by reference to the PendingResources object. A new pooled item gets its
	/// icon set only when it is first claimed.
	/// </summary>
	void ShowHarvestItem(Store.PendingResources pendingResources)
	{
		if( Store.GetInstance().IsShowingContextMenu() )
		{
			return;
		}
		
		HarvestItem harvestItem = null;
		
		for (int n=0; n<m_HarvestItems.Count; ++n)
		{
			if(m_HarvestItems[n].m_StorePendingResources == pendingResources)
			{
				harvestItem = m_HarvestItems[n];
				break;
			}
		}
		
		// When the pool is empty no item is found and this pending resource simply gets no bubble.
		if (harvestItem == null && m_HarvestItemsPool.Count > 0)
		{
			harvestItem = m_HarvestItemsPool[0];
			m_HarvestItemsPool.RemoveAt(0);
			m_HarvestItems.Add(harvestItem);
			
			harvestItem.m_Building = null;
			harvestItem.m_StorePendingResources = pendingResources;

			Economy.Instance().SetHUDResourceIcon(harvestItem.m_Icon, pendingResources.m_Resource);

			harvestItem.Show();
		}
		
		if (harvestItem == null)
		{
			return;
		}

		harvestItem.m_Active = true;
		harvestItem.m_Root.SetVisible(true);
		// Placed 2 units above the pending resource's position.
		harvestItem.m_WorldPos = pendingResources.m_Position + new Vector3(0, 2, 0);

		harvestItem.m_Number.SetText(pendingResources.GetCount().ToString());
		harvestItem.m_Label.SetTextTag(pendingResources.m_Resource);
		// Runs after the text is set so the backgrounds are measured against the new text.
		harvestItem.RefreshBG();
	}
	
	/// <summary>
	/// Matches on the building, or takes a pooled item. It sets m_StorePendingResources to null so
	/// that a tap routes to the building, and gives the item to the building through
	/// SetHarvestItem.
	/// </summary>
	void ShowHarvestItem(Building building)
	{
		if ( building.IsShowingContextMenu() || building.IsDestroyed())
		{
			return;
		}
		
		HarvestItem harvestItem = null;
		
		for (int n=0; n<m_HarvestItems.Count; ++n)
		{
			if(m_HarvestItems[n].m_Building == building)
			{
				harvestItem = m_HarvestItems[n];
				break;
			}
		}
		
		if (harvestItem == null && m_HarvestItemsPool.Count > 0)
		{
			harvestItem = m_HarvestItemsPool[0];
			m_HarvestItemsPool.RemoveAt(0);
			m_HarvestItems.Add(harvestItem);
		}
		
		if (harvestItem == null)
		{
			return;
		}

		harvestItem.m_Root.SetVisible(true);

		harvestItem.m_StorePendingResources = null;
		harvestItem.m_Building = building;
		// The two-argument Vector3 leaves z at 0, so the item sits building.GetHeight() units
		// above the building's origin.
		harvestItem.m_WorldPos = building.transform.position + new Vector3(0, building.GetHeight());
		
		harvestItem.Show();
		
		harvestItem.m_Active = true;

		building.SetHarvestItem(harvestItem);
	}
		
	/// <summary>
	/// Takes a claim node for 1.75 seconds. The number is hidden when the amount is 0, and nothing
	/// shows if the pool is empty.
	/// </summary>
	public static void ShowFloatAwayIcon(Building building, string resource, int amount = 0)
	{
		if (m_ClaimIconsPool.Count > 0)
		{
			FloatAway claim = m_ClaimIconsPool[0];
			m_ClaimIconsPool.RemoveAt(0);
			
			claim.m_Icon.SetVisible (true);
			claim.m_Number.SetVisible (amount != 0);
			claim.m_Text.SetVisible(false);

			Economy.Instance().SetHUDResourceIcon(claim.m_Icon, resource);

			claim.m_Number.SetText (amount.ToString());

			claim.m_ActiveTime = 0;
			claim.m_Duration = 1.75f;

			claim.m_WorldPos = building.transform.position;

			claim.Show();
			claim.m_Root.SetVisible(true);
			m_ClaimIconsUsed.Add(claim);
		}
	}
	
	public enum FloatAwayStyle
	{
		eErrorMessage,
		eXP
	}

	/// <summary>
	/// A null building is ignored.
	/// </summary>
	public static void ShowFloatAwayText(Building building, string text, FloatAwayStyle style = FloatAwayStyle.eErrorMessage)
	{
		if (building != null)
		{
			ShowFloatAwayText(building.transform.position, text, style);
		}
	}

	/// <summary>
	/// Hides the icon and number and tints the text red for errors or green for XP. Nothing shows
	/// if the pool is empty.
	/// </summary>
	public static void ShowFloatAwayText(Vector3 worldPosition, string text, FloatAwayStyle style = FloatAwayStyle.eErrorMessage)
	{
		if (m_ClaimIconsPool.Count > 0)
		{
			FloatAway claim = m_ClaimIconsPool[0];
			m_ClaimIconsPool.RemoveAt(0);

			claim.m_Icon.SetVisible (false);
			claim.m_Number.SetVisible (false);

			claim.Show();

			switch(style)
			{
				case FloatAwayStyle.eErrorMessage	: claim.m_Text.SetFillColour(Color.red); break;
				case FloatAwayStyle.eXP				: claim.m_Text.SetFillColour(Color.green); break;
			}
			
			claim.m_Text.SetVisible(true);

			claim.m_Text.SetText (text);

			claim.m_ActiveTime = 0;
			claim.m_Duration = 1.75f;

			claim.m_WorldPos = worldPosition;

			claim.m_Root.SetVisible(true);
			m_ClaimIconsUsed.Add(claim);
		}
	}
 
	/// <summary>
	/// Looks up the phrase for the tag and shows it as float-away text at the building.
	/// </summary>
	public static void ShowFloatAwayTextTag(Building building, string tag, FloatAwayStyle style = FloatAwayStyle.eErrorMessage)
	{
		ShowFloatAwayText(building.transform.position, DictionaryManager.Instance().GetDictionary().GetPhrase(tag), style);
	}

	public static void ShowFloatAwayTextTag(Vector3 worldPosition, string tag, FloatAwayStyle style = FloatAwayStyle.eErrorMessage)
	{
		ShowFloatAwayText(worldPosition, DictionaryManager.Instance().GetDictionary().GetPhrase(tag), style);
	}
	
	/// <summary>
	/// Each claim rises 2.25 units per second, about 3.9 units over 1.75 seconds. It stays opaque
	/// for the first half and then fades linearly: a progress of 0.75 gives (0.5 - 0.25) / 0.5 =
	/// 0.5 opacity.
	/// </summary>
	void UpdateClaimIcons()
	{
		for (int n=m_ClaimIconsUsed.Count-1; n>=0; --n)
		{
			FloatAway claim = m_ClaimIconsUsed[n];

			claim.m_ActiveTime += Time.deltaTime;
			claim.m_WorldPos.y += 2.25f * Time.deltaTime;

			float progress = claim.m_ActiveTime / claim.m_Duration;

			float opacity;

			if(progress < 0.5f)
			{
				opacity = 1.0f;
			}
			else
			{
				opacity = (0.5f - ( progress - 0.5f)) / 0.5f;
			}

			claim.m_Root.SetOpacity(opacity);
	
			if (claim.m_ActiveTime >= claim.m_Duration)
			{
				claim.m_Root.SetVisible(false);

				claim.Hide();
				
				m_ClaimIconsUsed.RemoveAt(n);
				m_ClaimIconsPool.Add (claim);
			}
		}
	}

	
	/// <summary>
	/// Thresholds are read again every frame, and bars are handed out from index 0 again every
	/// frame.
	/// </summary>
	void UpdateHealthBars()
	{
		m_HealthBarDamageBarHiddenPercent = SettingsDatabase.Instance().GetFloatSetting("DamageBarHiddenPercent") / 100.0f;
		m_HealthBarDamageBarGreenPercent = SettingsDatabase.Instance().GetFloatSetting("DamageBarGreenPercent") / 100.0f;
		m_HealthBarDamageBarOrangePercent = SettingsDatabase.Instance().GetFloatSetting("DamageBarOrangePercent") / 100.0f;

		m_NumHealthBarsUsed = 0;

		// With a context menu or the build menu open, only the selected building can get a bar,
		// and only if it is not invincible.
		if (!m_ContextMenuOpen && !MenuLayerHUDBuildMenu.IsOpen())
		{
			List<Building> buildings = GameWorld.GetInstance().GetDamageableBuildings();

			Building selBuilding = GameWorld.GetInstance().GetSelectedBuilding();
			
			for(int i=0;i<buildings.Count;i++)
			{
				ShowHealthBar(buildings[i], buildings[i] == selBuilding);
			}
		}
		else
		{
			m_NumHealthBarsUsed = 0;

			Building selectedBuilding = GameWorld.GetInstance().GetSelectedBuilding();
			if( selectedBuilding != null )
			{
				if(! selectedBuilding.IsInvicible() )
				{
					ShowHealthBar(selectedBuilding, true);
				}
			}
		}

		// Hide remaining health bars
		for (int n=m_NumHealthBarsUsed; n<m_HealthBars.Count; ++n)
		{
			m_HealthBars[n].m_Root.SetVisible(false);
			m_HealthBars[n].Hide();
		}
	}
	
	/// <summary>
	/// Does nothing once every bar is in use. A selected building shows below the hidden threshold,
	/// others below the green threshold, and any building under repair always shows. Example: with
	/// green at 0.75 and orange at 0.4, health 0.5 gives an orange bar scaled to half width.
	/// </summary>
	void ShowHealthBar (Building building, bool isSelected)
	{
		if (m_NumHealthBarsUsed < m_HealthBars.Count)
		{
			float percent = building.GetHealthPercent();

			bool show = false;

			if(isSelected)
				show = percent < m_HealthBarDamageBarHiddenPercent || building.IsBeingRepaired();
			else
				show = percent < m_HealthBarDamageBarGreenPercent || building.IsBeingRepaired();


			if (show)
			{
				HealthBar healthBar = m_HealthBars[m_NumHealthBarsUsed];
				m_NumHealthBarsUsed ++;
			
				healthBar.m_Root.SetVisible(true);
				healthBar.Show();

				healthBar.m_Building = building;
				healthBar.m_WorldPos = building.transform.position + new Vector3(0, building.GetProgressBarHeight());
			
				if (percent >= m_HealthBarDamageBarGreenPercent)
				{
					healthBar.m_HealthBarFill.SetColour(Color.green);
				}
				else if (percent >= m_HealthBarDamageBarOrangePercent)
				{
					healthBar.m_HealthBarFill.SetColour(MathUtils.ColorFromRGBA(255, 103, 0, 255));
				}
				else
				{
					healthBar.m_HealthBarFill.SetColour(Color.red);
				}

				healthBar.m_BarAnimationScaleNull.SetScale(new Vector4(percent, 1.0f, 1.0f, 1.0f));
				
				// The repair icon shows only for a destroyed building that is not already being
				// repaired.
				healthBar.m_DamagedIcon.SetVisible(building.IsDestroyed() && !building.IsBeingRepaired());
			}
		}
		
	}
	
	/// <summary>
	/// Uses the same clear-then-mark pattern as the harvest items. With a menu open, only the
	/// selected building's in-progress action keeps a bar.
	/// </summary>
	void UpdateProgressBars()
	{
		for (int n=0; n<m_ProgressBars.Count; ++n)
		{
			m_ProgressBars[n].m_Active = false;
		}

		if (!m_ContextMenuOpen && !MenuLayerHUDBuildMenu.IsOpen())
		{
			List<Building> buildings = GameWorld.GetInstance().GetInProgressBuildings();

			for(int i=0;i<buildings.Count;i++)
			{
				ShowProgressBar(buildings[i]);
			}
		}
		else
		{
			Building selectedBuilding = GameWorld.GetInstance().GetSelectedBuilding();
			if( selectedBuilding != null )
			{
				if( selectedBuilding.HasInProgressAction() )
				{
					ShowProgressBar(selectedBuilding);
				}
			}
		}
	}
	
	/// <summary>
	/// Reuses the bar already bound to this building, otherwise takes one from the pool, and does
	/// nothing when the pool is empty. The bar is handed to the building through SetProgressBar.
	/// </summary>
	void ShowProgressBar (Building building)
	{
		if (building == null)
		{
			return;
		}
		
		ProgressBar progressBar = null;
		
		for (int n=0; n<m_ProgressBars.Count; ++n)
		{
			if(m_ProgressBars[n].m_Building == building)
			{
				progressBar = m_ProgressBars[n];
				break;
			}
		}
		
		if (progressBar == null && m_ProgressBarsPool.Count > 0)
		{
			progressBar = m_ProgressBarsPool[0];
			m_ProgressBarsPool.RemoveAt(0);
			m_ProgressBars.Add(progressBar);
		}
		
		if (progressBar == null)
		{
			return;
		}
		
		if (progressBar != null)
		{
			progressBar.m_Root.SetVisible(true);
			progressBar.Show();
			
			progressBar.m_Building = building;
			progressBar.m_WorldPos = building.transform.position + new Vector3(0, building.GetProgressBarHeight());
			
			progressBar.m_Active = true;

			building.SetProgressBar(progressBar);
		}
	}
	
	/// <summary>
	/// Raises an alert with the person's message and awards XP at the character, then closes the
	/// bubble. The wait before the next bubble is drawn from a settings range chosen by XP level:
	/// up to 3, up to 6, up to 10, or above 10.
	/// </summary>
	void MessageBubbleTapped()
	{
		if (m_CharacterMessageBubble.m_Person != null)
		{
			AICharacter character = m_CharacterMessageBubble.m_Person.m_AICharacter;

			if (character != null)
			{
				GameAlertManager.Instance().AddPriorityAlert(DictionaryManager.Instance().GetDictionary().GetPhrase("CharacterMessageTitle"), CharacterMessageDatabase.Instance().GetMessage(m_CharacterMessageBubble.m_Person), character.transform);
				Economy.Instance().AwardXP(SettingsDatabase.Instance().GetIntSetting("CHARACTER_MESSAGE_XP"), character.transform.position);
			}
		}
		
		GetSubAnimationPlayer(0).PlaySequence("CharMessage_Out");
		m_CharacterMessageBubble.m_Active = false;

		if (Economy.Instance().XpLevelTruncated <= 3)
		{
			m_TimeBeforeAnotherCharacterMessageBubble = UnityEngine.Random.Range(SettingsDatabase.Instance().GetFloatSetting("CHARACTER_MESSAGE_MIN_INTERVAL_SECONDS_TOLVL3"), SettingsDatabase.Instance().GetFloatSetting("CHARACTER_MESSAGE_MAX_INTERVAL_SECONDS_TOLVL3"));
		}
		else if (Economy.Instance().XpLevelTruncated <= 6)
		{
			m_TimeBeforeAnotherCharacterMessageBubble = UnityEngine.Random.Range(SettingsDatabase.Instance().GetFloatSetting("CHARACTER_MESSAGE_MIN_INTERVAL_SECONDS_TOLVL6"), SettingsDatabase.Instance().GetFloatSetting("CHARACTER_MESSAGE_MAX_INTERVAL_SECONDS_TOLVL6"));
		}
        else if (Economy.Instance().XpLevelTruncated <= 10)
        {
            m_TimeBeforeAnotherCharacterMessageBubble = UnityEngine.Random.Range(SettingsDatabase.Instance().GetFloatSetting("CHARACTER_MESSAGE_MIN_INTERVAL_SECONDS_TOLVL10"), SettingsDatabase.Instance().GetFloatSetting("CHARACTER_MESSAGE_MAX_INTERVAL_SECONDS_TOLVL10"));
        }
        else
		{
			m_TimeBeforeAnotherCharacterMessageBubble = UnityEngine.Random.Range(SettingsDatabase.Instance().GetFloatSetting("CHARACTER_MESSAGE_MIN_INTERVAL_SECONDS"), SettingsDatabase.Instance().GetFloatSetting("CHARACTER_MESSAGE_MAX_INTERVAL_SECONDS"));
		}
	}
	
	/// <summary>
	/// Max means this can only lengthen the wait, and it does not close a bubble that is already
	/// shown.
	/// </summary>
	public static void SuppressCharacterMessageBubbles(float time = 20.0f)
	{
		m_TimeBeforeAnotherCharacterMessageBubble = Mathf.Max(m_TimeBeforeAnotherCharacterMessageBubble, time);
	}
	
	/// <summary>
	/// Alternates between two phases. An active bubble expires once its timeout drops below zero
	/// and then waits the ignored interval. An inactive bubble counts down and then tries to pick a
	/// person, retrying after 1 second if none is available.
	/// </summary>
	void UpdateMessageBubbles()
	{
		if (m_CharacterMessageBubble.m_Active)
		{
			m_TimeUntilCharacterMessageBubbleExpires -= Time.deltaTime;
			
			if (m_TimeUntilCharacterMessageBubbleExpires < 0.0f)
			{
				m_CharacterMessageBubble.m_Active = false;
				
				m_TimeBeforeAnotherCharacterMessageBubble = UnityEngine.Random.Range(SettingsDatabase.Instance().GetFloatSetting("CHARACTER_MESSAGE_IGNORED_MIN_INTERVAL_SECONDS"), SettingsDatabase.Instance().GetFloatSetting("CHARACTER_MESSAGE_IGNORED_MAX_INTERVAL_SECONDS"));

				GetSubAnimationPlayer(0).PlaySequence("CharMessage_Out");
			}
		}
		else
		{
			m_TimeBeforeAnotherCharacterMessageBubble -= Time.deltaTime;
		
			if (m_TimeBeforeAnotherCharacterMessageBubble <= 0.0f)
			{
				PeopleManager.Person person = GameWorld.GetInstance().GetPeopleManager().GetMessageBubblePerson(m_CharacterMessageBubble.m_Person);
				
				if (person != null)
				{
					m_TimeUntilCharacterMessageBubbleExpires = SettingsDatabase.Instance().GetFloatSetting("CHARACTER_MESSAGE_TIMEOUT_SECONDS");
					
					m_CharacterMessageBubble.m_Person = person;
					m_CharacterMessageBubble.m_Active = true;
					m_CharacterMessageBubble.m_Root.SetVisible(true);

					GetSubAnimationPlayer(0).PlaySequence("CharMessage_In");
				}
				else
				{
					m_TimeBeforeAnotherCharacterMessageBubble = 1.0f;
				}
			}
		}
	}
	
	/// <summary>
	/// With no bubble active, the next UpdateMessageBubbles picks a person straight away. An active
	/// bubble expires on its next update and then waits the ignored interval.
	/// </summary>
	public static void ForceCharacterMessageRefresh()
	{
		m_TimeUntilCharacterMessageBubbleExpires = 0.0f;	
		m_TimeBeforeAnotherCharacterMessageBubble = 0.0f;
	}
	
	/// <summary>
	/// Acts only on the first frame of a single touch. Tap targets are tried in order: bubble,
	/// repair icons, harvest items, camp fire. The first hit stops the rest and plays the button
	/// sounds.
	/// </summary>
	void HandleMenuActions()
	{
		TouchData[] touches = CameraController.GetInstance().GetTouchData();
		int numTouches = CameraController.GetInstance().GetNumTouches();

		if (numTouches == 1 && touches[0].touchThisFrame)
		{
			bool taken = false;

			// Check Character message
			if (!taken && m_CharacterMessageBubble != null && m_CharacterMessageBubble.m_Active && m_CharacterMessages.IsVisible() && m_CharacterMessageBubble.m_MessageBubble.IsVisible() && m_CharacterMessageBubble.m_MessageBubble.HitTest(GetSVGPos()))
			{
				MessageBubbleTapped();
				taken = true;
			}

			if (!taken)
			{

				// Repair buildings
				for (int n=0; n<m_NumHealthBarsUsed; ++n)
				{
					if (taken)
					{
						break;
					}

					if (m_HealthBars[n].m_DamagedIcon.IsVisible() && m_HealthBars[n].m_DamagedIcon.HitTest(GetSVGPos()) && m_HealthBars[n].m_Building != null)
					{
						// A repair icon tap is ignored while a context menu is open.
						if (m_HealthBars[n].m_Building.IsDestroyed() && !m_ContextMenuOpen)
						{
							m_HealthBars[n].m_Building.AttemptRepair();
							taken = true;
						}
					}
				}
			}

			if (!taken)
			{
				// Harvest resources
				for (int n=0; n<m_HarvestItems.Count; ++n)
				{
					if (taken)
					{
						break;
					}

					// Items that are fading out do not react to taps.
					if(!m_HarvestItems[n].m_Active)
					{
						continue;
					}

					if (m_HarvestItems[n].m_Button.HitTest(GetSVGPos()))
					{
						if (m_HarvestItems[n].m_Building != null)
						{
							// Tapping the harvest bubble on a destroyed building starts a repair
							// instead of a harvest.
							if (m_HarvestItems[n].m_Building.IsDestroyed() )
							{
								m_HarvestItems[n].m_Building.AttemptRepair();
								taken = true;
							}
							else if(m_HarvestItems[n].m_Building.HasHarvestAction() )
							{
								m_HarvestItems[n].m_Building.Harvest();
								AudioManager.Instance().PlaySFX("SFX_PositiveSmall");
								taken = true;
							}
						}
						else if(m_HarvestItems[n].m_StorePendingResources != null )
						{
							if (Store.GetInstance() != null)
							{
								taken = true;
								AudioManager.Instance().PlaySFX("SFX_PositiveSmall");
								Store.GetInstance().ClaimPendingResources(m_HarvestItems[n].m_StorePendingResources.m_Resource);
							}
						}
					}
				}
			}

			if(!taken)
			{
				// A hidden notification takes no taps.
				if(m_CampFireNotification.m_Root.IsVisible() && m_CampFireNotification.m_Root.HitTest(GetSVGPos()))
				{
					if(CampFire.GetInstance() != null)
					{
						GameWorld.GetInstance().SelectBuilding(CampFire.GetInstance(), true);
						taken = true;
					}
				}
			}

			if (taken)
			{
				AudioManager.Instance().PlaySFX("SFX_ButtonTouchDown");
				AudioManager.Instance().QueueNarration("SFX_ButtonPress", 0.1f);
				CameraController.GetInstance().SetMenusHasTouch();
			}
		}
	}
	
	/// <summary>
	/// Adds the flight to the end of the used list so its delay chains behind earlier flights.
	/// Nothing happens if the pool is empty.
	/// </summary>
	public static void TriggerResourceFlyToStore(Vector3 startPos, string resource)
	{
		if (m_FlyingResourcePool.Count > 0)
		{
			FlyingResource resourceForFlying = m_FlyingResourcePool[0];
			resourceForFlying.Reset();
			m_FlyingResourcePool.RemoveAt(0);
			m_FlyingResourceUsed.Add(resourceForFlying);

			Economy.Instance().SetHUDResourceIcon(resourceForFlying.m_Image, resource);

			resourceForFlying.Show();
			resourceForFlying.m_StartPos = startPos;
			resourceForFlying.m_CurrentPos = startPos;

			resourceForFlying.m_Timer = 0.0f;
			resourceForFlying.m_FlyingResourceType = FlyingResource.FlyingResourceType.eWorldVisual;
		}
	}
	
	/// <summary>
	/// Amounts of zero or less are ignored. When the pool is empty the XP is added at once, so the
	/// award is kept without the animation.
	/// </summary>
	public static void TriggerXPFlyToHUD(Vector3 worldStartPos, int amount)
	{
		if(amount <= 0)
		{
			return;
		}

		if (m_FlyingResourcePool.Count > 0)
		{
			FlyingResource resourceForFlying = m_FlyingResourcePool[0];
			resourceForFlying.Reset();
			m_FlyingResourcePool.RemoveAt(0);
			m_FlyingResourceUsed.Add(resourceForFlying);

			resourceForFlying.m_Image.SetTexture("SVG/PNG/HUDResourceIcons/HUDResourceIcon_XP");

			resourceForFlying.m_StartPos = worldStartPos;
			resourceForFlying.m_CurrentPos = worldStartPos;
			
			resourceForFlying.Show();

			resourceForFlying.m_FlyingResourceType = FlyingResource.FlyingResourceType.eXPToHUD;
			
			resourceForFlying.m_AwardXPOnFinish = amount;
		}
		else
		{
			Economy.Instance().Xp += amount;
		}
	}

	/// <summary>
	/// Zeroes the refresh timer so the next Process recounts the quests, as long as a camp fire
	/// exists and the notification element is visible.
	/// </summary>
	public void OnQuestsUpdated(System.Object data)
	{
		// Force quests to be updated, so we can update completion count

		m_CampFireNotification.m_RefreshTimer = 0;
	}
}
