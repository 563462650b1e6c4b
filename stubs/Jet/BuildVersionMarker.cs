// Stand-in for the build step's BuildVersionMarker: the version and build time shown in settings and sent to analytics.
public static class BuildVersionMarker
{
	public const string BUILD_VERSION = "1.0.0";
	public const string BUILD_TIME = "local build";
}
