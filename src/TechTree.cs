/*
 * Tracks, per building database id, how many buildings are placed and the highest level each id
 * has reached. It combines those counts with economy level data, player XP and the camp fire level
 * to decide whether a building can be bought or upgraded. Game code reports placement, removal and
 * level changes through the On* methods, which fill the two dictionaries that every later check
 * reads. IsBuildingAvailbleForPurchase runs the cap, prerequisite and resource checks in turn, and
 * the first failing check fills a PreReqFailure with a reason and a localized explanation.
 * GetUpgradePotential turns that reason, the next level's data and the building's build state into
 * an UpgradePotential for display.
 */
using UnityEngine;
using System.Collections.Generic;
using Jet;
using Debug = Jet.Debug;
using Jet.SVG;

public class TechTree
{
	/// <summary>
	/// Created lazily by Instance and shared by all callers, including PreReqFailure.SetReason,
	/// which reads building counts through it.
	/// </summary>
	private static TechTree s_Instance;

	// Track the build counts and upgrade levels for each building
	private Dictionary<string,int> m_BuildingCounts = new Dictionary<string,int>();
	/// <summary>
	/// Highest level reported per id. It only rises through OnBuildingSetLevel, and it drops back
	/// to zero when the last building of that id is removed.
	/// </summary>
	private Dictionary<string,int> m_BuildingPeakLevels = new Dictionary<string,int>();
	
	/// <summary>
	/// Creates the shared instance on the first call; later calls return the same object.
	/// </summary>
	public static TechTree Instance ()
	{
		if (s_Instance == null)
		{
			s_Instance = new TechTree();
		}
		return s_Instance;
	}
	
	/// <summary>
	/// The first building of an id also seeds its peak level at 0 through OnBuildingSetLevel. That
	/// call adds the entry if it is missing and otherwise keeps any higher stored level. Later
	/// buildings of the same id only increment the count.
	/// </summary>
	public void OnCreateBuilding( string databaseId )
	{
		if ( m_BuildingCounts.ContainsKey( databaseId ) )
		{
			m_BuildingCounts[ databaseId ]++;
		}
		else
		{
			m_BuildingCounts.Add( databaseId, 1 );
			OnBuildingSetLevel( databaseId, 0 );
		}
	}
	
	public void OnRemoveBuilding( string databaseId )
	{
		if (m_BuildingCounts.ContainsKey( databaseId ))
		{
			// Clamped so repeated removals never push the count below zero; for example, a count
			// of 1 removed twice stays at 0.
			m_BuildingCounts[ databaseId ] = Mathf.Max(m_BuildingCounts[ databaseId ] - 1, 0);
			// Once no buildings of this id remain, the peak resets. A rebuilt one is then read as
			// level 0 by GetUpgradePotential and by prerequisite checks on other buildings.
			if (m_BuildingCounts [ databaseId ] == 0)
			{
				// Reset the peak level
				m_BuildingPeakLevels[ databaseId ] = 0;
			}
		}
		else
		{
			// An id removed before any was created is still recorded with count 0.
			// HasBuildingReachedCap then finds the key and goes on to compare the limits instead
			// of returning early.
			m_BuildingCounts.Add( databaseId, 0 );
		}
	}

	/// <summary>
	/// Keeps the maximum ever reported: with a stored peak of 3, setting level 2 leaves 3, and
	/// setting level 4 stores 4.
	/// </summary>
	public void OnBuildingSetLevel(string databaseId, int level)
	{
		if (m_BuildingPeakLevels.ContainsKey(databaseId))
		{
			if (level > m_BuildingPeakLevels [ databaseId ])
			{
				m_BuildingPeakLevels[databaseId] = level;
			}
		}
		else
		{
			m_BuildingPeakLevels.Add( databaseId, level );
		}
	}

	/// <summary>
	/// Unknown ids read as 0 here and in GetBuildingCount rather than throwing.
	/// </summary>
	public int GetBuildingPeakLevel( string buildingId )
	{
		if (m_BuildingPeakLevels.ContainsKey( buildingId ))
		{
			return m_BuildingPeakLevels[buildingId];
		}
		
		return 0;
	}

