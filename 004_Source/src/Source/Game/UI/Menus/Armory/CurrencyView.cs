using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.FTUE;
using Source.Core.Settings;
using Source.Core.Tweens;
using Source.Core.WebServices.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Source.Game.UI.Menus.Armory
{
	/// <summary>
	/// Class contian information of Paragon & Gold for Player.
	/// </summary>

	public sealed class CurrencyView : SYBEVANBehaviour, IInitialize, IDisposable
	{
		private static readonly int BounceParam = Animator.StringToHash("Bounce");
		private const float TweenDuration = 0.5f;

		/// <summary>
		/// Is the menu visible.
		/// </summary>
		private bool _isVisible;

		/// <summary>
		/// Paragon tween is used for the tweening of Paragon
		/// </summary>
		private ITween<int> _paragonTween;

		/// <summary>
		/// Gold tween is used for the tweening of gold.
		/// </summary>
		private ITween<int> _goldTween;

		/// <summary>
		/// Paragon balance for player.
		/// </summary>
		private int _paragonBalance = 0;

		/// <summary>
		/// Gold balance for player.
		/// </summary>
		private int _goldBalance = 0;

		/// <summary>
		/// The text/label for Paragon.
		/// </summary>
		[SerializeField]
		private TMPro.TMP_Text _paragonText = default;
		/// <summary>
		/// The text/label for Gold.
		/// </summary>
		[SerializeField]
		private TMPro.TMP_Text _goldText = default;
		/// <summary>
		/// Transform of gold locator.
		/// </summary>

		[SerializeField]
		private RectTransform _goldLocator = default;
		/// <summary>
		/// Transform of paragon locator.
		/// </summary>
		[SerializeField]
		private RectTransform _paragonLocator = default;

		/// <summary>
		/// Animator for meter of gold.
		/// </summary>
		[SerializeField]
		private Animator _goldMeterAnimator = default;
		/// <summary>
		/// Animator for meter of Paragon.
		/// </summary>
		[SerializeField]
		private Animator _paragonMeterAnimator = default;

		/// <summary>
		/// This is the audio event that is to be played when gold counter animates.
		/// </summary>
		[SerializeField]
		private AudioEvent _goldCounterAudioEvent = default;
		/// <summary>
		/// This is the audio event that is to be played when Paragon counter animates.
		/// </summary>
		[SerializeField]
		private AudioEvent _paragonCounterAudioEvent = default;

		/// <summary>
		/// The gold locator.
		/// </summary>
		/// <value>The gold locator.</value>
		public Vector3 GoldLocator { get; private set; }
		/// <summary>
		/// The paragon locator.
		/// </summary>
		/// <value>The paragon locator.</value>
		public Vector3 ParagonLocator { get; private set; }

		#region Signal Nodes
		[Inject]
		private IPlayerCache PlayerCache { get; set; } = default;

		[Inject]
		private MenuChangedSignal MenuChangedSignal { get; set; } = default;

		[Inject]
		private BuildSettings BuildSettings { get; set; } = default;

		[Inject]
		private ParticleLifetimeCompleteSignal ParticleLifetimeCompleteSignal { get; set; } = default;

		[Inject]
		private IAudioService AudioService { get; set; } = default;

		[Inject]
		private FTUEService FTUEService { get; set; } = default;
		#endregion

		/// <summary>
		/// Used to initialize field of the class.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			_isVisible = true;
			_paragonTween = new IntTweener();
			_goldTween = new IntTweener();

			// Locator position is updated once.
			GoldLocator = _goldLocator.position;
			ParagonLocator = _paragonLocator.position;
		}

		/// <summary>
		/// Initilize method of <see cref="IInitialize"/> interface.
		/// </summary>
		public void Initialize()
		{
			//Registe to menu change signal to set visibility of this menu.
			MenuChangedSignal?.Register(OnMenuChanged);
			ParticleLifetimeCompleteSignal?.Register(OnParticleLifeTimeComplete);
			// The feature flag can turn the view off here, and menu changes only turn it back on
			// through SetActive while the flag allows it.
			gameObject.SetActive(BuildSettings.FeatureSettings.CurrencyView);
			Refresh();

			// This runs after Refresh, so the added 60 goes on top of the balance from the
			// profile. The next tweened Refresh counts from this raised value.
			if (FTUEService.IsActive)
			{
				// Initial balance in FTUE is set to 60 so it can be increased to 120.
				//Once the particle collides with Paragon meter the animation is played and the value is increased to 120.
				_paragonBalance += 60;
				_paragonText.text = _paragonBalance.ToString();
			}			
		}

		/// <summary>
		/// Disposes the object
		/// </summary>
		public void Dispose()
		{
			// Unregister from the menu changed signal since the object
			// no longer needs to be updated when a new menu opens
			MenuChangedSignal?.UnRegister(OnMenuChanged);
			ParticleLifetimeCompleteSignal?.UnRegister(OnParticleLifeTimeComplete);
			PlayerCache = null;
			MenuChangedSignal = null;
			BuildSettings = null;
			ParticleLifetimeCompleteSignal = null;
		}

		/// <summary>
		/// This Method is used to refresh the player balace.
		/// </summary>
		/// <param name="tween">if true it will enable the animation process of currency value otherwise not.</param>
		public void Refresh(bool tween = false)
		{
			// Without user data nothing is shown or recorded, so both labels and balances keep
			// their previous values.
			if (PlayerCache?.UserData != null)
			{
				ProfileData profileData = PlayerCache.UserData.Profile;
				var paragon = profileData.Paragon;
				var gold = profileData.Gold;

				if (tween)
				{
					// Stops any counting animation still running so two coroutines never write to
					// the same label; the new tween starts from the balance last recorded.
					StopAllCoroutines();
					if (_goldBalance != gold)
					{
						SYBEVANStartCoroutine(TweenBalance(_goldText, _goldTween, _goldBalance, gold, TweenDuration));
					}
					else
					{
						_goldText.text = gold.ToString();
					}

					if (_paragonBalance != paragon)
					{
						SYBEVANStartCoroutine(TweenBalance(_paragonText, _paragonTween, _paragonBalance, paragon, TweenDuration));
					}
					else
					{
						_paragonText.text = paragon.ToString();
					}
				} else
				{
					_paragonText.text = paragon.ToString();
					_goldText.text = gold.ToString();
				}

				// Balances are recorded after the tweens start, because the tweens need the old
				// values as their start points. The next Refresh then compares against the latest
				// profile values.
				_paragonBalance = paragon;
				_goldBalance = gold;
			}
		}

		/// <summary>
		/// This Method is used to tween current balance to updated balance.
		/// </summary>
		/// <param name="text">text element.</param>
		/// <param name="tween">Tween object.</param>
		/// <param name="current">current value.</param>
		/// <param name="updated">updated value.</param>
		/// <param name="duration">time during which animation will play.</param>
		private static IEnumerator TweenBalance(TMPro.TMP_Text text, ITween<int> tween, int current, int updated, float duration)
		{
			if (text != null)
			{
				// CubicOut makes the count move fast at first and slow near the end. For example,
				// going from 100 to 200 over 0.5 seconds passes most of that range early.
				tween.Start(current, updated, EasingTypes.CubicOut, duration);

				while (tween.State == TweenState.Running)
				{
					text.text = tween.Value.ToString();

					// Waits one frame before advancing, so the starting value is shown for at
					// least one frame.
					yield return null;

					tween.Update();
				}

				// After the loop the label is set to the exact target, so the count never ends on
				// a rounded in-between value.
				tween.Stop();
				text.text = updated.ToString();
			}
		}

		/// <summary>
		/// This method is used to trigger while menu is changing.
		/// </summary>
		/// <param name="menuChangeData">menu data.</param>
		private void OnMenuChanged(MenuChangeData menuChangeData)
		{
			// The view is hidden only on reward, box-opening, blueprint and season screens; it is
			// visible on every other screen.
			bool isVisible = !(menuChangeData.NewScreen == ScreenId.EndRoundRewards ||
				menuChangeData.NewScreen == ScreenId.BountyBoxOpen ||
				menuChangeData.NewScreen == ScreenId.BlueprintComplete ||
				menuChangeData.NewScreen == ScreenId.SeasonStart ||
				menuChangeData.NewScreen == ScreenId.SeasonResults);

			// Only a change in visibility does work here, so switching between two visible screens
			// does not refresh again.
			if (isVisible != _isVisible)
			{
				_isVisible = isVisible;

				// During the FTUE no refresh happens, so the seeded Paragon value is not
				// overwritten before its particle arrives.
				if (_isVisible && !FTUEService.IsActive)
				{
					Refresh();
				}

				this.gameObject.SetActive(_isVisible && BuildSettings.FeatureSettings.CurrencyView);
			}
		}

		/// <summary>
		/// This method is triggered when particle life time is complete.
		/// </summary>
		/// <param name="particleType">type of the particle.</param>
		private void OnParticleLifeTimeComplete(ParticleAttractor.ParticleType particleType)
		{
			// Only Coin and Paragon particles make a meter bounce and play a sound; other particle
			// types are ignored.
			if (particleType == ParticleAttractor.ParticleType.Coin)
			{
				_goldMeterAnimator.SetTrigger(BounceParam);
				AudioService.Play(_goldCounterAudioEvent);
			}
			else if (particleType == ParticleAttractor.ParticleType.Paragon)
			{
				_paragonMeterAnimator.SetTrigger(BounceParam);
				AudioService.Play(_paragonCounterAudioEvent);
			}
		}
	}
}
