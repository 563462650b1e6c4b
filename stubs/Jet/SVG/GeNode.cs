// Stand-in for the Jet framework's GeNode: a node of a view's scene graph (parent, children, local position, scale, rotation).
using System.Collections.Generic;
using UnityEngine;

namespace Jet.SVG
{
	/// <summary>
	/// Positions are in view space (see SVGResource): x right, y down. A node's world position is
	/// its parent's world position plus its local position scaled by the parent's world scale;
	/// rotation is kept but moves nothing (nothing is drawn).
	/// </summary>
	public class GeNode
	{
		protected GeNode m_ParentNode;
		protected List<GeNode> m_Children = new List<GeNode>();

		protected Vector2 m_Position = Vector2.zero;
		protected Vector4 m_Scale = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
		protected float m_Rotation = 0.0f;

		public void AddChild(GeNode child)
		{
			if (child == null || child == this)
			{
				return;
			}
			if (child.m_ParentNode != null)
			{
				child.m_ParentNode.RemoveChild(child);
			}
			child.m_ParentNode = this;
			m_Children.Add(child);
		}

		public void RemoveChild(GeNode child)
		{
			if (child != null && m_Children.Remove(child))
			{
				child.m_ParentNode = null;
			}
		}

		internal List<GeNode> GetChildren()
		{
			return m_Children;
		}

		public void SetScale(float scale)
		{
			m_Scale = new Vector4(scale, scale, 1.0f, 1.0f);
		}

		public void SetScale(Vector4 scale)
		{
			m_Scale = scale;
		}

		public Vector4 GetScale()
		{
			return m_Scale;
		}

		/// <summary>Radians.</summary>
		public void SetRotation(float radians)
		{
			m_Rotation = radians;
		}

		public void SetPosition(Vector2 position)
		{
			m_Position = position;
		}

		public void SetPos(Vector2 position)
		{
			m_Position = position;
		}

		public void SetPositionX(float x)
		{
			m_Position.x = x;
		}

		public void SetPositionY(float y)
		{
			m_Position.y = y;
		}

		/// <summary>Local position (relative to the parent).</summary>
		public Vector2 GetPosition()
		{
			return m_Position;
		}

		/// <summary>Position in view space.</summary>
		public Vector2 GetWorldPosition()
		{
			if (m_ParentNode == null)
			{
				return m_Position;
			}
			Vector2 parentScale = m_ParentNode.GetWorldScale();
			return m_ParentNode.GetWorldPosition() + new Vector2(m_Position.x * parentScale.x, m_Position.y * parentScale.y);
		}

		internal Vector2 GetWorldScale()
		{
			Vector2 own = new Vector2(m_Scale.x, m_Scale.y);
			if (m_ParentNode == null)
			{
				return own;
			}
			Vector2 parentScale = m_ParentNode.GetWorldScale();
			return new Vector2(own.x * parentScale.x, own.y * parentScale.y);
		}
	}
}
