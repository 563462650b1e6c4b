// Stand-in for the Jet framework's MenuLayer: the base of every screen layer, with its view, options, scroll panels and animation players.
using System;
using System.Collections.Generic;
using System.Xml;
using Jet.SVG;
using UnityEngine;

namespace Jet.Menus
{
	/// <summary>
	/// A layer is a plain class made by MenuRoot from its class name. MenuRoot calls Instance and
	/// Initialize once, EnterPage when it comes up, every frame while up Process (not while
	/// exiting), LateProcess, Animate and Render, and when it goes ExitPage every frame until that
	/// returns true (see MenuRoot).
	/// Instance loads the view Resources/SVG/&lt;class name&gt;.svg (SVGResource) and makes the
	/// layer's MenuOptions (m_MenuOptions: its buttons and scroll-panel rows, in view order) and
	/// scroll panels. The layer's own player (GetAnimationPlayer, the view's player "main") plays
	/// "In" on EnterPage if the view has it; ExitPage plays the out animation (SetOutAnimation,
	/// default "Out", looked up in the main player, then the sub players in index order) once and
	/// returns true when it has finished, or at once when no player has it.
	/// View space (GetSVGPos, positions, rects): see SVGResource; m_TopY and m_BotY are its top
	/// and bottom edges.
	/// </summary>
	public class MenuLayer
	{
		public static float m_TopY = 0.0f;
		public static float m_BotY = SVGResource.VIEW_HEIGHT;

		protected List<MenuOption> m_MenuOptions = new List<MenuOption>();

		private SVGResource m_SVGResource;
		private List<MenuScrollPanel> m_ScrollPanels = new List<MenuScrollPanel>();
		private string m_OutAnimation = "Out";
		private bool m_ExitStarted = false;
		private SVGSubAnimationPlayer m_ExitPlayer = null;
		private bool m_FlushText = false;


		public MenuLayer()
		{
		}

		public virtual bool Instance()
		{
			m_SVGResource = new SVGResource(GetType().Name);
			m_MenuOptions.Clear();
			m_ScrollPanels.Clear();

			foreach (KeyValuePair<SVGEntity, XmlElement> pair in m_SVGResource.GetElements())
			{
				XmlElement element = pair.Value;
				if (IsInScrollPanel(element))
				{
					continue;
				}
				if (element.Name == "scrollpanel")
				{
					MenuScrollPanel panel = new MenuScrollPanel(this, m_SVGResource, pair.Key, element);
					m_ScrollPanels.Add(panel);
					m_MenuOptions.AddRange(panel.GetRows());
				}
				else if (pair.Key.m_Action != 0 || element.HasAttribute("option"))
				{
					Type optionType = TypeLookup.Find(element.GetAttribute("option"), typeof(MenuOption)) ?? typeof(MenuOption);
					MenuOption option = (MenuOption)Activator.CreateInstance(optionType);
					option.SetMenuData(this, m_SVGResource, element);
					m_MenuOptions.Add(option);
				}
			}
			return m_SVGResource.IsLoaded();
		}

		public virtual bool Initialize()
		{
			return true;
		}

		public virtual void EnterPage()
		{
			m_ExitStarted = false;
			m_ExitPlayer = null;
			foreach (MenuOption option in m_MenuOptions)
			{
				option.m_HasFocus = false;
			}
			SVGSubAnimationPlayer main = GetAnimationPlayer();
			if (main.HasSequence("In"))
			{
				main.PlaySequence("In");
			}
		}

		public virtual bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
		{
			if (!m_ExitStarted)
			{
				m_ExitStarted = true;
				m_ExitPlayer = m_SVGResource.FindPlayerWithSequence(m_OutAnimation);
				if (m_ExitPlayer != null)
				{
					m_ExitPlayer.PlaySequence(m_OutAnimation);
				}
			}
			return m_ExitPlayer == null || m_ExitPlayer.Finished();
		}

		/// <summary>Scrolls the scroll panels (with focus) and runs every option's Process.</summary>
		public virtual void Process()
		{
			if (HasFocus())
			{
				foreach (MenuScrollPanel panel in m_ScrollPanels)
				{
					panel.Process();
				}
			}
			foreach (MenuOption option in m_MenuOptions.ToArray())
			{
				option.Process();
			}
		}

		public virtual void LateProcess()
		{
		}

