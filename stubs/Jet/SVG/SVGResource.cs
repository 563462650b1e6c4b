// Stand-in for the Jet framework's SVGResource: a layer's view, read from a plain SVG/XML file in Resources/SVG.
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

namespace Jet.SVG
{
	/// <summary>
	/// View file format: Resources/SVG/&lt;LayerClassName&gt;.svg, loaded with
	/// Resources.Load("SVG/&lt;name&gt;") as a TextAsset. Plain XML:
	/// <code>
	/// &lt;svg&gt;                                     root element (its own attributes are not read)
	///   &lt;g id="Root"&gt;                             group      -> SVGEntity (so is any other element name)
	///     &lt;text id="VAR:Coins" x="600" y="60" width="200" height="40"&gt;0&lt;/text&gt;   -> SVGText, inner text shown
	///     &lt;text id="Label" tag="StartRepair"/&gt;   text shown through the dictionary (SetTextTag)
	///     &lt;image id="Flag" href="SVG/PNG/Flag"/&gt;  -> SVGImage, href = texture path
	///     &lt;rect id="XPProgress" width="300" height="20"/&gt;   panel -> SVGPanel
	///     &lt;donut id="Timer"/&gt;                   -> SVGDonut
	///     &lt;g id="RepairButton" action="902" x="1024" y="900" width="300" height="100"/&gt;   a button
	///     &lt;scrollpanel id="Scroll_Null" option="MenuOptionAchievementItem" spacing="0,200"&gt;
	///       &lt;g name="Row0" x="1024" y="400"&gt; ... the row's elements ... &lt;/g&gt;   one row per child
	///       &lt;g name="Row1" x="1024" y="600"&gt; ... &lt;/g&gt;
	///     &lt;/scrollpanel&gt;
	///   &lt;/g&gt;
	///   &lt;player index="0"&gt;&lt;sequence name="Open" frames="10"/&gt;&lt;/player&gt;   GetSubAnimationPlayer(0)
	///   &lt;player index="main"&gt;&lt;sequence name="In" frames="8"/&gt;&lt;/player&gt; the layer's own player
	/// &lt;/svg&gt;
	/// </code>
	/// Element attributes, all optional:
	/// - id: the name code looks the element up by (name is read when there is no id; rows of a
	///   scroll panel use name, which their MenuOption class reads from the row's XmlElement);
	///   names need not be unique: Find gives the first in document order of the searched subtree.
	/// - x, y: the element's centre relative to its parent's centre (default 0, 0).
	/// - width, height: the size of its rect, centred on it, used by HitTest, GetBounds and for
	///   taps (default 0: a group then covers its children's rects).
	/// - scale (default 1), visible="false", opacity (default 1).
	/// - action: a button; a tap on it sets MenuRoot's MenuEvent to that number.
	/// - option: on a button, the MenuOption class made for it (default MenuOption); on a
	///   scrollpanel, the MenuOption class of its rows.
	/// - spacing: on a scrollpanel, "x,y" between rows (GetSpacing).
	/// Players hold named sequences with a frame count, run at 30 frames per second.
	/// View space: VIEW_WIDTH x VIEW_HEIGHT units, origin at the top left, y down; it is stretched
	/// over the screen, so view (0, 0) is screen pixel (0, Screen.height) and view
	/// (VIEW_WIDTH, VIEW_HEIGHT) is screen pixel (Screen.width, 0). An element that code places at
	/// a view position (SetPosition(GetSVGPos()), WorldSpaceToSVGSpace) needs its parents at 0, 0,
	/// as the shipped views have them.
	/// </summary>
	public class SVGResource
	{
		public const float VIEW_WIDTH = 2048.0f;
		public const float VIEW_HEIGHT = 1536.0f;

		public const string MAIN_PLAYER = "main";

		/// <summary>The root node of a view.</summary>
		public class SVGHierarchy
		{
			private SVGEntity m_Root;

			internal SVGHierarchy(SVGEntity root)
			{
				m_Root = root;
			}

			public SVGEntity GetRoot()
			{
				return m_Root;
			}
		}

		private string m_Name;
		private bool m_Loaded = false;
		private SVGHierarchy m_Hierarchy;
		private Dictionary<string, SVGSubAnimationPlayer> m_Players = new Dictionary<string, SVGSubAnimationPlayer>();
		private List<KeyValuePair<SVGEntity, XmlElement>> m_Elements = new List<KeyValuePair<SVGEntity, XmlElement>>();

		/// <summary>Loads Resources/SVG/&lt;name&gt;; a missing or unreadable view gives an empty one and an error in the log.</summary>
		public SVGResource(string name)
		{
			m_Name = name;
			SVGEntity root = new SVGEntity();
			root.m_Name = name;
			m_Hierarchy = new SVGHierarchy(root);

			TextAsset asset = Resources.Load("SVG/" + name, typeof(TextAsset)) as TextAsset;
			string text = asset != null ? asset.text : null;
			if (string.IsNullOrEmpty(text))
			{
				Jet.Debug.LogError("SVGResource: no view SVG/" + name);
				return;
			}

			XmlDocument doc = new XmlDocument();
			try
			{
				doc.LoadXml(text);
			}
			catch (XmlException e)
			{
				Jet.Debug.LogError("SVGResource: SVG/" + name + " is not valid XML: " + e.Message);
				return;
			}

			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				XmlElement element = node as XmlElement;
				if (element == null)
				{
					continue;
				}
				if (element.Name == "player")
				{
					ReadPlayer(element);
				}
				else
				{
					ReadElement(element, root);
				}
			}
			m_Loaded = true;
		}

