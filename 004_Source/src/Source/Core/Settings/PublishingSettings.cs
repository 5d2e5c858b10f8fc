/*
 * Plain app identity and distribution values for a build, such as name, icon, identifier, signing
 * and team details; every property starts null.
 */
using System;

namespace Source.Core.Settings
{
    [Serializable]
    public class PublishingSettings
    {
        public PublishingSettings() { }
        public string AppName { get; set; }
        public string AppIcon { get; set; }
        public string AppIdentifier { get; set; }
        public string AndroidKeyStoreName { get; set; }
        public string AppleDeveloperTeamID { get; set; }
        public string AndroidHockeyAppID { get; set; }
        public string iOSHockeyAppID { get; set; }
        public string SteamBranch { get; set; }
    }
}
