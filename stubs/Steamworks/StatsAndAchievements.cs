// Stand-in for Heathen Steamworks' stats and achievements API (HeathenEngineering.SteamworksIntegration.API); no Steam.
using System;
using System.Collections.Generic;

namespace HeathenEngineering.SteamworksIntegration.API
{
    public static class StatsAndAchievements
    {
        public static class Client
        {
            private static readonly HashSet<string> unlocked = new HashSet<string>();
            private static readonly HashSet<string> stored = new HashSet<string>();

            public static void SetAchievement(string achievementApiName)
            {
                unlocked.Add(achievementApiName);
                Console.WriteLine("Achievement: " + achievementApiName);
            }

            // Commits the achievements set so far (Steam uploads them here).
            public static void StoreStats() { stored.UnionWith(unlocked); }
        }
    }
}
