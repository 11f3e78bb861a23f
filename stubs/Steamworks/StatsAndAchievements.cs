// Stand-in for Heathen Steamworks' stats and achievements API (HeathenEngineering.SteamworksIntegration.API); no Steam.
using System;

namespace HeathenEngineering.SteamworksIntegration.API
{
    public static class StatsAndAchievements
    {
        public static class Client
        {
            public static void SetAchievement(string achievementApiName)
            {
                // This stub only prints; the real call sets the achievement through Steam.
                Console.WriteLine("Achievement: " + achievementApiName);
            }

            // Steam uploads the achievements set so far here; there is no Steam.
            public static void StoreStats() { }
        }
    }
}
