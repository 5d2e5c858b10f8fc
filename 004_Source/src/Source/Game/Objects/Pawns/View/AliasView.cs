using NorviRio.Core;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.ArmajetClientService;
using Source.Core.WebServices;
using Source.Game.Data;
using Source.Game.Objects.Pawns.Client;
using Source.Game.Objects.Robots.Client;
using System;
using UnityEngine;

namespace Source.Game.Objects.Pawns.View
{
	/// <summary>
	/// Player alias view
	/// </summary>
	public sealed class AliasView : SYBEVANBehaviour, IInitialize, IDisposable
	{
		private LocalPawnCreatedSignal _localPawnCreatedSignal;
		private SpectateRequestGrantedSignal _spectateRequestGrantedSignal;
		private IArmajetClientService _armaJetClientService;
		private IDataService _dataService;

		#region Injected Signals
		[Inject]
		private LocalPawnCreatedSignal LocalPlayerCreated { set { _localPawnCreatedSignal = value; } }

		[Inject]
		private SpectateRequestGrantedSignal SpectateRequestGrantedSignal { set { _spectateRequestGrantedSignal = value; } }
		#endregion

		#region Injected Services
		[Inject]
		private IArmajetClientService ArmaJetClientService { set { _armaJetClientService = value; } }

		[Inject]
		private IDataService DataService { set { _dataService = value; } }
		#endregion

		#region Interface Members
		/// <summary>
		/// Handlers are registered only for signals that were injected; a missing data service is
		/// only logged.
		/// </summary>
		public void Initialize()
		{
			// Register for notifications
			if (_localPawnCreatedSignal != null)
			{
				_localPawnCreatedSignal.Register(OnLocalPawnCreated);
			}

			if (_spectateRequestGrantedSignal != null)
			{
				// Register for spectate granted
				_spectateRequestGrantedSignal.Register(OnSpectateGranted);
			}

			if (_dataService == null)
			{
				LogError("Data Service Failed to be injected");
			}
		}
		#endregion

		/// <summary>
		/// Clean up
		/// </summary>
		public void Dispose()
		{
			// Unregisters with the same delegates passed to Register in Initialize, so the
			// handlers stop before the references are cleared.
			if (_localPawnCreatedSignal != null)
			{
				_localPawnCreatedSignal.UnRegister(OnLocalPawnCreated);
			}

			if (_spectateRequestGrantedSignal != null)
			{
				// Un register for spectate granted
				_spectateRequestGrantedSignal.UnRegister(OnSpectateGranted);
			}

			// Clear references
			_armaJetClientService = null;
			_localPawnCreatedSignal = null;
			_dataService = null;
			_spectateRequestGrantedSignal = null;
		}

		/// <summary>
		/// Recolours every pawn and robot relative to the given local team; GameTeam.None is passed
		/// when there is no local player.
		/// </summary>
		private void UpdateTeamColors(GameTeam localPlayerTeam)
		{
			var pawnFacades = _armaJetClientService.PawnFacades;
			// Counts are read once before each loop, so the lists must not change size during the
			// recolour.
			int cachedCount = pawnFacades.Count;
			for (int i = 0; i < cachedCount; i++)
			{
				PawnFacade playerFacade = pawnFacades[i];
				// Set player back to default color
				playerFacade.SetTeamColor(playerFacade.Team, localPlayerTeam);
			}

			// get robot facades
			var robotFacades = _armaJetClientService.RobotFacades;

			cachedCount = robotFacades.Count;
			for (int i = 0; i < cachedCount; i++)
			{
				NeonRobotFacade robotFacade = robotFacades[i];
				// Set robot back to default color
				robotFacade.SetTeamColor(robotFacade.Team, localPlayerTeam);
			}
		}

		private void OnLocalPawnCreated(PawnFacade localPlayer)
		{
			// Update pawn colors based on local team
			var localTeam = localPlayer != null ? localPlayer.Team : GameTeam.None;
			UpdateTeamColors(localTeam);
		}

		private void OnSpectateGranted()
		{
			// If spectate is granted then update to None team because the local player is now null
			UpdateTeamColors(GameTeam.None);
		}
	}
}