		/// <summary>True while one of the layer's players is playing.</summary>
		public virtual bool Animate()
		{
			if (m_SVGResource == null)
			{
				return false;
			}
			foreach (SVGSubAnimationPlayer player in m_SVGResource.GetPlayers())
			{
				if (!player.Finished())
				{
					return true;
				}
			}
			return false;
		}

		public virtual void Render(float delta)
		{
		}

		/// <summary>See MenuRoot: the layers of the current page while no popup is shown, the top popup, the overlays.</summary>
		public bool HasFocus()
		{
			return MenuRoot.Instance().LayerHasFocus(this);
		}

		public bool HasAMenuOptionGotFocus()
		{
			foreach (MenuOption option in m_MenuOptions)
			{
				if (option.m_HasFocus)
				{
					return true;
				}
			}
			return false;
		}

		public SVGResource GetSVGResource()
		{
			return m_SVGResource;
		}

		public MenuScrollPanel FindScrollPanel(string name)
		{
			foreach (MenuScrollPanel panel in m_ScrollPanels)
			{
				if (panel.GetEntity().Name == name)
				{
					return panel;
				}
			}
			return null;
		}

		/// <summary>The view's player of that index (an empty one when the view declares none).</summary>
		public SVGSubAnimationPlayer GetSubAnimationPlayer(int index)
		{
			return m_SVGResource.GetPlayer(index.ToString());
		}

		/// <summary>The layer's own player (the view's player "main").</summary>
		public SVGSubAnimationPlayer GetAnimationPlayer()
		{
			return m_SVGResource.GetPlayer(SVGResource.MAIN_PLAYER);
		}

		/// <summary>Plays a sequence of the layer's own player.</summary>
		public void PlaySequence(string name)
		{
			GetAnimationPlayer().PlaySequence(name);
		}

		public void SetOutAnimation(string name)
		{
			m_OutAnimation = name;
		}

		public void SetShouldFlushText(bool flush)
		{
			m_FlushText = flush;
		}

		public bool GetShouldFlushText()
		{
			return m_FlushText;
		}

		/// <summary>
		/// The position of touch <paramref name="touchIndex"/> (kept after release) in view space;
		/// clamped to the view unless <paramref name="clampToView"/> is false.
		/// </summary>
		public Vector2 GetSVGPos(int touchIndex = 0, bool clampToView = true)
		{
			Vector2 pos = ScreenToView(MenuControllers.GetTouchData(touchIndex).position);
			if (clampToView)
			{
				pos.x = Mathf.Clamp(pos.x, 0.0f, SVGResource.VIEW_WIDTH);
				pos.y = Mathf.Clamp(pos.y, 0.0f, SVGResource.VIEW_HEIGHT);
			}
			return pos;
		}

		/// <summary>View space to screen space as fractions of the screen (0..1, origin bottom left), z 0.</summary>
		public Vector3 SVGSpaceToScreenSpace(Vector2 svgPos)
		{
			return new Vector3(svgPos.x / SVGResource.VIEW_WIDTH, 1.0f - svgPos.y / SVGResource.VIEW_HEIGHT, 0.0f);
		}

		/// <summary>A world point through the camera (WorldToScreenPoint) to view space.</summary>
		public Vector2 WorldSpaceToSVGSpace(Vector3 worldPos, Camera camera)
		{
			return ScreenToView(camera.WorldToScreenPoint(worldPos));
		}

		/// <summary>Screen pixels (origin bottom left) to view space (origin top left, y down).</summary>
		internal static Vector2 ScreenToView(Vector3 screenPos)
		{
			return new Vector2(screenPos.x / Screen.width * SVGResource.VIEW_WIDTH,
				(1.0f - screenPos.y / Screen.height) * SVGResource.VIEW_HEIGHT);
		}

		internal List<MenuOption> GetMenuOptionList()
		{
			return m_MenuOptions;
		}

		internal void AdvanceAnimations(float seconds)
		{
			if (m_SVGResource == null)
			{
				return;
			}
			foreach (SVGSubAnimationPlayer player in new List<SVGSubAnimationPlayer>(m_SVGResource.GetPlayers()))
			{
				player.Advance(seconds);
			}
		}

		internal void OnExited()
		{
			m_ExitStarted = false;
			m_ExitPlayer = null;
			foreach (MenuOption option in m_MenuOptions)
			{
				option.m_HasFocus = false;
			}
		}

		private static bool IsInScrollPanel(XmlElement element)
		{
			for (XmlNode node = element.ParentNode; node != null; node = node.ParentNode)
			{
				if (node.Name == "scrollpanel")
				{
					return true;
				}
			}
			return false;
		}
	}
}
