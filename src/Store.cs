/*
 * Keeps one global store building and a queue of resources that people carry to it. The most
 * recently started store becomes the global instance, and destroying a store clears that instance
 * only if it is still this one. Loading, a successful harvest, a level change and removal each ask
 * the Economy to refresh store capacity. People carrying resources are grouped by resource id into
 * PendingResources entries. Each entry gets a spot around the store's footprint and an alert;
 * claiming collects from each person through the Economy and drops the entry once no one is left.
 */
using UnityEngine;
using System.Collections.Generic;
using Jet.SVG;

using Newtonsoft.Json.Linq;

public class Store : Building
{
    //----------------------------------------------
    static private Store s_Instance;
    static public Store GetInstance()
    {
        return s_Instance;
    }

    //----------------------------------------------
    public override void OnDestroy()
    {
        // Clears the instance only if it still points here, so destroying an older duplicate keeps
        // the newer one.
        if (s_Instance == this)
            s_Instance = null;

        base.OnDestroy();
    }

    //----------------------------------------------
    public override void Start()
    {
        // The last store to start wins; an existing instance only triggers a warning.
        if (s_Instance != null)
        {
            Debug.LogWarning("There are multiple Stores, the most recent one will be used");
        }
        s_Instance = this;

        base.Start();
    }

    //----------------------------------------------
    protected override void AddContextButtons(ref List<ContextButton> buttons)
    {
        base.AddContextButtons(ref buttons);
    }

    //----------------------------------------------
    public override void OnContextButton(ContextButton button)
    {
        base.OnContextButton(button);
    }

    protected override void ShowWhenSelected()
    {
        base.ShowWhenSelected();

        // The storehouse menu opens in inventory mode only once the quest system makes it visible.
        if (QuestManager.Instance().GetElementVisibility(UIElement.eMenu_StoreHouse))
        {
            MenuLayerHUDStoreHouse.SetMode(MenuLayerHUDStoreHouse.StorageDisplay.eInventory);
            MenuRoot.Instance().StartMenu( "StoreHouse" , true);
        }
    }

    //----------------------------------------------
    public override void DeSerialize(JToken data)
    {
        base.DeSerialize(data);
        // Capacity is refreshed after the loaded data has been applied.
        SetStoreCapacity();
    }

    public override bool Harvest()
    {
        if (base.Harvest())
        {
            // Capacity is refreshed only when the base harvest succeeded.
            SetStoreCapacity();
            return true;
        }
        return false;
    }

    public override void SetLevel(int level)
    {
        base.SetLevel(level);
        SetStoreCapacity();
    }

    public override void OnRemove()
    {
        base.OnRemove();
        // Capacity is refreshed after the base removal work has run.
        Jet.Singleton<Economy>.Instance().RefreshStoreCapacity();
    }

    //----------------------------------------------
    private void SetStoreCapacity()
    {
        Jet.Singleton<Economy>.Instance().RefreshStoreCapacity();
    }

    //----------------------------------------------
    // Claiming opportunity
    public class PendingResources
    {
        /// <summary>
        /// People waiting with this resource; the entry's total is read from what they carry rather
        /// than stored.
        /// </summary>
        public List<PeopleManager.Person> m_People = new List<PeopleManager.Person>();
        public string m_Resource = string.Empty;
        /// <summary>
        /// Where the pile is shown; it is fixed when the entry is created.
        /// </summary>
        public Vector3 m_Position;

        /// <summary>
        /// Sums the amounts carried, so the total drops as people hand over their loads.
        /// </summary>
        public int GetCount()
        {
            int count = 0;
            for( int i = 0;i<m_People.Count;++i)
            {
                count += m_People[i].GetCaryingResourceAmount();
            }
            return count;
        }
    }
    //----------------------------------------------

    private Dictionary<string, PendingResources> m_PendingResources = new Dictionary<string, PendingResources>();
    /// <summary>
    /// Returns null and changes nothing when the person carries nothing; otherwise adds them to the
    /// entry for their resource id, creating that entry on first use.
    /// </summary>
    public PendingResources AddToPendingResource(PeopleManager.Person person)
    {
        if (person.IsCaryingResource())
        {
            PendingResources res = null;
            if (m_PendingResources.ContainsKey(person.GetCaryingResourceID()))
            {
                res = m_PendingResources[person.GetCaryingResourceID()];
            }
            else
            {
                res = new PendingResources();
                res.m_Resource = person.GetCaryingResourceID();
                // The location is picked before the new entry is inserted, so the slot search
                // starts from the current entry count.
                res.m_Position = GetPendingResourceLocation(0);

                m_PendingResources[person.GetCaryingResourceID()] = res;

                // Attention Inducer
                {
                    // The alert text formats the localized ready phrase with the localized
                    // resource name, or with the raw id when no phrase exists.
                    string pendingMsg = DictionaryManager.GetPhraseFromDefultDictionary("Alert_ResourceReady");
                    string resName = DictionaryManager.GetPhraseFromDefultDictionary(person.GetCaryingResourceID());
                    if (resName == null)
                        resName = person.GetCaryingResourceID();

                    string msg = string.Format(pendingMsg, resName);
                    Jet.Singleton<GameAlertManager>.Instance().AddAlert(GetDatabaseID(), msg, transform);
                }
            }

            // Duplicates are not checked, so the same person added twice is listed twice.
            res.m_People.Add(person);

            return res;
        }
        return null;
    }

