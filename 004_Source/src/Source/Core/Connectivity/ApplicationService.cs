/*
 * Watches the application lifecycle and connectivity, and turns problems into message-box prompts
 * or app reloads. Initialize subscribes to the server-disconnect, scene-change, reachability and
 * connection-failure events. Tick pumps the callback dispatcher, and Unity's pause callback
 * measures time spent paused to decide between reloading from Boot and disconnecting. Every reload
 * goes through OnReloadApplication, which sets _timeOut so that later disconnect or failure events
 * show no further dialogs until a Boot or Menus scene clears it.
 */
using System;
using Neon.Core.Client;
using SYBEVAN;
using SYBEVAN.Dispatching;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;
using SYBEVAN.Tickers;
using Source.Core.Audio;
using Source.Core.FTUE;
using Source.Core.NeonService;
using Source.Core.Overlays;
using Source.Core.Scenes;
using Source.Game.UI;
using Source.Game.UI.Menus.Settings;
using UnityEngine;

namespace Source.Core.Connectivity
{
	public sealed class ApplicationService : SYBEVANBehaviour, IInitialize, ITickable
	{
#pragma warning disable CS0649
		[SerializeField] private InternetReachabilityVerifier _verifier;
		[SerializeField] private AudioEvent _welcomeVO;

		// Injected Dependencies
		[Inject] private DisconnectedSignal DisconnectedSignal { get; set; }
		[Inject] private IMessageBox MessageBox { get; set; }
		[Inject] private ISceneLoader SceneLoader { get; set; }
		[Inject] private ApplicationReloadSignal ApplicationReloadSignal { get; set; }
		[Inject] private ApplicationPausedSignal ApplicationPausedSignal { get; set; }
		[Inject] private CallbackDispatcher CallbackDispatcher { get; set; }
		[Inject] private INeonService NeonService { get; set; }
		[Inject] private ConnectionFailedSignal ConnectionFailedSignal { get; set; }
		[Inject] private IAudioService AudioService { get; set; }
		[Inject] private UserSettingsData UserSettingsData { get; set; }
		[Inject] private MouseCursor MouseCursor { get; set; }
		[Inject] private FTUEService FTUEService { get; set; }
		[Inject] private GameClient GameClient { get; set; }
#pragma warning restore CS0649
		/// <summary>
		/// Both values are seconds spent paused. Reaching _appTimeOut reloads from Boot; otherwise
		/// reaching _disconnectTimeOut only disconnects.
		/// </summary>
		[SerializeField] private float _appTimeOut = 300f;
		[SerializeField] private float _disconnectTimeOut = 60f;

		/// <summary>
		/// _timePause is the UTC time of the last pause, or of Initialize. _timeOut is true once a
		/// reload has been requested, and it suppresses dialogs.
		/// </summary>
		private DateTime _timePause;
		private bool _timeOut;
		private uint _currentMouseSensitivity;

		public void Initialize()
		{
			// Seeding the pause time means a resume that arrives without a prior pause is measured
			// from startup, not from DateTime's default, which would look like a huge absence and
			// force a reload.
			_timePause = DateTime.UtcNow;

			if ( DisconnectedSignal != null )
				DisconnectedSignal.Event += OnServerDisconnected;

			if ( SceneLoader != null )
				SceneLoader.SceneChanged += OnSceneChanged;

			if ( _verifier != null )
				_verifier.statusChangedDelegate += OnStatusChanged;

			if ( ConnectionFailedSignal != null )
				ConnectionFailedSignal.Event += OnConnectionFailed;
		}

		public void Tick()
		{
			// CallbackDispatcher must already be injected, and OnDestroy clears it.
			CallbackDispatcher.Update();
		}

		private void OnApplicationQuit()
		{
		}

		private void OnApplicationPause( bool pause )
		{
			// Listeners hear both pause and resume before any timeout check runs.
			ApplicationPausedSignal?.Fire( pause );

			if ( pause )
			{
				_timePause = DateTime.UtcNow;
				return;
			}

			// While the FTUE is active, time spent paused has no effect.
			if ( FTUEService.IsActive )
				return;

			// With the defaults, 400 s paused reloads from Boot, 90 s paused disconnects, and 30 s
			// does nothing.
			var diff = DateTime.UtcNow - _timePause;
			if ( diff.TotalSeconds >= _appTimeOut )
			{
				OnReloadApplication( SceneLocation.Boot );
			}
			else if ( !FTUEService.IsActive && diff.TotalSeconds >= _disconnectTimeOut )
			{
				// Clearing _timeOut lets OnServerDisconnected react to disconnect events raised
				// from here on.
				_timeOut = false;
				NeonService.Disconnect();
			}
		}

