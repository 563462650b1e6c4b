// Stand-in for the Jet framework's EngineConfig: asset paths are relative to the Resources folder.
namespace Jet
{
	public static class EngineConfig
	{
		/// <summary>
		/// Prefix of asset paths given to PlatformUtils.LoadResource: empty, so "SVG/PNG/..." is
		/// looked up as Resources/SVG/PNG/...
		/// </summary>
		public const string ASSET_MANAGER_ROOT = "";
	}
}
