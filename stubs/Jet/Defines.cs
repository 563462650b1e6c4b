// Stand-in for the Jet framework's build Defines: this build is not a debug build.
namespace Jet
{
	public static class Defines
	{
		public static readonly bool DEBUG_BUILD = false;
	}
}