		public string GetName()
		{
			return m_Name;
		}

		public bool IsLoaded()
		{
			return m_Loaded;
		}

		public SVGHierarchy GetHierarchy()
		{
			return m_Hierarchy;
		}

		public SVGEntity Find(string name)
		{
			SVGEntity root = m_Hierarchy.GetRoot();
			return root.Find(root, name, typeof(SVGEntity));
		}

		public SVGText FindText(string name)
		{
			SVGEntity root = m_Hierarchy.GetRoot();
			return root.Find(root, name, typeof(SVGText)) as SVGText;
		}

		public SVGImage FindImage(string name)
		{
			SVGEntity root = m_Hierarchy.GetRoot();
			return root.Find(root, name, typeof(SVGImage)) as SVGImage;
		}

		/// <summary>The player of that index ("main" for the layer's own); an empty player when the view has none.</summary>
		internal SVGSubAnimationPlayer GetPlayer(string index)
		{
			SVGSubAnimationPlayer player;
			if (!m_Players.TryGetValue(index, out player))
			{
				player = new SVGSubAnimationPlayer(m_Name + "/" + index);
				m_Players[index] = player;
			}
			return player;
		}

		internal IEnumerable<SVGSubAnimationPlayer> GetPlayers()
		{
			return m_Players.Values;
		}

		/// <summary>The main player if it has the sequence, else the first numbered player that has it, else null.</summary>
		internal SVGSubAnimationPlayer FindPlayerWithSequence(string sequence)
		{
			SVGSubAnimationPlayer found = null;
			int foundIndex = int.MaxValue;
			foreach (KeyValuePair<string, SVGSubAnimationPlayer> pair in m_Players)
			{
				if (!pair.Value.HasSequence(sequence))
				{
					continue;
				}
				if (pair.Key == MAIN_PLAYER)
				{
					return pair.Value;
				}
				int index;
				if (int.TryParse(pair.Key, out index) && index < foundIndex)
				{
					found = pair.Value;
					foundIndex = index;
				}
			}
			return found;
		}

		/// <summary>Every element read from the file with its XmlElement, in document order.</summary>
		internal List<KeyValuePair<SVGEntity, XmlElement>> GetElements()
		{
			return m_Elements;
		}

		/// <summary>Every element now in the hierarchy, depth first.</summary>
		internal void ForEachEntity(System.Action<SVGEntity> action)
		{
			Visit(m_Hierarchy.GetRoot(), action);
		}

		private static void Visit(SVGEntity entity, System.Action<SVGEntity> action)
		{
			if (entity == null)
			{
				return;
			}
			action(entity);
			foreach (GeNode child in entity.GetChildren().ToArray())
			{
				Visit(child as SVGEntity, action);
			}
		}

		private void ReadPlayer(XmlElement element)
		{
			string index = element.GetAttribute("index");
			if (index.Length == 0)
			{
				index = MAIN_PLAYER;
			}
			SVGSubAnimationPlayer player = GetPlayer(index);
			foreach (XmlNode node in element.ChildNodes)
			{
				XmlElement sequence = node as XmlElement;
				if (sequence != null && sequence.Name == "sequence")
				{
					player.AddSequence(sequence.GetAttribute("name"), (int)ReadFloat(sequence, "frames", 0.0f));
				}
			}
		}

		private void ReadElement(XmlElement element, SVGEntity parent)
		{
			SVGEntity entity;
			switch (element.Name)
			{
				case "text":
				{
					SVGText text = new SVGText();
					if (element.HasAttribute("tag"))
					{
						text.SetTextTag(element.GetAttribute("tag"));
					}
					else
					{
						text.SetText(element.InnerText.Trim());
					}
					entity = text;
					break;
				}
				case "image":
				{
					SVGImage image = new SVGImage();
					if (element.HasAttribute("href"))
					{
						image.SetTextureFromPath(element.GetAttribute("href"));
					}
					entity = image;
					break;
				}
				case "rect":
					entity = new SVGPanel();
					break;
				case "donut":
					entity = new SVGDonut();
					break;
				default:
					entity = new SVGEntity();
					break;
			}

			string name = element.GetAttribute("id");
			entity.m_Name = name.Length > 0 ? name : element.GetAttribute("name");
			entity.SetPosition(new Vector2(ReadFloat(element, "x", 0.0f), ReadFloat(element, "y", 0.0f)));
			entity.SetSize(new Vector2(ReadFloat(element, "width", 0.0f), ReadFloat(element, "height", 0.0f)));
			entity.SetScale(ReadFloat(element, "scale", 1.0f));
			entity.SetOpacity(ReadFloat(element, "opacity", 1.0f));
			entity.SetVisible(element.GetAttribute("visible") != "false");
			entity.m_Action = (int)ReadFloat(element, "action", 0.0f);

			parent.AddChild(entity);
			m_Elements.Add(new KeyValuePair<SVGEntity, XmlElement>(entity, element));

			if (element.Name == "text")
			{
				return;
			}
			foreach (XmlNode node in element.ChildNodes)
			{
				XmlElement child = node as XmlElement;
				if (child != null)
				{
					ReadElement(child, entity);
				}
			}
		}

		internal static float ReadFloat(XmlElement element, string attribute, float fallback)
		{
			float value;
			if (element.HasAttribute(attribute) &&
				float.TryParse(element.GetAttribute(attribute), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				return value;
			}
			return fallback;
		}
	}
}
