/*
 * Feature toggles carried inside BuildSettings. The constructor turns on 19 of the 21 flags, while
 * DemoMode and IntroVideo stay false. Newtonsoft.Json runs that constructor before filling
 * properties, so a flag missing from the JSON keeps its default.
 */
using System;

namespace Source.Core.Settings
{
    [Serializable]
    public class FeatureSettings
    {
        public FeatureSettings()
        {
            SpecateGame = true;
            CustomGames = true;
            Loopback = true;
            HomeNavigation = true;
            PlayButton = true;
            Armory = true;
            Store = true;
            Profile = true;
            Clan = true;
            OmniMenu = true;
            LobbySummary = true;
            HomeValor = true;
            EndRoundRewards = true;
            Leaderboard = true;
            Settings = true;
            CheckPlatform = true;
            GameFriendInvite = true;
            CurrencyView = true;
            VerboseAnalytics = true;
        }

        /// <summary>
        /// Off unless the settings data turns it on.
        /// </summary>
        public bool DemoMode { get; set; }
        public bool IntroVideo { get; set; }
        public bool SpecateGame { get; set; }
        public bool CustomGames { get; set; }
        public bool Loopback { get; set; }
        public bool HomeNavigation { get; set; }
        public bool PlayButton { get; set; }
        public bool Armory { get; set; }
        public bool Store { get; set; }
        public bool Profile { get; set; }
        public bool Clan { get; set; }
        public bool OmniMenu { get; set; }
        public bool LobbySummary { get; set; }
        public bool HomeValor { get; set; }
        public bool EndRoundRewards { get; set; }
        public bool Leaderboard { get; set; }
        public bool Settings { get; set; }
        public bool CheckPlatform { get; set; }
        public bool GameFriendInvite { get; set; }
        public bool CurrencyView { get; set; }
        public bool VerboseAnalytics { get; set; }
    }
}
