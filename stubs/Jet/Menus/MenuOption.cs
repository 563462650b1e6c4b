// Stand-in for the Jet framework's MenuOption: a button or scroll-panel row of a layer, made from its element in the layer's view.
using System.Collections.Generic;
using System.Xml;
using Jet.SVG;

namespace Jet.Menus
{
	/// <summary>
	/// MenuLayer makes one for each element of its view with an action number (or an option
	/// attribute) outside scroll panels, and MenuScrollPanel one per row, of the class the view
	/// names. m_SVGEntity is the option's own element. m_HasFocus is true while a touch is held
	/// over the option (its layer having focus); an inactive option (SetActive(false)) gets no
	/// focus and its buttons raise no MenuEvent. Process is called every frame the layer processes.
	/// </summary>
	public class MenuOption
	{
		protected SVGEntity m_SVGEntity;
		public bool m_HasFocus = false;

		private string m_OptionName = string.Empty;
		private bool m_IsActive = true;

		public MenuOption()
		{
		}

		public virtual void SetMenuData(MenuLayer layer, SVGResource svg, XmlElement element)
		{
			string name = element.GetAttribute("id");
			m_OptionName = name.Length > 0 ? name : element.GetAttribute("name");

			foreach (KeyValuePair<SVGEntity, XmlElement> pair in svg.GetElements())
			{
				if (pair.Value == element)
				{
					m_SVGEntity = pair.Key;
					m_SVGEntity.m_Owner = this;
					break;
				}
			}
		}

		/// <summary>Called by MenuScrollPanel.RefreshItems with the data index this row now shows.</summary>
		public virtual void Refresh(int index)
		{
		}

		public virtual void Process()
		{
		}

		public string GetName()
		{
			return m_OptionName;
		}

		public void SetActive(bool active)
		{
			m_IsActive = active;
			if (!active)
			{
				m_HasFocus = false;
			}
		}

		public bool IsActive()
		{
			return m_IsActive;
		}

		internal SVGEntity GetEntity()
		{
			return m_SVGEntity;
		}
	}
}
