// Stand-in for the Jet framework's MenuRoot: pages of layers, popups, overlays, focus, and taps on buttons turned into MenuEvent.
using System;
using System.Collections.Generic;
using Jet.Menus;
using Jet.SVG;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// HOW IT IS DRIVEN: MenuRoot is a MonoBehaviour. Instance() makes a GameObject "MenuRoot" with
/// it (and a TexturePageLoader) the first time (or after the last one was destroyed), and the
/// engine's frame loop runs it: Update and LateUpdate each frame. Nothing else has to call it.
/// It is in the global namespace because many game files (CampFire.cs, Economy.cs, ...) use it
/// without importing Jet.Menus.
///
/// Pages: Resources/Menus/Pages.json,
///   { "Overlays": [ "MenuLayer2DSpotlight", ... ], "Pages": { "HUD": [ "MenuLayerHUD", ... ], ... } }
/// a page being an ordered list of layer class names (bottom first). Overlays are up over every
/// page from the start. Popups are opened by class name and need no page. A layer is made the
/// first time it is needed (its class is found by name among the loaded assemblies), with
/// Instance then Initialize, and there is one object per class.
///
/// A frame:
/// Update: (1) a StartMenu request is taken: the layers of the old page that the new page does
///   not have (all of them when force restarts the current page) start exiting; (2) ExitPage is
///   called on each exiting page layer and popup until it returns true (no Process meanwhile);
///   when no page layer is left exiting, the new page's layers that are not up get EnterPage, in
///   page order; a popup that finished exiting makes room for the next queued popup; (3) a tap
///   becomes MenuEvent (below); (4) Process on every layer that is up and not exiting: page
///   layers in page order, then popups in the order shown, then overlays.
/// LateUpdate: LateProcess on the same layers; then every layer that is up (exiting ones too)
///   has its animation players advanced by Time.deltaTime, then Animate and Render(deltaTime);
///   last MenuEvent is cleared, so an event nobody handled lives for one frame.
/// GetCurrentMenuName gives the page asked for from the moment StartMenu is called (the change
/// itself starts at the next Update); IsChangingMenu is true until its layers have all entered.
///
/// An exception in a layer's call is logged and the frame goes on, as the engine does for
/// behaviours (an ExitPage that throws counts as done).
///
/// Focus (MenuLayer.HasFocus): overlays always; the top popup shown (not exiting); the page
/// layers that are up and not exiting while no popup is shown. A popup that starts a page from its
/// own Process (the speed-up popup opening the store) stays open behind that page, without focus,
/// until another page starts.
///
/// Taps: touch 0 (MenuControllers: Input touches, or the left mouse button) in screen pixels is
/// mapped to view space (see SVGResource: x * VIEW_WIDTH / Screen.width,
/// (1 - y / Screen.height) * VIEW_HEIGHT). When it goes down, the button under it is found in the
/// layers with focus, topmost layer first (overlays, the top popup, page layers from the last),
/// and in a layer the last in view order: an element with an action number whose rect holds the
/// point, visible with all its parents, attached to the layer's view, and not inside an inactive
/// MenuOption. When the touch is released over that same button, MenuEvent is set to its action
/// number. While a touch is held, each option of a layer with focus that is under it has
/// m_HasFocus.
/// </summary>
public class MenuRoot : MonoBehaviour
{
	public const string PAGES_PATH = "Menus/Pages";

	private static MenuRoot s_Instance;

	private MenuVars m_MenuVars = new MenuVars();
	private MenuHierarchy m_Hierarchy = new MenuHierarchy();
	private TexturePageLoader m_TexturePages;
	private bool m_Visible = true;

	private Dictionary<string, List<string>> m_Pages = new Dictionary<string, List<string>>();
	private List<MenuLayer> m_Overlays = new List<MenuLayer>();

	private string m_CurrentPage = string.Empty;
	private string m_EnteredPage = string.Empty;
	private List<MenuLayer> m_PageLayers = new List<MenuLayer>();
	private List<MenuLayer> m_ExitingPageLayers = new List<MenuLayer>();
	private bool m_HasPageRequest = false;
	private bool m_RequestForce = false;
	private bool m_PageEnterPending = false;

	private List<MenuLayer> m_Popups = new List<MenuLayer>();
	private MenuLayer m_ProcessingLayer = null;
	private MenuLayer m_PopupBehindPage = null;
	private List<MenuLayer> m_ExitingPopups = new List<MenuLayer>();
	private List<string> m_PopupQueue = new List<string>();

	private MenuLayer m_PressedLayer = null;
	private SVGEntity m_PressedButton = null;

	public static MenuRoot Instance()
	{
		if (s_Instance == null)
		{
			GameObject root = new GameObject("MenuRoot");
			root.AddComponent<MenuRoot>();
		}
		return s_Instance;
	}

