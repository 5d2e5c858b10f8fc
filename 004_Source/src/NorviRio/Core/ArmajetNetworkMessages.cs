using Neon.Core;
using Neon.Core.Entities;
using Neon.Core.IO;

namespace NorviRio.Core
{
	/// <summary>
	/// Networked event flags sent from server to client
	/// </summary>
	public enum ArmajetNetworkMessages : ushort {
		/// <summary>
		/// These values are wire codes carried as ushort. Both ends must agree on each number, so
		/// existing values must never be renumbered or reused.
		/// </summary>
		MsgPlayerInput                = 8,                                          // Used to relay input to the server.
		MsgPlayerChat                 = 10,                                         // Used to send back chat text the server received.
		/// <summary>
		/// The value 9 is declared after 10. Codes are matched by value, not by position, so the
		/// order here does not matter.
		/// </summary>
		MsgSpectatorList              = 9,                                          // Passes the spectator list to the client.
		/// <summary>
		/// A team request, if any, travels through the chosen skin, not a separate field.
		/// </summary>
		MsgRequestJoin                = 11,          									//Sent from the client when they want to join.  Optionally requests team through skin.
		MsgRequestSpectate            = 12,                                         // Sent from the client when they want to spectate.
        MsgJoinResponse               = 13,                                         //Sent to the client when they request to join.  Returns team and if they're accepted into the game.
		MsgSpectateResponse           = 14,                                         // Sent from the server when the client requests to spectate. 
        MsgRequestTeamChange          = 15,                                         // Request team change
        MsgSetActiveLoadout           = 16,                                         //Server tells user which of their loadouts is active
        MsgGetAward                   = 17,                                         //server tells the user they got an award for a kill
		MsgSpreeBegin                 = 18,                                         //server tells the client for this player that they have begun a spree and should start the renderer if the player is them
		MsgSpreeEnd                   = 19,                                         //server tells the client for this player that they have ended a spree and should end the renderer if the player is them
		MsgPlayerKill                 = 20,
		MsgPlayerDamage               = 21,
        MsgPickup                     = 22,                                         // no data to send when picked up
        MsgChatWindow                 = 23,                                         // server tells the client that a player triggered a chat window (so we can turn off input)
		MsgLoadout                    = 24,                                         //server quickly changes a players loadout then reloads them
		MsgJumperHit                  = 25,											//server tells the client that the player was hit by a jumper ability
		MsgAirstrikeBegin			  = 26,		//server tells client to start an airstrike and act accordingly
		MsgRequestMapVoteCandidates   = 27,		//A player wants a list of randomly chosen maps to vote on
		MsgMapVoteCandidateResponse	  = 28,		//server replys w/ list of random maps to vote on
		MsgRoundStats				  = 29,		//server tells client round has ended and they'll show up the leaderboard/scoreboard
		MsgMapVote					  = 30,		//Client is voting on a map during the round and server is receiving their vote
		MsgMapVotesUpdated			  = 31,		// server tells client new vote data has been recieved
		MsgBountyCompleted			  = 32,		// server tells everyone (include killer id) that a bounty was completed
		MsgBountyLost				  = 33,		// server tells everyone (include killer id) that a bounty has ended, either for being completed already, or time out. list of players and bool for if they completed bounty or the bounty ran out
		/// <summary>
		/// The same code is used both for a broadcast and for a message to a single player.
		/// </summary>
		MsgBountyAvailable			  = 34,		// server tells whoever (broadcast (to track it) or a single player (to report it)) to up for grabs
		MsgPerkActivated			  = 35,		// server tells client that a player's perk was activated. NOTE: for player specific logic like perk logic or player specific data, use PlayerController.OnPerkActivated event.
        MsgPickupScheduleList         = 36,         //server sends the initial pickup schedule list
        MsgPlayerIsReadySet           = 37,
        MsgBombPickedUp               = 38,         //The client is telling the server that someone picked up the bomb
        MsgBombDropped                = 39,         //Tell the server to drop their bomb
        MsgBombReset                  = 40,         //Tell the client the bomb should reset to the spawn point
        MsgBombScored                 = 41,         //Tell the client our team scored 
        MsgDestroyProjectile          = 42,         //Destroy the projectile client side
		MsgAvatarChanged			  = 43,			//possessed an avatar, telling the client to update the visuals of this player to a new avatar
		MsgLoadoutUsed				  = 44,			//tell the client they can remove a loadout icon from the spawnpoint
		MsgTimeScaleChanged			  = 45,			//server told the client the time scale has changed (such as when someone activates a perk)
		MsgPickupDespawned			  = 46,			//a pickup despawned on the server, get rid on client
        /// <summary>
        /// 47 is the highest code here. A new message needs a value not yet used on either side.
        /// </summary>
        MsgScheduleFuelCellSpawn      = 47,      // Schedules a flux cell (ball) to spawn
    }
}
