namespace NorviRio.Core {
	/// <summary>
	/// Type of award that may be given. Ordered and explicity mapped to match 
	/// the server AwardID database table.
	/// </summary>
	public enum AwardMedalType : int {
		/// <summary>
		/// -1 marks no medal and is not a row in the server table.
		/// </summary>
		Invalid                    = -1,
		// Kill streak Medals: These medals are received progressively for an increasing number of kills without dying.
		KillingSpree               = 1,
		Rampage                    = 2,
		Unstoppable                = 3,
		Massacre                   = 4,
		Supernatural               = 5,
		Doomslayer                 = 6,

        // Multi Kill Medals: These medals are received by killing more than one player with a single shot.
        DoubleKill                 = 8,
        TripleKill                 = 9,
        UltraKill                  = 10,

        // Grindhouse Multi Kill: Earn this medal by killing three or more players with a single Fuel Blade or Lightning Gun shot.
        Bloodbath                  = 11,
        Medieval                   = 12,
        Grindhouse                 = 13,

        // Single Target Medals: These medals are received for killing a single player in various circumstances.
        Longshot                   = 15,
        HailMary                   = 16,
        Assistant                  = 17,
        Accomplice                 = 18,
        FriendsWithBenefits        = 19,
        Stuck                      = 20,  // Kill an opponent you are stuck to.
        FromTheGrave               = 21,  // Kill a player with an explosive tha four or more sources contributed damage to.
        AssistedSuicide            = 23,
        HotPotato                  = 24,  // Kill a player that had the intent to hit an object that was already explosive.
        TrickShot                  = 25,
        FirstBlood                 = 26,
        BadLuck                    = 27,
        Payback                    = 28,

        // Repeatable Revenge Medals: These medals are received for settling a grudge with a player repeatedly.
        BadBlood                   = 29,
        Nemesis                    = 30,
        TooSoon                    = 31,  // Kill a player that just respawned after they killed you.

        // Repeatable Special Case Medals: These are received when a player performs special case conditions.
        Clusterluck                = 32,
        PorkChopSandwhiches        = 33,  // Kill a player that contributed damage to rams or jumper a certain number of times while you are moving.
        Skewered                   = 35,
        MindTheGap                 = 37,
        Killjoy                    = 38,  // Kill a player near a Fuel Cell
	}

	/// <summary>
	/// Invalid is -1, and the real kinds run 0 to 7. Keep the values fixed if they are stored or
	/// sent.
	/// </summary>
	public enum AwardKillType {
		Invalid = -1,
		Kill = 0,                     // Killed someone                              
		Assist = 1,                   // Damaged someone but they died to someone else first
		Savior = 2,                   // Damaged someone but was killed by someone else
		Avenger = 3,                  // Killed the last killer of a dead teammate 
		SentryDestroyed = 4,
		DroneDestroyed = 5,
		Suicide = 6,                  // Died from your own projectile         
		MedalBonus = 7,
	}

	/// <summary>
	/// There are no explicit values, so default(AwardMessageType) is KillAward.
	/// </summary>
	public enum AwardMessageType {
		KillAward,
		Medal,
	}
}