	void Awake()
	{
		s_Instance = this;
		m_TexturePages = gameObject.AddComponent<TexturePageLoader>();
		LoadPages();
	}

	private void LoadPages()
	{
		TextAsset asset = Resources.Load(PAGES_PATH, typeof(TextAsset)) as TextAsset;
		if (asset == null || string.IsNullOrEmpty(asset.text))
		{
			Jet.Debug.LogError("MenuRoot: no page definitions at Resources/" + PAGES_PATH + ".json");
			return;
		}

		JObject json = JObject.Parse(asset.text);
		JObject pages = json["Pages"] as JObject;
		if (pages != null)
		{
			foreach (KeyValuePair<string, JToken> page in pages)
			{
				List<string> layers = new List<string>();
				foreach (JToken layer in page.Value)
				{
					layers.Add(layer.ToString());
				}
				m_Pages[page.Key] = layers;
			}
		}

		JArray overlays = json["Overlays"] as JArray;
		if (overlays != null)
		{
			foreach (JToken name in overlays)
			{
				MenuLayer layer = m_Hierarchy.FindMenuLayer(name.ToString());
				if (layer != null)
				{
					Call(layer.EnterPage);
					m_Overlays.Add(layer);
				}
			}
		}
	}

	public MenuVars GetMenuVars()
	{
		return m_MenuVars;
	}

	public MenuHierarchy GetMenuHierarchy()
	{
		return m_Hierarchy;
	}

	/// <summary>The layer object of that class (made and set up on first use), or null if there is no such class.</summary>
	public MenuLayer GetMenuLayer(string className)
	{
		return m_Hierarchy.FindMenuLayer(className);
	}

	// ---- Pages ----

	/// <summary>
	/// Makes the named page current. When it already is, nothing happens unless force is true
	/// (Economy.cs:249 names the argument), which restarts it: its layers exit and enter again.
	/// </summary>
	public void StartMenu(string name, bool force = false)
	{
		if (name == null || !m_Pages.ContainsKey(name))
		{
			Jet.Debug.LogError("MenuRoot.StartMenu: no page named " + name);
			return;
		}
		if (name == m_CurrentPage && !force)
		{
			return;
		}
		m_PopupBehindPage = m_Popups.Contains(m_ProcessingLayer) ? m_ProcessingLayer : null;
		m_RequestForce = force;
		m_CurrentPage = name;
		m_HasPageRequest = true;
	}

	public string GetCurrentMenuName()
	{
		return m_CurrentPage;
	}

	public bool IsChangingMenu()
	{
		return m_HasPageRequest || m_PageEnterPending || m_ExitingPageLayers.Count > 0;
	}

	public bool IsVisible()
	{
		return m_Visible;
	}

	public bool IsIPadAspect()
	{
		return false;
	}

	public bool IsIPhone4Aspect()
	{
		return false;
	}

	// ---- Popups ----

	/// <summary>Shows the popup now if no popup is shown (or closing), else after those queued before it.</summary>
	public void QueuePopup(string className)
	{
		if (m_Popups.Count == 0 && m_PopupQueue.Count == 0)
		{
			ShowPopup(className);
		}
		else
		{
			m_PopupQueue.Add(className);
		}
	}

	/// <summary>Shows the popup now, over any popup shown; it takes the focus.</summary>
	public void ShowPopup(string className)
	{
		MenuLayer layer = m_Hierarchy.FindMenuLayer(className);
		if (layer == null)
		{
			return;
		}
		if (m_Popups.Contains(layer))
		{
			if (!m_ExitingPopups.Remove(layer))
			{
				return;
			}
			m_Popups.Remove(layer);
		}
		if (layer == m_PopupBehindPage)
		{
			m_PopupBehindPage = null;
		}
		m_Popups.Add(layer);
		Call(layer.EnterPage);
	}

	/// <summary>Closes the popup (ExitPage until it agrees), or drops it from the queue.</summary>
	public void RemovePopup(string className)
	{
		foreach (MenuLayer layer in m_Popups)
		{
			if (layer.GetType().Name == className && !m_ExitingPopups.Contains(layer))
			{
				if (layer == m_PopupBehindPage)
				{
					m_PopupBehindPage = null;
				}
				m_ExitingPopups.Add(layer);
				return;
			}
		}
		m_PopupQueue.Remove(className);
	}

	/// <summary>Whether a popup (of that class, or any with null) is shown; one still closing counts.</summary>
	public bool IsPopupShown(string className = null)
	{
		foreach (MenuLayer layer in m_Popups)
		{
			if (className == null || layer.GetType().Name == className)
			{
				return true;
			}
		}
		return false;
	}