		private void OnApplicationFocus( bool focus )
		{
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if ( DisconnectedSignal != null )
				DisconnectedSignal.Event -= OnServerDisconnected;

			if ( _verifier != null )
				_verifier.statusChangedDelegate -= OnStatusChanged;

			if ( SceneLoader != null )
				SceneLoader.SceneChanged -= OnSceneChanged;

			// Injected references are released after the handlers are detached.
			DisconnectedSignal = null;
			MessageBox = null;
			SceneLoader = null;
			ApplicationReloadSignal = null;
			ApplicationPausedSignal = null;
			CallbackDispatcher = null;
			NeonService = null;
			ConnectionFailedSignal = null;
			AudioService = null;
			UserSettingsData = null;
			MouseCursor = null;
			FTUEService = null;
		}

		private System.Collections.IEnumerator CheckInternet()
		{
			yield return StartCoroutine( _verifier.waitForNetVerifiedStatus() );
			if ( _verifier.status != InternetReachabilityVerifier.Status.NetVerified )
			{
				OnStatusChanged( _verifier.status );
			}
		}

		private void OnServerDisconnected( ConnectionStatus status, string message )
		{
			// Nothing is shown after a reload was requested, while a dialog is visible, or during
			// scene loading, so a single outage produces a single prompt.
			if ( _timeOut || MessageBox.Visible || SceneLoader.IsLoading )
				return;

			// Outside the FTUE, the user confirms before reloading to Home. During the FTUE, a
			// disconnect with a message reloads straight to Boot and one with a null message is
			// ignored.
			if ( FTUEService?.IsActive != true )
			{
				MessageBox.Show( "Server Disconnected", message, MessageBoxType.Confirm, "CONFIRM", "CANCEL",
					() => { OnReloadApplication( SceneLocation.Home ); } );
				return;
			}

			if ( message == null )
				return;

			OnReloadApplication( SceneLocation.Boot );
		}

		private void OnReloadApplication( SceneLocation location )
		{
			// The flag is set before firing so that events raised during the reload are
			// suppressed. OnSceneChanged resets it on Boot or Menus.
			_timeOut = true;
			ApplicationReloadSignal.Fire( location );
		}

		private void OnStatusChanged( InternetReachabilityVerifier.Status newStatus )
		{
			// Only statuses other than verified or pending matter. Nothing is shown in offline
			// mode or while the game client still reports Connected.
			if ( UserSettingsData.OfflineMode || newStatus == InternetReachabilityVerifier.Status.NetVerified ||
			     newStatus == InternetReachabilityVerifier.Status.PendingVerification )
				return;

			if ( GameClient?.Status == ConnectionStatus.Connected )
				return;

			MessageBox.Show( "Internet connection", "Please check your internet connectivity!", MessageBoxType.Confirm,
				"CONFIRM", "CANCEL", () => { OnReloadApplication( SceneLocation.Boot ); } );
		}

		private void OnSceneChanged( string oldScene, string newScene )
		{
			// Reaching Boot or Menus re-enables prompts and rechecks the current reachability
			// status, so a lost connection is reported in the new scene.
			if ( newScene == SceneNames.Boot || newScene == SceneNames.Menus )
			{
				_timeOut = false;
				OnStatusChanged( _verifier.status );
			}

			// The welcome voice-over plays only on the move from Boot to Menus, and not during the
			// FTUE.
			if ( newScene == SceneNames.Menus && oldScene == SceneNames.Boot )
			{
				if ( !FTUEService.IsActive )
					AudioService.Play( _welcomeVO );
			}
		}

		private void OnConnectionFailed( ConnectionStatus reason, string message )
		{
			// These are the same guards as for disconnects except that scene loading is not
			// checked. Confirming reloads to Home.
			if ( !_timeOut && !MessageBox.Visible )
			{
				MessageBox.Show( "SERVER STATUS", message, MessageBoxType.Confirm, "CONFIRM", "CANCEL",
					() => { OnReloadApplication( SceneLocation.Home ); } );
			}
		}
	}
}
