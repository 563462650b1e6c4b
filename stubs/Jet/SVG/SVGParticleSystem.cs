// Stand-in for the Jet framework's SVGParticleSystem: a 2D effect element keeping the system it loaded and how often it was triggered; nothing is simulated.
namespace Jet.SVG
{
	public class SVGParticleSystem : SVGEntity
	{
		private string m_SystemPath = string.Empty;
		private UnityEngine.Object m_System = null;
		private int m_TriggerCount = 0;

		public SVGParticleSystem()
		{
		}

		/// <summary>Loads the effect description through Resources (a placeholder: effects are art).</summary>
		public void LoadSystem(string path)
		{
			m_SystemPath = path ?? string.Empty;
			m_System = UnityEngine.Resources.Load(m_SystemPath);
		}

		public void Trigger()
		{
			m_TriggerCount++;
		}

		/// <summary>The live editor's hook for this system: reloads the named system.</summary>
		public void LiveEditorCallback(string path)
		{
			LoadSystem(path);
		}
	}
}