	public int GetBuildingCount( string buildingId )
	{
		if (m_BuildingCounts.ContainsKey( buildingId ))
		{
			return m_BuildingCounts[ buildingId ];
		}
		
		return 0;
	}

	/// <summary>
	/// Runs the checks in a fixed order (cap, prerequisites, then resources) and returns at the
	/// first failure, so reason holds only that first cause. For example, a capped building that
	/// also lacks resources reports a cap reason, not eNotEnoughResource. Null level data fails
	/// unless the free build menu cheat is on.
	/// </summary>
	public bool IsBuildingAvailbleForPurchase (EconomyLevelData levelData, ref PreReqFailure reason)
	{
		if (levelData == null && !GameCheats.BUILD_MENU_IS_FREE)
		{
			return false;
		}

		if (HasBuildingReachedCap(levelData, ref reason))
		{
			return false;
		}

		if (!HasBuildingMetPrerequisites(levelData, ref reason))
		{
			// explanation will be populated
			return false;
		}

		if ( !HasPlayerGotEnoughResources(levelData, ref reason))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Checks the player XP level, then a required building at a minimum peak level, then a
	/// required tool held as a resource. Each failure writes its reason and returns, so later
	/// requirements go unchecked.
	/// </summary>
	public bool HasBuildingMetPrerequisites (EconomyLevelData levelData, ref PreReqFailure reason)
	{
		if (GameCheats.CAN_BUILD_ANYTHING)
		{
			return true;
		}
		
		if (levelData == null)
		{
			return false;
		}
		
		int xpRequired = levelData.m_PreReqLevel;
		int xpCurrent = Economy.Instance().XpLevelTruncated;
		
		if (xpRequired > xpCurrent)
		{
			reason.SetReason(TechTree.PreReqFailure.Reason.eNotEnoughXp, levelData);

			return false;
		}
		
		string preReqBuilding = levelData.m_PreReqBuilding;
		int buildingLevelRequired = levelData.m_PreReqBuildingLevel;
		
		if (!string.IsNullOrEmpty(preReqBuilding)) 
		{
			// The conditions are evaluated left to right, so the peak-level lookup only runs for
			// ids that are in the count dictionary with a nonzero count. For example, a
			// requirement of level 2 fails while the built one peaks at level 1.
			if (!m_BuildingCounts.ContainsKey(preReqBuilding) || m_BuildingCounts[preReqBuilding] == 0 || m_BuildingPeakLevels[preReqBuilding]  < buildingLevelRequired)
			{
				// Missing prereq building(at the minimum level) 
				reason.SetReason(TechTree.PreReqFailure.Reason.eBuildingMissing, levelData);
				return false;
			}
		}
		
		string preReqTool = levelData.m_PreReqTool; 
		if (!string.IsNullOrEmpty(preReqTool)) 
		{
			// A tool counts as present when the economy holds at least one unit of it.
			if (!Economy.Instance().HasResources(new ResourceBundle(preReqTool, 1) ))
			{
				// Missing prereq tool if it is required to buy something
				reason.SetReason(TechTree.PreReqFailure.Reason.eToolMissing, levelData);
				return false;
			}
		}

		// Sufficient prerequisites have been met
		return true;
	}

	/// <summary>
	/// Returns true when one more building of this id would go over a limit, and ids never recorded
	/// are never capped. Otherwise the hard limit, the XP-level limit and then the camp fire limit
	/// are compared against the current count, and the first one reached sets the reason. For
	/// example, with 3 built, a hard limit of 5 and an XP limit of 3, the result is eXPLevelCapped.
	/// </summary>
	public bool HasBuildingReachedCap (EconomyLevelData levelData, ref PreReqFailure reason)
	{
		if (GameCheats.CAN_BUILD_ANYTHING)
		{
			return false;
		}
		
		if (levelData == null)
		{
			return true;
		}

		if (!m_BuildingCounts.ContainsKey(levelData.m_Id) )
		{
			// We have never built one so its fine to build it
			return false;
		}

		int numberOfSuchBuidlings = GetBuildingCount(levelData.m_Id);
		int hardBuildLimit = GetHardBuildLimit (levelData);

		// A limit of 0 or less means no limit for this check; GetXPBuildLimit returns -1 when the
		// XP table has no number for this id.
		if (hardBuildLimit > 0 &&  hardBuildLimit <= numberOfSuchBuidlings)
		{
			reason.SetReason(TechTree.PreReqFailure.Reason.eHardCapped, levelData);
			return true;
		}

		int xpBuildLimit = GetXPBuildLimit(levelData.m_Id, Economy.Instance().XpLevelTruncated);

		if (xpBuildLimit > 0 && xpBuildLimit <= numberOfSuchBuidlings)
		{
			reason.SetReason(TechTree.PreReqFailure.Reason.eXPLevelCapped, levelData);
			return true;
		}
		
		int maxAllowableCount = GetCampFireBuildLimit(levelData);
		
		// Unlike the two checks above, a camp fire limit of 0 counts. A recorded id whose fire cap
		// is 0 at the current camp fire level is therefore capped even with a count of 0.
		if (maxAllowableCount > -1 && maxAllowableCount <= numberOfSuchBuidlings)
		{
			reason.SetReason(TechTree.PreReqFailure.Reason.eCampFireCapped, levelData);
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Holds the first reason a purchase or upgrade check failed, plus a localized explanation
	/// built when the reason is set. A new instance reports eNone with an empty explanation.
	/// </summary>
	public class PreReqFailure{
		public enum Reason
		{
			eNone,
			eNoCampFire,
			eNotEnoughXp,
			eBuildingMissing,
			eToolMissing,
			eHardCapped,
			eCampFireCapped,
			eXPLevelCapped,
			eNotEnoughResource
		};
		
		// internals
		Reason m_Reason;
		string m_Explanantion = string.Empty;

		public Reason GetReason ()
		{
			return this.m_Reason;
		}

		/// <summary>
		/// Stores the reason and rebuilds the explanation from dictionary phrases. eNotEnoughXp,
		/// eBuildingMissing, eToolMissing and eNotEnoughResource read fields of levelData.
		/// </summary>
		public void SetReason(Reason reason, EconomyLevelData levelData)
		{
			m_Reason = reason;

			switch (m_Reason)
			{
			case Reason.eNone:
				m_Explanantion = string.Empty;
				break;

			case Reason.eNoCampFire:
				m_Explanantion = DictionaryManager.Instance().GetDictionary().GetPhrase("cantPlaceBuildingNoFire");
				break;
				
			case Reason.eNotEnoughXp:
				string xpFormat = (DictionaryManager.Instance().GetDictionary().GetPhrase("cantPlaceBuildingNotEnoughXP"));
				m_Explanantion = string.Format(xpFormat, levelData.m_PreReqLevel);
				break;
				
			case Reason.eBuildingMissing:
				string prereqBuildingDisplayName = DictionaryManager.Instance().GetDictionary().GetPhrase(levelData.m_PreReqBuilding);
				// The wording depends on whether this id already has buildings: with at least one
				// placed the upgrade phrase is used, otherwise the placement phrase. Both receive
				// the required level and the required building's display name.
				if (TechTree.Instance().GetBuildingCount(levelData.m_Id) > 0)
				{
					string prereqBuildingFormat1 = DictionaryManager.Instance().GetDictionary().GetPhrase("cantUpgradeBuildingYouNeedToBuildA");
					m_Explanantion = string.Format(prereqBuildingFormat1, levelData.m_PreReqBuildingLevel, prereqBuildingDisplayName);
				}
				else
				{
					string prereqBuildingFormat2 = DictionaryManager.Instance().GetDictionary().GetPhrase("cantPlaceBuildingYouNeedToBuildA");
					m_Explanantion = string.Format(prereqBuildingFormat2, levelData.m_PreReqBuildingLevel, prereqBuildingDisplayName);
				}
				break;
				
			case Reason.eToolMissing:
				string toolFormat = DictionaryManager.Instance().GetDictionary().GetPhrase("cantPlaceBuildingYouNeedToCraftA");
				string toolDisplayName = DictionaryManager.Instance().GetDictionary().GetPhrase(levelData.m_PreReqTool);
				m_Explanantion = string.Format(toolFormat, toolDisplayName);
				break;
				
			case Reason.eCampFireCapped:
				m_Explanantion = string.Empty;
				break;
				
			case Reason.eXPLevelCapped:
				m_Explanantion = DictionaryManager.Instance().GetDictionary().GetPhrase("cantPlaceBuildingMetXPCap");		
				break;
				
			case Reason.eHardCapped:
				m_Explanantion = string.Empty;
				break;

			case Reason.eNotEnoughResource:
			{
				// Finds which requirement is short, checking people, then coins, then each listed
				// resource. The resource loop does not stop at the first shortfall, so with
				// several short resources the name shown is the last short one in the bundle's
				// enumeration order. If nothing is short, the name is empty.
				ResourceBundle bundle = new ResourceBundle(levelData, true);
				string culpritID = string.Empty;
				bool broken = false;
				if (!broken)
				{
					if (bundle.m_People > GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount())
					{
						culpritID = "People";
						broken = true;
					}
					else if (bundle.m_Coins > Economy.Instance().Coins)
					{
						culpritID = "Coins";
						broken = true;
					}
				}

				if (!broken)
				{
					foreach (KeyValuePair<string,int> pair in bundle.m_Resources)
					{
						if (pair.Value > Economy.Instance().GetResourceAmount(pair.Key))
						{
							culpritID = pair.Key;
							broken = true;
						}
					}
				}

				string notEnoughResourcesFormat = DictionaryManager.Instance().GetDictionary().GetPhrase("NotEnoughResources");
				m_Explanantion = string.Format(notEnoughResourcesFormat, culpritID);
			}
			break;

			// Values outside the handled reasons log a warning and get a fixed placeholder text.
			default:
				Jet.Debug.LogWarning("Reason for Failure not implemented");
				m_Explanantion = "Explanation String Not Set";
				break;
			}
		}
		
		public string GetExplanation()
		{
			return this.m_Explanantion;
		}
	};

	/// <summary>
	/// Reads this id's column from the XP table row for the given level. It returns -1 when the
	/// cell is missing or not numeric, which callers treat as no XP limit.
	/// </summary>
	public int GetXPBuildLimit (string buildingID, int level)
	{
		CSVDatabase.CSVRow xpRow = ExperienceDatabase.Instance().GetRawXPData(level);

		CSVDatabase.CSVValue xpCapForBuilding = xpRow.GetValue (buildingID);
		if (xpCapForBuilding != null && xpCapForBuilding.m_NumberValueValid)
		{
			return (int)xpCapForBuilding.m_NumberValue;
		}

		return -1;
	}

	/// <summary>
	/// A positive hard cap on the level data is returned as is. Otherwise the result is the larger
	/// of the last m_FireLevelCap entry and the XP limit at the highest XP level with data; for
	/// example, fire caps {1, 2, 4} and an XP limit of 3 give 4. Null data gives 0, which
	/// HasBuildingReachedCap reads as no hard limit.
	/// </summary>
	public int GetHardBuildLimit (EconomyLevelData levelData)
	{
		if (levelData == null)
		{
			return 0;
		}

		int hardCap = levelData.m_HardCap;
		
		if (hardCap > 0 )
		{
			return hardCap;
		}

		// Take the harder of the two caps
		int staticCap = levelData.m_FireLevelCap[levelData.m_FireLevelCap.Length -1];
		int xpCap = GetXPBuildLimit(levelData.m_Id, ExperienceDatabase.Instance().GetMaxLevelWithData());

		return Mathf.Max(staticCap, xpCap);
	}

	/// <summary>
	/// Looks up the allowed count for the current camp fire level, using level 0 when no camp fire
	/// exists. It then lowers that count to the hard cap when the hard cap is positive and smaller;
	/// for example, a fire cap of 5 with a hard cap of 2 gives 2.
	/// </summary>
	public int GetCampFireBuildLimit (EconomyLevelData levelData)
	{
		if (levelData == null)
		{
			return 0;
		}

		int campFireLevel = 0;
		
		if (CampFire.GetInstance() != null )
		{
			campFireLevel = CampFire.GetInstance().GetLevel();
		}

		int hardCap = levelData.m_HardCap;
		int maxAllowableCount = levelData.m_FireLevelCap[campFireLevel];
		
		if (hardCap > 0 && hardCap < maxAllowableCount)
		{
			maxAllowableCount = hardCap;
		}

		return maxAllowableCount;
	}
	
	/// <summary>
	/// Builds the cost bundle from the level data and checks that the economy holds all of it; a
	/// shortfall sets eNotEnoughResource. With the free build menu cheat on, the check passes even
	/// for null data.
	/// </summary>
	public bool HasPlayerGotEnoughResources(EconomyLevelData levelData, ref PreReqFailure reason)
	{
		if (GameCheats.BUILD_MENU_IS_FREE)
		{
			// if you are cheating you have all the resources you need
			return true;
		}


		if (levelData == null)
		{
			return false;
		}


		ResourceBundle requiredResources = new ResourceBundle();
		if (!GameCheats.BUILD_MENU_IS_FREE )
		{
			requiredResources.PopulateFromEconomy( levelData, true);
		}

		// Make sure this store has enough resources for the building AND any overbuild cost
		if (!Economy.Instance().HasResources( requiredResources))
		{
			reason.SetReason(TechTree.PreReqFailure.Reason.eNotEnoughResource, levelData);

			return false;
		}

		return true;
	}

	/// <summary>
	/// Builds a popup message saying where a resource comes from. A source phrase is chosen only
	/// when the economy knows a source and the player's XP level is at least the resource's intro
	/// level. It prefers crafting, then harvesting, then scavenging, then level-up rewards, and
	/// otherwise falls back to stating the intro level. The popup is queued with a single OK option
	/// and no callback.
	/// </summary>
	public void ShowResourceSourcePopup (string resourceID)
	{
		Economy.ResourceSource resourceSource = Jet.Singleton<Economy>.Instance().GetResourceSource( resourceID );
		int xpLevel = Jet.Singleton<Economy>.Instance().XpLevelTruncated;
		int introLevel = Jet.Singleton<Economy>.Instance().GetResourceIntroducedAtLevel( resourceID );
		string introLevelText = introLevel.ToString();

		MenuLayerGenericPopup.PopupData eventData = new MenuLayerGenericPopup.PopupData();
		eventData.m_Title = resourceID;

		if (introLevel < 1)
		{
			introLevelText = "?"; // if its zero or below it doesnt exist.
		}

		if ( resourceSource != null && Jet.Singleton<Economy>.Instance().XpLevelTruncated >= introLevel)
		{
			string resourceName = DictionaryManager.GetPhraseFromDefultDictionary(resourceID);
			if (resourceSource.m_CraftAtBuilding != null && resourceSource.m_CraftAtBuilding.Length > 0 )
			{
				string buildingName = DictionaryManager.GetPhraseFromDefultDictionary(resourceSource.m_CraftAtBuilding);
				string formattedString = DictionaryManager.Instance().GetDictionary().GetPhrase("ResourceSourceCraft");
				eventData.m_Message = string.Format (formattedString, resourceName, buildingName);
			}
			else if (resourceSource.m_HarvestFromBuilding != null && resourceSource.m_HarvestFromBuilding.Length > 0 )
			{
				string buildingName = DictionaryManager.GetPhraseFromDefultDictionary(resourceSource.m_HarvestFromBuilding);
				string formattedString =  DictionaryManager.Instance().GetDictionary().GetPhrase("ResourceSourceHarvest");
				eventData.m_Message = string.Format (formattedString, resourceName, buildingName);
			}
			else if (resourceSource.m_ScavengeFromBuilding != null && resourceSource.m_ScavengeFromBuilding.Length > 0 )
			{
				string formattedString = DictionaryManager.Instance().GetDictionary().GetPhrase("ResourceSourceScavenge");
				eventData.m_Message = string.Format (formattedString, resourceName);
			}
			else if( resourceSource.m_LevelUpRewardAt.Count > 0 )
			{			
				string formattedString = DictionaryManager.Instance().GetDictionary().GetPhrase("ResourceSourceLevelUp");
				eventData.m_Message = string.Format (formattedString, resourceName, introLevelText);
			}			
			else
			{
				eventData.m_Message = string.Format ( DictionaryManager.Instance().GetDictionary().GetPhrase("IntroducedAt"), introLevelText);
			}
		}
		else
		{
			eventData.m_Message = string.Format ( DictionaryManager.Instance().GetDictionary().GetPhrase("IntroducedAt"), introLevelText);
		}

		eventData.AddOption( "OK",  null );
		MenuLayerGenericPopup.QueuePopup( eventData );
	}

	/// <summary>
	/// True only when the soft cap cheat flag is on and the unlock level is above
	/// GameConfig.LEVEL_CAP_SOFT; with the flag off, nothing is soft capped.
	/// </summary>
	public bool IsTechSoftCapped (int unlockedAtLevel)
	{
		// Assume that anything unlocked after 50 is 'Team Caps'
		if (GameCheats.OBEY_SOFT_CAP && unlockedAtLevel > GameConfig.LEVEL_CAP_SOFT )
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Classifies a building id for display, using the entry at its peak level and the entry for
	/// the next level. Entries that pass the purchase checks, or that fail only on resources, are
	/// eAvailableToBuild. With no next level, the id is fully upgraded. A hard-capped id goes
	/// through the upgrade checks below; other cap and prerequisite reasons give eCannotBuildYet
	/// with the failure text.
	/// </summary>
	public UpgradePotential GetUpgradePotential(string databaseID)
	{
		UpgradePotential upgradePotential = new UpgradePotential();

		// 1) Work out the current level of this item
		int buildingLevel = Instance().GetBuildingPeakLevel(databaseID);
		int numberOfSuchBuildings = Instance().GetBuildingCount(databaseID);

		// 2, Get the database entry for both current level and next
		EconomyLevelData currenteconomyData = EconomyDatabase.Instance().GetEntry(databaseID, buildingLevel);
		EconomyLevelData nexteconomyData = EconomyDatabase.Instance().GetEntry(databaseID, buildingLevel +1);
		
		TechTree.PreReqFailure reason = new TechTree.PreReqFailure();
		bool availableForPurchase = Instance().IsBuildingAvailbleForPurchase(currenteconomyData, ref reason);
		

		bool canThisBuildingBePlaced = GameCheats.CAN_BUILD_ANYTHING || (currenteconomyData != null && currenteconomyData.m_CanBePlacedByPlayer) || databaseID == "Store";

		int campFireLimit =Instance().GetCampFireBuildLimit(currenteconomyData);

		// Lack of resources still counts as available, so a player short only on resources sees
		// the entry as buildable.
		if (availableForPurchase || reason.GetReason() == TechTree.PreReqFailure.Reason.eNotEnoughResource)
		{
			upgradePotential.SetAvailability ( TechTree.UpgradePotential.Availability.eAvailableToBuild, string.Empty);
			return upgradePotential;
		}

		if (nexteconomyData == null)
		{
			upgradePotential.SetAvailability ( TechTree.UpgradePotential.Availability.eFullyUpgraded, DictionaryManager.GetPhraseFromDefultDictionary("BuildingMaxed"));
			return upgradePotential;
		}

		// In this branch the hard cap is reached, so the steps below judge an upgrade to the next
		// level instead of a new purchase.
		if (reason.GetReason() == TechTree.PreReqFailure.Reason.eHardCapped )
		{
			// Until the tutorial quest named here is complete, upgrades stay locked for every id
			// except "Store".
			if (!QuestManager.Instance().IsTutorialQuestComplete("TutorialUpgradeToolShed") && nexteconomyData.m_Id != "Store")
			{
				upgradePotential.SetAvailability( TechTree.UpgradePotential.Availability.eBuiltAndUpgradeLevelLocked, reason.GetExplanation());
				return upgradePotential;
			}

			// eBuiltAndCanUpgrade is set without returning, so the prerequisite, build-state and
			// soft-cap checks below can still replace it.
			if ( nexteconomyData.m_PreReqLevel <= Economy.Instance().XpLevelTruncated)
			{
				upgradePotential.SetAvailability( TechTree.UpgradePotential.Availability.eBuiltAndCanUpgrade, string.Empty);
			}
			else
			{
				upgradePotential.SetAvailability( TechTree.UpgradePotential.Availability.eBuiltAndUpgradeLevelLocked, string.Empty);
				return upgradePotential;
			}

			// Only the building found for this id is inspected. Its own level plus one selects the
			// entry whose prerequisites are checked, and that check overwrites reason.
			Building building = GameWorld.GetInstance().FindBuildingByID(databaseID);

			if(building != null && !Instance().HasBuildingMetPrerequisites (EconomyDatabase.Instance().GetEntry(nexteconomyData.m_Id, building.GetLevel() + 1), ref reason))
			{
				// could also be lack of resources on an upgrading building.
				upgradePotential.SetAvailability( TechTree.UpgradePotential.Availability.eBuildAndUpgradeBuildingLocked, reason.GetExplanation());
				return upgradePotential;
			}

			// Build states override the upgradable result: an upgrade in progress, an upgrade
			// finished but unharvested, and a first build in progress or unharvested each set
			// their own state and phrase.
			if (building != null && building.GetBuildState() == Building.BuildState.eBuildState_Upgrading)
			{
				// This is in progress
				upgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eInProgress, DictionaryManager.GetPhraseFromDefultDictionary("UpgradeInProgress"));
			}
			else if (building != null && building.GetBuildState() == Building.BuildState.eBuildState_UpgradeCompleteWaitingForHarvest)
			{
				// Upgrade is complete but needs some love!
				upgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eBuiltAndUpgradeLevelLocked, DictionaryManager.GetPhraseFromDefultDictionary("UpgradePending"));
			}
			else if (building != null && (building.GetBuildState() == Building.BuildState.eBuildState_Building || building.GetBuildState() == Building.BuildState.eBuildState_BuildCompleteWaitingForHarvest))
			{
				// This is in progress
				upgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eInProgress, DictionaryManager.GetPhraseFromDefultDictionary("BuildInProgress"));
			}

			// Checked last, so a soft-capped next level turns any of the results above into
			// eCannotBuildYet.
			if ( Instance().IsTechSoftCapped (nexteconomyData.m_PreReqLevel))
			{
				// This tech is really being downgraded by the rate that people can complete quests.  This makes some people sad
				upgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eCannotBuildYet, reason.GetExplanation());
			}

			return upgradePotential;
		}

		// Remaining cap and prerequisite failures make the id unbuildable for now, shown with the
		// failure text.
		if ( reason.GetReason() == TechTree.PreReqFailure.Reason.eCampFireCapped
		    || reason.GetReason() == TechTree.PreReqFailure.Reason.eBuildingMissing 
		    || reason.GetReason() == TechTree.PreReqFailure.Reason.eXPLevelCapped
		    || reason.GetReason() == TechTree.PreReqFailure.Reason.eNotEnoughXp
		    || reason.GetReason() == TechTree.PreReqFailure.Reason.eHardCapped	   )
		{
			upgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eCannotBuildYet, reason.GetExplanation());
			return upgradePotential;
		}
		
		// Other reasons, such as eToolMissing or eNoCampFire, are treated as buildable, with the
		// failure text still passed on.
		upgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eAvailableToBuild, reason.GetExplanation());
		return upgradePotential;
	}

	/// <summary>
	/// Result of GetUpgradePotential: a state plus text for display. A new instance starts as
	/// eCannotBuildYet with empty text, and SetAvailability replaces both together.
	/// </summary>
	public class UpgradePotential
	{
		public enum Availability
		{
			eAvailableToBuild,
			eBuiltAndCanUpgrade,
			eBuildAndUpgradeBuildingLocked,
			eBuiltAndUpgradeLevelLocked,
			eCannotBuildYet,
			eFullyUpgraded,
			eInProgress
		};
		// internals
		private Availability m_State = Availability.eCannotBuildYet;
		private string m_DisplayString = string.Empty;
		
		public UpgradePotential()
		{
		}
		
		public void SetAvailability(Availability state, string displayString)
		{
			m_State = state;
			m_DisplayString = displayString;
		}
		
		public Availability GetAvailability ()
		{
			return m_State;
		}
		
		public string GetDisplayString(){
			return m_DisplayString;
		}
	};
}
