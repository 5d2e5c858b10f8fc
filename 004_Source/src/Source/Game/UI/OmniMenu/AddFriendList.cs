/*
 * Runs a menu panel where the player types a name, searches users through the API service and gets
 * one spawned entry per result, each offering add-friend, open-profile and expand actions. Awake
 * wires the back and search buttons and stores three entry handlers; the same stored delegates are
 * attached to every spawned entry and detached before entries are destroyed. OnSearchPressed
 * checks the input, starts a spinner and calls the API. OnSearched then rebuilds the list, caches
 * users and clans, and disables the add button for existing friends or pending requests.
 * Add-friend and profile actions then go through the API and the menu signals.
 */
using System;
using System.Collections.Generic;
using Neon;
using SYBEVAN.DependencyInjection;
using Source.Core.Caches;
using Source.Core.ThirdParty.Telemetry;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.Data;
using Source.Core.WebServices.Responses.Friend;
using Source.Core.WebServices.Responses.User;
using Source.Game.Atlases;
using Source.Game.UI.Menus;
using Source.Game.UI.OtherMenus;
using Source.Game.UI.Signals;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.OmniMenu
{
	public sealed class AddFriendList : OtherMenu
	{
		private IClientAPIService _apiService;

		private RemoteCache _remoteCache;

		/// <summary>
		/// Set only after a successful search. A repeated search with the same text, ignoring case,
		/// does nothing.
		/// </summary>
		private string _lastSearch;

		private List<AddFriendEntry> _addFriendEntryInstances;

		/// <summary>
		/// Kept as fields so the exact delegates added to each entry can be removed in
		/// ClearAddFriendEntryInstance.
		/// </summary>
		private AddFriendPressedHandler _maximizeToggled;

		private AddFriendPressedHandler _profilePressed;

		private AddFriendPressedHandler _addFriendPressed;

		[SerializeField]
		private TMP_InputField _inputField;

		[SerializeField]
		private TMP_Text _messageText;

		[SerializeField]
		private PressedButton _backButton;

		[SerializeField]
		private PressedButton _searchButton;

		[SerializeField]
		private GameObject _listRoot;

		[SerializeField]
		private SpinnerTarget _searchSpinnerTarget;

		[SerializeField]
		private AddFriendEntry _addFriendEntryPrefab;

		[SerializeField]
		private RectTransform _contentsRoot;

		[Inject]
		private IClientAPIService APIService
		{
			set
			{
				_apiService = value;
			}
		}

		[Inject]
		private RemoteCache RemoteCache
		{
			set
			{
				_remoteCache = value;
			}
		}

		[Inject]
		private BlockingMessage Message { get; set; }

		[Inject]
		private Spinner Spinner { get; set; }

		[Inject]
		private IPlayerCache PlayerCache { get; set; }

		[Inject]
		private RequestActiveMenuSignal RequestActiveMenuSignal { get; set; }

		[Inject]
		private OmniMenuStateSignal OmniMenuStateSignal { get; set; }

		[Inject]
		private IBadgeAtlas BadgeAtlas { get; set; }

		[Inject]
		private IRankAtlas RankAtlas { get; set; }

		[Inject]
		private ClanAtlas ClanAtlas { get; set; }

		[Inject]
		private TelemetryService TelemetryService { get; set; }

		protected override void Awake()
		{
			base.Awake();
			if (_backButton != null)
			{
				_backButton.onClick.AddListener(OnBackPressed);
			}
			if (_searchButton != null)
			{
				_searchButton.onClick.AddListener(OnSearchPressed);
			}
			if (_listRoot != null)
			{
				// The result list stays hidden until a search succeeds with data.
				_listRoot.SetActive(value: false);
			}
			_addFriendEntryInstances = new List<AddFriendEntry>();
			_addFriendPressed = OnAddFriendPressed;
			_profilePressed = OnProfilePressed;
			_maximizeToggled = OnMaximizePressed;
		}

		private void Start()
		{
			ResetText();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (_backButton != null)
			{
				_backButton.onClick.RemoveListener(OnBackPressed);
			}
			if (_searchButton != null)
			{
				_searchButton.onClick.RemoveListener(OnSearchPressed);
			}
			_apiService = null;
			_remoteCache = null;
		}

		private void ClearAddFriendEntryInstance()
		{
			// Handlers are removed before Destroy, so a destroyed entry cannot call back into this
			// menu. Destroy is deferred by Unity, but the list itself is emptied at once.
			for (int i = 0; i < _addFriendEntryInstances.Count; i++)
			{
				AddFriendEntry addFriendEntry = _addFriendEntryInstances[i];
				addFriendEntry.AddFriendPressed -= _addFriendPressed;
				addFriendEntry.ProfilePressed -= _profilePressed;
				addFriendEntry.MaximizeToggled -= _maximizeToggled;
				UnityEngine.Object.Destroy(addFriendEntry.gameObject);
			}
			_addFriendEntryInstances.Clear();
		}

		private void ResetText()
		{
			_inputField.text = string.Empty;
			_inputField.ActivateInputField();
			_inputField.MoveToStartOfLine(false, false);
		}

		private void SetMessageText(string text)
		{
			// Every message also clears and refocuses the input, so the shown text is lost after
			// any error or confirmation.
			Message?.Display(text, 1.5f);
			ResetText();
		}

		private void OnBackPressed()
		{
			Close();
		}

		private void OnSearchPressed()
		{
			// The checks run in this order: empty, same as the last search (silently ignored), own
			// alias, then fewer than 3 characters. For example, a two-letter alias equal to the
			// player's own name gets the own-friend message, not the length message.
			if (!(_inputField != null) || string.IsNullOrEmpty(_inputField.text))
			{
				SetMessageText("Please enter a name");
			}
			else if (_inputField.text.Equals(_lastSearch, StringComparison.InvariantCultureIgnoreCase))
			{
			}
			else if (_inputField.text.Equals(PlayerCache.UserData.Profile.Alias, StringComparison.InvariantCultureIgnoreCase))
			{
				SetMessageText("You cannot be your own friend (in this game)");
			}
			else if (_inputField.text.Length < 3)
			{
				SetMessageText("Please enter a minimum of 3 characters.");
			}
			else
			{
				if (Spinner != null)
				{
					Spinner.SetIsSpinning(true, _searchSpinnerTarget, true);
				}
				_apiService?.SearchUser(_inputField.text, OnSearched);
			}
		}

		private void OnSearched(APIResponse<SearchUserData[]> response)
		{
			// The spinner is stopped before the status is checked, so it ends on success and on
			// every failure.
			SearchUserData[] data = response.Data;
			int statusCode = response.StatusCode;
			if (Spinner != null)
			{
				Spinner.SetIsSpinning(false, _searchSpinnerTarget, true);
			}
			if (APIConstants.IsValidSuccessCode(statusCode))
			{
				ClearAddFriendEntryInstance();
				// Records the input text as it is when the response arrives, which may differ from
				// the text that was sent.
				_lastSearch = _inputField.text;
				// Only a null array counts as not found. An empty array shows an empty list with
				// no message.
				bool found = data != null;
				if (_listRoot != null)
				{
					_listRoot.gameObject.SetActive(found);
				}
				if (!found)
				{
					SetMessageText("Could not find a user with this name.");
					return;
				}
				int resultCount = data.Length;
				for (int i = 0; i < resultCount; i++)
				{
					SearchUserData searchResult = data[i];
					ProfileData user = searchResult.User;
					// Search results are written to the cache only for users not already in the
					// FullFresh state, so fresher cached data is kept.
					if (_remoteCache.GetUserState(user.UserID) != UserStorageState.FullFresh)
					{
						_remoteCache.SetUser(user, false);
					}
					bool isFriend = _remoteCache.IsFriend(user.UserID);
					bool requestSent = _remoteCache.GetMessageFromUserOfType(user.UserID, "friend-request-sent") != null;
					// Clan data from the result is cached for other users only, never for the
					// player's own entry.
					if (searchResult.Clan != null && user.UserID != PlayerCache.UserData.Profile.UserID)
					{
						_remoteCache.SetClan(searchResult.Clan, false, null);
					}
					// The clan is read back by ClanID and may be absent, hence the
					// null-conditional when populating.
					RemoteClanData clan = _remoteCache.GetClan(searchResult.User.ClanID);
					AddFriendEntry addFriendEntry = UnityEngine.Object.Instantiate(_addFriendEntryPrefab, _contentsRoot);
					if (addFriendEntry != null)
					{
						addFriendEntry.AddFriendPressed += _addFriendPressed;
						addFriendEntry.ProfilePressed += _profilePressed;
						addFriendEntry.MaximizeToggled += _maximizeToggled;
						addFriendEntry.Populate(BadgeAtlas, RankAtlas, ClanAtlas, searchResult.User, clan?.Clan);
						// An entry is clickable only when the user is neither a friend nor has a
						// "friend-request-sent" message in the cache.
						addFriendEntry.SetInteractable(!isFriend && !requestSent);
						_addFriendEntryInstances.Add(addFriendEntry);
					}
				}
			}
			else if (statusCode == APIConstants.NotFound)
			{
				// A NotFound status leaves the previous results in place, because the list is
				// cleared only on success.
				SetMessageText("Could not find a user with the given name.");
			}
			else
			{
				SetMessageText("Search friends is currently unavailable, please try again later.");
			}
		}

		private void OnMaximizePressed(AddFriendEntry entry)
		{
			entry.SetMaximized(!entry.IsMaximized);
		}

		private void OnAddFriendPressed(AddFriendEntry entry)
		{
			// A request is sent only when both the entry and the Spinner exist.
			if (!(entry == null) && Spinner != null)
			{
				Spinner.SetIsSpinning(true, entry.AddFriendButtonSpinnerTarget, true);
				_apiService.AddFriend(entry.ProfileData.UserID, delegate(RequestFriendResponse requestFriendResponse)
				{
					if (Spinner != null)
					{
						Spinner.SetIsSpinning(false, entry.AddFriendButtonSpinnerTarget, true);
					}
					// Success and an APISuccess-false response with data both disable the entry.
					// The second is reported as a duplicate request, and the other failures leave
					// it clickable for a retry.
					if (requestFriendResponse.Success)
					{
						SetMessageText("Request sent!");
						if (entry != null)
						{
							entry.SetInteractable(interactable: false);
						}
						// Telemetry receives the user and level IDs of both the sender and the
						// recipient.
						TelemetryService.FriendRequestSent(PlayerCache.UserData.Profile.UserID, PlayerCache.UserData.Profile.LevelID, entry.ProfileData.UserID, entry.ProfileData.LevelID);
					}
					else if (requestFriendResponse.HasData && !requestFriendResponse.APISuccess)
					{
						SetMessageText("You have already sent a friend request to this user");
						if (entry != null)
						{
							entry.SetInteractable(interactable: false);
						}
					}
					else if (requestFriendResponse.StatusCode == APIConstants.NotFound)
					{
						SetMessageText("Could not find a user with the given name");
					}
					else
					{
						SetMessageText("Failed to contact the server, please try again");
					}
				});
			}
		}

		private void OnProfilePressed(AddFriendEntry entry)
		{
			// Closes this panel and the omni menu, then asks for the profile screen of the entry's
			// user with a scroll transition.
			Close();
			OmniMenuStateSignal.Fire(OmniMenuState.CloseRequested);
			RequestActiveMenuSignal?.Fire(ScreenTransitionType.Scroll, ScreenId.Profile, false, entry.ProfileData.UserID);
		}
	}
}