    /// <summary>
    /// Picks one of 16 fixed spots around the store's grid footprint, indexed by entry count plus
    /// offset. Slots 0 to 3 are edge midpoints, 4 to 7 are corners, and 8 to 15 lie halfway between
    /// a midpoint and a corner. With a 4 by 2 grid, half size is 2 by 1, so slot 0 is +2 on x and
    /// slot 8 is +1 on x and +1 on z.
    /// </summary>
    public Vector3 GetPendingResourceLocation(int offset = 0, bool allowOverlap = false)
    {
        Vector2 halfSize = GetGridSize() * 0.5f;
        Vector3 pos = transform.position;

        int slot = m_PendingResources.Count + offset;

        switch (slot)
        {
            case 0:
                pos.x += halfSize.x;
                break;
            case 1:
                pos.x -= halfSize.x;
                break;
            case 2:
                pos.z += halfSize.y;
                break;
            case 3:
                pos.z -= halfSize.y;
                break;
            case 4:
                pos.x += halfSize.x;
                pos.z += halfSize.y;
                break;
            case 5:
                pos.x += halfSize.x;
                pos.z -= halfSize.y;
                break;
            case 6:
                pos.x -= halfSize.x;
                pos.z += halfSize.y;
                break;
            case 7:
                pos.x -= halfSize.x;
                pos.z -= halfSize.y;
                break;
            case 8:
                pos.x += halfSize.x * 0.5f;
                pos.z += halfSize.y;
                break;
            case 9:
                pos.x -= halfSize.x * 0.5f;
                pos.z -= halfSize.y;
                break;
            case 10:
                pos.x -= halfSize.x * 0.5f;
                pos.z += halfSize.y;
                break;
            case 11:
                pos.x += halfSize.x * 0.5f;
                pos.z -= halfSize.y;
                break;
            case 12:
                pos.x += halfSize.x;
                pos.z += halfSize.y * 0.5f;
                break;
            case 13:
                pos.x += halfSize.x;
                pos.z -= halfSize.y * 0.5f;
                break;
            case 14:
                pos.x -= halfSize.x;
                pos.z += halfSize.y * 0.5f;
                break;
            case 15:
                pos.x -= halfSize.x;
                pos.z -= halfSize.y * 0.5f;
                break;
            default:
                {
                    // Past slot 15, recursing with an offset of minus the count lands on slot 0
                    // with overlap allowed, so every further entry shares that first spot.
                    return GetPendingResourceLocation(-m_PendingResources.Count, true);
                }
        }

        // No Overla , check for conflicting locations
        if (allowOverlap == false)
        {
            // On a clash with any existing entry's spot, the next slot is tried. For example, with
            // two entries, slot 2 is used if free, otherwise slot 3, and so on.
            foreach (var entry in m_PendingResources)
            {
                // Conflict
                if (entry.Value.m_Position == pos)
                {
                    // Find a new one
                    return GetPendingResourceLocation(offset + 1);
                }
            }
        }

        return pos;
    }

    public void RemoveFromPendingResources(PeopleManager.Person person)
    {
        // Only a person still carrying something can be removed, because the key is the id of what
        // they carry.
        if (person.IsCaryingResource())
        {
            PendingResources res = null;
            string key = person.GetCaryingResourceID();
            if (m_PendingResources.ContainsKey(key))
            {
                res = m_PendingResources[key];
                if (res.m_People.Contains(person))
                    res.m_People.Remove(person);

                // An entry emptied by this removal is deleted, so its spot can be reused.
                if (res.m_People.Count <= 0)
                {
                    m_PendingResources.Remove(key);
                }
            }
        }
    }

    public void ClaimPendingResources(string resource)
    {
        if (m_PendingResources.ContainsKey(resource))
        {
            PendingResources res = m_PendingResources[resource];
            // Walks backwards so RemoveAt does not skip the next person; anyone still carrying
            // after collection stays in the entry.
            for (int i = res.m_People.Count - 1; i >= 0; --i)
            {
                PeopleManager.Person person = res.m_People[i];
                Jet.Singleton<Economy>.Instance().CollectResourceFromPerson(person);
                if (person.IsCaryingResource() == false)
                {
                    res.m_People.RemoveAt(i);
                }
            }

            // The entry is removed once everyone has handed over their load.
            if (res.m_People.Count <= 0)
            {
                m_PendingResources.Remove(resource);
            }
        }
    }

    public Dictionary<string, PendingResources> GetPendingResources()
    {
        // Returns the live dictionary, so changes made by callers alter this store's state.
        return m_PendingResources;
    }
}
