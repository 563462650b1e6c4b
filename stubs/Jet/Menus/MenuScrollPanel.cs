// Stand-in for the Jet framework's MenuScrollPanel: a fixed set of rows from the view showing a window onto a longer (virtual) list.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Jet.SVG;
using UnityEngine;

namespace Jet.Menus
{
	/// <summary>
	/// Made by MenuLayer for each scrollpanel element of its view: one MenuOption per child element
	/// (a row), of the class named by the panel's option attribute. The panel shows virtual items
	/// GetVirtualIndex(0) .. GetVirtualIndex(rows - 1): slot i shows item first + i, and
	/// RefreshItems calls Refresh(first + i) on each row. Dragging a touch that went down on the
	/// panel moves the window by one item per spacing length along the spacing direction (within
	/// 0 .. virtual size - rows); SetVelocity moves it likewise, slowing down each frame.
	/// </summary>
	public class MenuScrollPanel
	{
		private const float VELOCITY_DAMPING = 0.9f;

		private SVGEntity m_Entity;
		private List<MenuOption> m_Rows = new List<MenuOption>();
		private Vector2 m_Spacing = Vector2.zero;

		private int m_VirtualSize = 0;
		private float m_ScrollPos = 0.0f;
		private int m_FirstIndex = 0;
		private Vector3 m_Velocity = Vector3.zero;
		private bool m_ProcessEnabled = true;

		private bool m_Dragging = false;
		private Vector2 m_DragStart = Vector2.zero;
		private float m_DragStartPos = 0.0f;

		internal MenuScrollPanel(MenuLayer layer, SVGResource svg, SVGEntity entity, XmlElement element)
		{
			m_Entity = entity;

			string[] spacing = element.GetAttribute("spacing").Split(',');
			float x, y;
			if (spacing.Length == 2 &&
				float.TryParse(spacing[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) &&
				float.TryParse(spacing[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
			{
				m_Spacing = new Vector2(x, y);
			}

			Type rowType = TypeLookup.Find(element.GetAttribute("option"), typeof(MenuOption)) ?? typeof(MenuOption);
			foreach (XmlNode node in element.ChildNodes)
			{
				XmlElement rowElement = node as XmlElement;
				if (rowElement == null)
				{
					continue;
				}
				MenuOption row = (MenuOption)Activator.CreateInstance(rowType);
				row.SetMenuData(layer, svg, rowElement);
				m_Rows.Add(row);
			}
		}

		internal SVGEntity GetEntity()
		{
			return m_Entity;
		}

		internal List<MenuOption> GetRows()
		{
			return m_Rows;
		}

		/// <summary>The rows that are of type T, in row order.</summary>
		public List<T> GetMenuOptions<T>() where T : MenuOption
		{
			List<T> rows = new List<T>();
			foreach (MenuOption row in m_Rows)
			{
				T typed = row as T;
				if (typed != null)
				{
					rows.Add(typed);
				}
			}
			return rows;
		}

		public MenuOption GetMenuOption(int index)
		{
			return m_Rows[index];
		}

		public int GetNumMenuOptions()
		{
			return m_Rows.Count;
		}

		public void SetVirtualSize(int size)
		{
			m_VirtualSize = Mathf.Max(0, size);
			ClampScroll();
		}

		/// <summary>The virtual item shown in the given row slot.</summary>
		public int GetVirtualIndex(int slot)
		{
			return m_FirstIndex + slot;
		}

		/// <summary>Back to the first item, stopped.</summary>
		public void Reset()
		{
			m_ScrollPos = 0.0f;
			m_FirstIndex = 0;
			m_Velocity = Vector3.zero;
			m_Dragging = false;
		}

		public void RefreshItems()
		{
			for (int i = 0; i < m_Rows.Count; i++)
			{
				// Rows holding data are shown and the others hidden, before each row refreshes itself.
				m_Rows[i].GetEntity().SetVisible(GetVirtualIndex(i) < m_VirtualSize);
				m_Rows[i].Refresh(GetVirtualIndex(i));
			}
		}

		/// <summary>View units per second.</summary>
		public void SetVelocity(Vector3 velocity)
		{
			m_Velocity = velocity;
		}

		public void SetProcessEnabled(bool enabled)
		{
			m_ProcessEnabled = enabled;
			if (!enabled)
			{
				m_Dragging = false;
			}
		}

		public Vector2 GetSpacing()
		{
			return m_Spacing;
		}

		/// <summary>Scrolling, each frame its layer processes with focus.</summary>
		internal void Process()
		{
			float step = m_Spacing.magnitude;
			if (!m_ProcessEnabled || step <= 0.0f || !m_Entity.IsVisibleInHierarchy())
			{
				m_Dragging = false;
				return;
			}
			Vector2 axis = m_Spacing / step;

			TouchData touch = MenuControllers.GetTouchData(0);
			Vector2 pos = MenuLayer.ScreenToView(touch.position);
			if (touch.touchThisFrame && m_Entity.HitTest(pos))
			{
				m_Dragging = true;
				m_DragStart = pos;
				m_DragStartPos = m_ScrollPos;
				m_Velocity = Vector3.zero;
			}
			else if (m_Dragging && touch.touchDown)
			{
				m_ScrollPos = m_DragStartPos - Vector2.Dot(pos - m_DragStart, axis) / step;
			}
			else
			{
				m_Dragging = false;
				Vector2 velocity = new Vector2(m_Velocity.x, m_Velocity.y);
				m_ScrollPos -= Vector2.Dot(velocity, axis) / step * Time.deltaTime;
				m_Velocity *= VELOCITY_DAMPING;
			}

			int first = m_FirstIndex;
			ClampScroll();
			if (m_FirstIndex != first)
			{
				RefreshItems();
			}
		}

		private void ClampScroll()
		{
			float max = Mathf.Max(0, m_VirtualSize - m_Rows.Count);
			m_ScrollPos = Mathf.Clamp(m_ScrollPos, 0.0f, max);
			m_FirstIndex = Mathf.RoundToInt(m_ScrollPos);
		}
	}
}