	// ---- Focus ----

	internal bool LayerHasFocus(MenuLayer layer)
	{
		if (m_Overlays.Contains(layer))
		{
			return true;
		}
		MenuLayer topPopup = GetTopPopup();
		if (topPopup != null)
		{
			return layer == topPopup;
		}
		return m_PageLayers.Contains(layer) && !m_ExitingPageLayers.Contains(layer);
	}

	private MenuLayer GetTopPopup()
	{
		for (int i = m_Popups.Count - 1; i >= 0; i--)
		{
			if (!m_ExitingPopups.Contains(m_Popups[i]) && m_Popups[i] != m_PopupBehindPage)
			{
				return m_Popups[i];
			}
		}
		return null;
	}

	// ---- Textures and text ----

	public TexturePageLoader GetTexturePages()
	{
		return m_TexturePages;
	}

	/// <summary>
	/// Loads the named texture packs (Resources/TexturePages/&lt;pack&gt;) as the menus' texture
	/// pages, then starts the named page if there is one.
	/// </summary>
	public void TextureLoadTransition(string[] packs, string pageName)
	{
		List<string> paths = new List<string>();
		foreach (string pack in packs)
		{
			paths.Add("TexturePages/" + pack);
		}
		m_TexturePages.m_TexturePagePaths = paths.ToArray();
		m_TexturePages.LoadTexturePages();

		if (pageName != null && m_Pages.ContainsKey(pageName))
		{
			StartMenu(pageName);
		}
	}

	/// <summary>Looks every tagged text of every layer's view up in the dictionary again (after a language change).</summary>
	public void TouchAllSVG()
	{
		foreach (MenuLayer layer in m_Hierarchy.GetLayers())
		{
			if (layer.GetSVGResource() != null)
			{
				layer.GetSVGResource().ForEachEntity(entity =>
				{
					SVGText text = entity as SVGText;
					if (text != null)
					{
						text.Touch();
					}
				});
			}
		}
	}

	// ---- Frame ----

	void Update()
	{
		TakePageRequest();
		ProgressExits();
		DispatchTouch();

		foreach (MenuLayer layer in GetProcessedLayers())
		{
			m_ProcessingLayer = layer;
			Call(layer.Process);
		}
		m_ProcessingLayer = null;
	}

	void LateUpdate()
	{
		foreach (MenuLayer layer in GetProcessedLayers())
		{
			Call(layer.LateProcess);
		}

		float delta = Time.deltaTime;
		List<MenuLayer> up = new List<MenuLayer>(m_PageLayers);
		up.AddRange(m_Popups);
		up.AddRange(m_Overlays);
		foreach (MenuLayer layer in up)
		{
			layer.AdvanceAnimations(delta);
			Call(() => layer.Animate());
			Call(() => layer.Render(delta));
		}

		m_MenuVars.MenuEvent = (int)MenuEvent.MENU_NULL_EVENT;
	}

	private List<MenuLayer> GetProcessedLayers()
	{
		List<MenuLayer> layers = new List<MenuLayer>();
		foreach (MenuLayer layer in m_PageLayers)
		{
			if (!m_ExitingPageLayers.Contains(layer))
			{
				layers.Add(layer);
			}
		}
		foreach (MenuLayer layer in m_Popups)
		{
			if (!m_ExitingPopups.Contains(layer))
			{
				layers.Add(layer);
			}
		}
		layers.AddRange(m_Overlays);
		return layers;
	}

	private void TakePageRequest()
	{
		if (!m_HasPageRequest)
		{
			return;
		}
		m_HasPageRequest = false;

		List<string> target = m_Pages[m_CurrentPage];
		bool restart = m_RequestForce && m_CurrentPage == m_EnteredPage;
		foreach (MenuLayer layer in m_PageLayers)
		{
			if ((restart || !target.Contains(layer.GetType().Name)) && !m_ExitingPageLayers.Contains(layer))
			{
				m_ExitingPageLayers.Add(layer);
			}
		}
		m_RequestForce = false;
		m_PageEnterPending = true;
	}

