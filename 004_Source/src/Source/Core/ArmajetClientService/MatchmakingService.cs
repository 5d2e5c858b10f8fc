using System;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses.Game;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// Asks the backend's matchmaker for the open games of a region and joins the first one with
	/// a free slot. The search state signal fires when the search goes out (true) and when its
	/// answer arrives (false); a game found fires the joined signal, and the connect token of its
	/// server is handed to the caller; none found fires the requesting-game failed signal.
	/// </summary>
	public sealed class MatchmakingService : IDisposable
	{
		[Inject] private IClientAPIService ClientAPIService { get; set; }
		[Inject] private MatchmakingJoinedSignal MatchmakingJoinedSignal { get; set; }
		[Inject] private MatchmakingSearchStateUpdatedSignal MatchmakingSearchStateUpdatedSignal { get; set; }
		[Inject] private RequestingGameFailedSignal RequestingGameFailedSignal { get; set; }
		[Inject] private ISBMLog Logger { get; set; }

		public void SearchGame(Region region, Action<byte[]> onConnectToken)
		{
			MatchmakingSearchStateUpdatedSignal?.Fire(true);
			ClientAPIService.SearchGame(region, response =>
			{
				MatchmakingSearchStateUpdatedSignal?.Fire(false);
				SearchGameResponseData game = null;
				if (response.Success && response.Data != null)
				{
					game = Array.Find(response.Data, g => g.CurrentPlayers < g.MaxPlayers);
				}

				if (game == null)
				{
					Logger?.LogWarning("Matchmaking found no open game in {0}: {1}", region, response.Error?.Message);
					// A failed search has fired the failed signal already; an empty one fires it here,
					// so the menus that locked for the request unlock.
					if (response.Success)
					{
						RequestingGameFailedSignal?.Fire("No open game was found, please try again.");
					}
					return;
				}

				MatchmakingJoinedSignal?.Fire();
				ClientAPIService.JoinGame(game.RoomID, joinResponse =>
				{
					if (joinResponse.Success)
					{
						onConnectToken?.Invoke(Convert.FromBase64String(joinResponse.ConnectToken));
					}
				});
			});
		}

		public void Dispose()
		{
			ClientAPIService = null;
			MatchmakingJoinedSignal = null;
			MatchmakingSearchStateUpdatedSignal = null;
			RequestingGameFailedSignal = null;
			Logger = null;
		}
	}
}
