// Stand-in for the Chartboost ads SDK (ChartboostSDK: Chartboost, CBLocation): no advert is ever ready; caching does nothing.
using System;

namespace ChartboostSDK
{
    public sealed class CBLocation
    {
        readonly string m_Name;

        CBLocation(string name)
        {
            m_Name = name;
        }

        public static readonly CBLocation Default = new CBLocation("Default");
        public static readonly CBLocation Startup = new CBLocation("Startup");
        public static readonly CBLocation MainMenu = new CBLocation("Main Menu");

        public override string ToString()
        {
            return m_Name;
        }
    }

    public class Chartboost
    {
        // Never raised: no advert is ever shown.
        public static event Action<CBLocation, int> didCompleteRewardedVideo { add { } remove { } }
        public static event Action<CBLocation> didCloseRewardedVideo { add { } remove { } }

        public static void cacheRewardedVideo(CBLocation location)
        {
        }

        public static bool hasRewardedVideo(CBLocation location)
        {
            return false;
        }

        public static void showRewardedVideo(CBLocation location)
        {
        }
    }
}