	private void ProgressExits()
	{
		foreach (MenuLayer layer in m_ExitingPageLayers.ToArray())
		{
			if (Exit(layer))
			{
				layer.OnExited();
				m_ExitingPageLayers.Remove(layer);
				m_PageLayers.Remove(layer);
			}
		}

		if (m_PageEnterPending && m_ExitingPageLayers.Count == 0)
		{
			m_PageEnterPending = false;
			m_EnteredPage = m_CurrentPage;
			List<MenuLayer> layers = new List<MenuLayer>();
			foreach (string name in m_Pages[m_CurrentPage])
			{
				MenuLayer layer = m_Hierarchy.FindMenuLayer(name);
				if (layer == null || layers.Contains(layer))
				{
					continue;
				}
				layers.Add(layer);
			}
			List<MenuLayer> entering = layers.FindAll(layer => !m_PageLayers.Contains(layer));
			m_PageLayers = layers;
			foreach (MenuLayer layer in entering)
			{
				Call(layer.EnterPage);
			}
		}

		foreach (MenuLayer layer in m_ExitingPopups.ToArray())
		{
			if (Exit(layer))
			{
				layer.OnExited();
				m_ExitingPopups.Remove(layer);
				m_Popups.Remove(layer);
			}
		}

		if (m_Popups.Count == 0 && m_PopupQueue.Count > 0)
		{
			string next = m_PopupQueue[0];
			m_PopupQueue.RemoveAt(0);
			ShowPopup(next);
		}
	}

	private void DispatchTouch()
	{
		TouchData touch = MenuControllers.GetTouchData(0);
		Vector2 pos = MenuLayer.ScreenToView(touch.position);

		if (touch.touchThisFrame)
		{
			m_PressedButton = FindButton(pos, out m_PressedLayer);
		}
		else if (touch.releaseThisFrame)
		{
			if (m_PressedButton != null && LayerHasFocus(m_PressedLayer) && IsTappable(m_PressedLayer, m_PressedButton) &&
				m_PressedButton.HitTest(pos))
			{
				m_MenuVars.MenuEvent = m_PressedButton.m_Action;
			}
			m_PressedButton = null;
			m_PressedLayer = null;
		}

		foreach (MenuLayer layer in GetProcessedLayers())
		{
			bool focus = touch.touchDown && LayerHasFocus(layer);
			foreach (MenuOption option in layer.GetMenuOptionList())
			{
				SVGEntity entity = option.GetEntity();
				option.m_HasFocus = focus && option.IsActive() && entity != null && IsTappable(layer, entity) && entity.HitTest(pos);
			}
		}
	}

	private static bool Exit(MenuLayer layer)
	{
		try
		{
			return layer.ExitPage(eMenuAction.eAction_Select);
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogException(e);
			return true;
		}
	}

	internal static void Call(Action call)
	{
		try
		{
			call();
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogException(e);
		}
	}

	/// <summary>The topmost button under the view-space point in the layers with focus.</summary>
	private SVGEntity FindButton(Vector2 pos, out MenuLayer buttonLayer)
	{
		List<MenuLayer> layers = GetProcessedLayers();
		for (int i = layers.Count - 1; i >= 0; i--)
		{
			MenuLayer layer = layers[i];
			if (!LayerHasFocus(layer) || layer.GetSVGResource() == null)
			{
				continue;
			}
			SVGEntity hit = null;
			layer.GetSVGResource().ForEachEntity(entity =>
			{
				if (entity.m_Action != 0 && entity.HitTest(pos) && IsTappable(layer, entity))
				{
					hit = entity;
				}
			});
			if (hit != null)
			{
				buttonLayer = layer;
				return hit;
			}
		}
		buttonLayer = null;
		return null;
	}

	/// <summary>Visible with its parents, attached to the layer's view, not inside an inactive option.</summary>
	private static bool IsTappable(MenuLayer layer, SVGEntity entity)
	{
		SVGEntity root = layer.GetSVGResource().GetHierarchy().GetRoot();
		for (SVGEntity e = entity; e != null; e = e.Parent())
		{
			if (!e.IsVisible())
			{
				return false;
			}
			MenuOption option = e.m_Owner as MenuOption;
			if (option != null && !option.IsActive())
			{
				return false;
			}
			if (e == root)
			{
				return true;
			}
		}
		return false;
	}
}

namespace Jet.Menus
{
	/// <summary>The layer objects by class name; a layer is made (Instance, then Initialize) when first asked for.</summary>
	public class MenuHierarchy
	{
		private Dictionary<string, MenuLayer> m_Layers = new Dictionary<string, MenuLayer>();

		public MenuLayer FindMenuLayer(string className)
		{
			MenuLayer layer;
			if (className == null)
			{
				return null;
			}
			if (m_Layers.TryGetValue(className, out layer))
			{
				return layer;
			}

			Type type = TypeLookup.Find(className, typeof(MenuLayer));
			if (type == null)
			{
				Jet.Debug.LogError("MenuRoot: no layer class " + className);
				return null;
			}
			layer = (MenuLayer)Activator.CreateInstance(type);
			m_Layers[className] = layer;
			MenuRoot.Call(() => layer.Instance());
			MenuRoot.Call(() => layer.Initialize());
			return layer;
		}

		internal IEnumerable<MenuLayer> GetLayers()
		{
			return new List<MenuLayer>(m_Layers.Values);
		}
	}
}
