// Stand-in for the Jet framework's SVGImage: an image element keeping its texture, texture path and shader name; nothing is drawn.
using UnityEngine;

namespace Jet.SVG
{
	/// <summary>
	/// A path is loaded as a Texture2D through PlatformUtils.LoadResource (EngineConfig root, a
	/// ".png" ending dropped), which gives a blank placeholder since art is never shipped.
	/// GetTexturePath gives back the path as it was set. The bool and Vector2 arguments of the
	/// SetTexture overloads (resize flag, pivot) are kept as given.
	/// </summary>
	public class SVGImage : SVGEntity
	{
		private string m_TexturePath = string.Empty;
		private string m_Shader = string.Empty;
		private bool m_Resize = false;
		private Vector2 m_Pivot = Vector2.zero;
		private TexturePageLoader.TextureMapping m_Mapping = NewMapping(string.Empty, null);

		public SVGImage()
		{
		}

		public void SetTexture(string path)
		{
			SetTexture(path, false, Vector2.zero);
		}

		public void SetTexture(string path, bool resize)
		{
			SetTexture(path, resize, Vector2.zero);
		}

		public void SetTexture(string path, bool resize, Vector2 pivot)
		{
			SetTextureFromPath(path, resize, pivot);
		}

		public void SetTexture(Texture2D texture, string shader)
		{
			SetTexture(texture, shader, false, Vector2.zero);
		}

		public void SetTexture(Texture2D texture, string shader, bool resize, Vector2 pivot)
		{
			m_TexturePath = texture != null ? texture.name : string.Empty;
			m_Shader = shader ?? string.Empty;
			m_Resize = resize;
			m_Pivot = pivot;
			m_Mapping = NewMapping(m_TexturePath, texture);
		}

		public void SetTextureFromPath(string path)
		{
			SetTextureFromPath(path, false, Vector2.zero);
		}

		public void SetTextureFromPath(string path, bool resize, Vector2 pivot)
		{
			m_TexturePath = path ?? string.Empty;
			m_Resize = resize;
			m_Pivot = pivot;

			Texture2D texture = null;
			if (m_TexturePath.Length > 0)
			{
				string resourcePath = m_TexturePath;
				if (resourcePath.EndsWith(".png", System.StringComparison.OrdinalIgnoreCase))
				{
					resourcePath = resourcePath.Substring(0, resourcePath.Length - 4);
				}
				texture = PlatformUtils.LoadResource(Jet.EngineConfig.ASSET_MANAGER_ROOT + resourcePath, typeof(Texture2D)) as Texture2D;
			}
			m_Mapping = NewMapping(m_TexturePath, texture);
		}

		public string GetTexturePath()
		{
			return m_TexturePath;
		}

		/// <summary>The whole texture as one mapping; m_TexturePageRef.m_Texture is the texture.</summary>
		public TexturePageLoader.TextureMapping GetTextureMapping()
		{
			return m_Mapping;
		}

		private static TexturePageLoader.TextureMapping NewMapping(string name, Texture2D texture)
		{
			TexturePageLoader.TexturePage page = new TexturePageLoader.TexturePage();
			page.m_Name = name;
			page.m_Texture = texture;

			TexturePageLoader.TextureMapping mapping = new TexturePageLoader.TextureMapping();
			mapping.m_Name = name;
			mapping.m_UVRange = new Vector4(0.0f, 0.0f, 1.0f, 1.0f);
			mapping.m_TexturePageRef = page;
			return mapping;
		}
	}
}
