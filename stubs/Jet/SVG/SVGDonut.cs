// Stand-in for the Jet framework's SVGDonut: a ring element keeping its fill percentage; nothing is drawn.
namespace Jet.SVG
{
	public class SVGDonut : SVGEntity
	{
		private float m_FillPercent = 0.0f;

		public SVGDonut()
		{
		}

		/// <summary>The filled part of the ring, 0..1.</summary>
		public void SetFillPercent(float percent)
		{
			m_FillPercent = percent;
		}

		public float GetFillPercent()
		{
			return m_FillPercent;
		}
	}
}
