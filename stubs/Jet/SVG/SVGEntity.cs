// Stand-in for the Jet framework's SVGEntity: a named view element keeping visibility, opacity, colour, rect and action; nothing is drawn.
using System;
using UnityEngine;

namespace Jet.SVG
{
	/// <summary>
	/// An element of a view (see SVGResource for the file format). Its rect is centred on its
	/// world position, with its size scaled by its world scale; an element without a size takes
	/// the union of its children's rects. A non-zero action number makes it a button: a tap on it
	/// sets MenuRoot's MenuEvent to that number.
	/// </summary>
	public class SVGEntity : GeNode
	{
		internal string m_Name = string.Empty;
		internal int m_Action = 0;
		internal object m_Owner = null;

		protected bool m_Visible = true;
		protected float m_Opacity = 1.0f;
		protected Color m_Colour = Color.white;
		protected Vector2 m_Size = Vector2.zero;
		protected bool m_ShouldFlushText = false;
		protected bool m_ClipX = false;
		protected bool m_ClipY = false;

		public SVGEntity()
		{
		}

		internal string Name
		{
			get { return m_Name; }
		}

		public SVGEntity Parent()
		{
			return m_ParentNode as SVGEntity;
		}

		/// <summary>
		/// The first element named <paramref name="name"/> of the given type (or a type derived
		/// from it) in root's subtree, root included, depth first in document order; null if none.
		/// </summary>
		public SVGEntity Find(SVGEntity root, string name, Type type)
		{
			if (root == null)
			{
				return null;
			}
			if (root.m_Name == name && (type == null || type.IsInstanceOfType(root)))
			{
				return root;
			}
			foreach (GeNode child in root.m_Children)
			{
				SVGEntity found = Find(child as SVGEntity, name, type);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>The first element named <paramref name="name"/> of type T in this subtree.</summary>
		public T Find<T>(string name) where T : SVGEntity
		{
			return Find(this, name, typeof(T)) as T;
		}

		public void SetVisible(bool visible)
		{
			m_Visible = visible;
		}

		public bool IsVisible()
		{
			return m_Visible;
		}

		/// <summary>Visible, and every parent visible.</summary>
		internal bool IsVisibleInHierarchy()
		{
			for (SVGEntity e = this; e != null; e = e.Parent())
			{
				if (!e.m_Visible)
				{
					return false;
				}
			}
			return true;
		}

		public void SetOpacity(float opacity)
		{
			m_Opacity = opacity;
		}

		public float GetOpacity()
		{
			return m_Opacity;
		}

		public void SetColour(Color colour)
		{
			m_Colour = colour;
		}

		public Vector2 GetSize()
		{
			return m_Size;
		}

		public void SetSize(Vector2 size)
		{
			m_Size = size;
		}

		public void SetClipBox(bool clipX, bool clipY)
		{
			m_ClipX = clipX;
			m_ClipY = clipY;
		}

		public void SetShouldFlushText(bool flush)
		{
			m_ShouldFlushText = flush;
		}

		public bool GetShouldFlushText()
		{
			return m_ShouldFlushText;
		}

		/// <summary>
		/// The element's rect in view space. With no size of its own, the union of its children's
		/// rects; min = max = world position when there is none.
		/// </summary>
		public void GetBounds(out Vector2 min, out Vector2 max)
		{
			if (!GetRect(out min, out max))
			{
				min = GetWorldPosition();
				max = min;
			}
		}

		internal bool GetRect(out Vector2 min, out Vector2 max)
		{
			if (m_Size.x != 0.0f || m_Size.y != 0.0f)
			{
				Vector2 centre = GetWorldPosition();
				Vector2 scale = GetWorldScale();
				Vector2 half = new Vector2(Mathf.Abs(m_Size.x * scale.x) * 0.5f, Mathf.Abs(m_Size.y * scale.y) * 0.5f);
				min = centre - half;
				max = centre + half;
				return true;
			}

			bool any = false;
			min = Vector2.zero;
			max = Vector2.zero;
			foreach (GeNode node in m_Children)
			{
				SVGEntity child = node as SVGEntity;
				Vector2 cMin, cMax;
				if (child != null && child.GetRect(out cMin, out cMax))
				{
					min = any ? Vector2.Min(min, cMin) : cMin;
					max = any ? Vector2.Max(max, cMax) : cMax;
					any = true;
				}
			}
			return any;
		}

		/// <summary>True when the view-space point lies in the element's rect (see GetBounds).</summary>
		public bool HitTest(Vector2 point)
		{
			Vector2 min, max;
			if (!GetRect(out min, out max))
			{
				return false;
			}
			return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y;
		}

		/// <summary>Copies the element's own state (not its children or parent) from another.</summary>
		protected void CopyFrom(SVGEntity other)
		{
			m_Name = other.m_Name;
			m_Action = other.m_Action;
			m_Position = other.m_Position;
			m_Scale = other.m_Scale;
			m_Rotation = other.m_Rotation;
			m_Visible = other.m_Visible;
			m_Opacity = other.m_Opacity;
			m_Colour = other.m_Colour;
			m_Size = other.m_Size;
			m_ShouldFlushText = other.m_ShouldFlushText;
			m_ClipX = other.m_ClipX;
			m_ClipY = other.m_ClipY;
		}
	}
}
