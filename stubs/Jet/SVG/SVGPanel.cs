// Stand-in for the Jet framework's SVGPanel: a rectangle element keeping its horizontal fill crop; nothing is drawn.
namespace Jet.SVG
{
	public class SVGPanel : SVGEntity
	{
		private float m_HorizontalFillCrop = 1.0f;

		public SVGPanel()
		{
		}

		/// <summary>The shown part of the panel's width, 0..1 from the left.</summary>
		public void SetHorizontalFillCrop(float crop)
		{
			m_HorizontalFillCrop = crop;
		}

	}
}
