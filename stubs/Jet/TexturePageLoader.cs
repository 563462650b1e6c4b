// Stand-in for the Jet framework's TexturePageLoader: texture pages (atlases) and the UV rectangle of each named image on them.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// m_TexturePagePaths lists the pages as Resources paths (set in a prefab description). A page's
/// material and texture are Resources.Load placeholders (art is never shipped); its image list is
/// an optional text file at the same path (e.g. Resources/TexturePages/Decals.txt), one image per
/// line: "Name&lt;TAB&gt;uMin vMin uMax vMax" (numbers 0..1). With no paths, LoadTexturePages loads the
/// one page DEFAULT_PAGE_PATH. GetTextureMapping gives null for a name no loaded page lists.
/// </summary>
public class TexturePageLoader : MonoBehaviour
{
	public class TexturePage
	{
		public string m_Name;
		public Material m_Material;
		public Texture2D m_Texture;
	}

	public class TextureMapping
	{
		public string m_Name;
		/// <summary>uMin, vMin, uMax, vMax.</summary>
		public Vector4 m_UVRange;
		public TexturePage m_TexturePageRef;
	}

	public const string DEFAULT_PAGE_PATH = "TexturePages/Default";

	public string[] m_TexturePagePaths = new string[0];

	private List<TexturePage> m_Pages = new List<TexturePage>();
	private Dictionary<string, TextureMapping> m_Mappings = new Dictionary<string, TextureMapping>();

	public bool AreAnyTexturePagesLoaded()
	{
		return m_Pages.Count > 0;
	}

	public void LoadTexturePages()
	{
		m_Pages.Clear();
		m_Mappings.Clear();

		string[] paths = m_TexturePagePaths;
		if (paths == null || paths.Length == 0)
		{
			paths = new string[] { DEFAULT_PAGE_PATH };
		}

		foreach (string path in paths)
		{
			TexturePage page = new TexturePage();
			page.m_Name = path;
			page.m_Material = Resources.Load(path, typeof(Material)) as Material;
			page.m_Texture = Resources.Load(path, typeof(Texture2D)) as Texture2D;
			if (page.m_Material != null)
			{
				page.m_Material.mainTexture = page.m_Texture;
			}
			m_Pages.Add(page);

			TextAsset list = Resources.Load(path, typeof(TextAsset)) as TextAsset;
			if (list != null && !string.IsNullOrEmpty(list.text))
			{
				ReadImageList(page, list.text);
			}
		}
	}

	public TexturePage GetFirstTexturePage()
	{
		return m_Pages.Count > 0 ? m_Pages[0] : null;
	}

	public TextureMapping GetTextureMapping(string imageName)
	{
		TextureMapping mapping;
		if (imageName != null && m_Mappings.TryGetValue(imageName, out mapping))
		{
			return mapping;
		}
		return null;
	}

	private void ReadImageList(TexturePage page, string text)
	{
		foreach (string rawLine in text.Split('\n'))
		{
			string line = rawLine.TrimEnd('\r');
			int tab = line.IndexOf('\t');
			if (tab <= 0)
			{
				continue;
			}
			string[] numbers = line.Substring(tab + 1).Split(new char[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
			if (numbers.Length != 4)
			{
				continue;
			}
			float[] uv = new float[4];
			bool valid = true;
			for (int i = 0; i < 4 && valid; i++)
			{
				valid = float.TryParse(numbers[i], NumberStyles.Float, CultureInfo.InvariantCulture, out uv[i]);
			}
			if (!valid)
			{
				continue;
			}
			TextureMapping mapping = new TextureMapping();
			mapping.m_Name = line.Substring(0, tab).Trim();
			mapping.m_UVRange = new Vector4(uv[0], uv[1], uv[2], uv[3]);
			mapping.m_TexturePageRef = page;
			m_Mappings[mapping.m_Name] = mapping;
		}
	}
}
