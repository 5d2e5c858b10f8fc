/*
 * One pooled row in the invite-friends list, showing a friend's rank, profile and presence next to
 * an invite control. Populate fills the row from profile and presence data. SetOnline replaces
 * only the presence part, and SetInvited records whether an invite is pending. Each of them ends
 * in RefreshInviteButton, so the label, images and button state follow the latest Invited and
 * same-game flags. A press raises InvitePressed with the entry itself, and the owning list decides
 * what inviting does.
 */
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using Source.Core.Util;
using Source.Core.WebServices;
using SYBEVAN.DependencyInjection.Factories;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.InviteFriends
{
  public sealed class FriendInviteEntry : MonoPoolable
  {
    private const string InviteText = "INVITE";
    private const string InvitedText = "INVITED";
    private const string InGameText = "IN GAME";

    /// <summary>
    /// Set by the owner. It outranks Invited when the label is chosen, and it disables the button.
    /// </summary>
    private bool _inSameGame;

    [SerializeField] private FriendUI _friendUI;

    [SerializeField] private TMP_Text _rankText;
    [SerializeField] private Image _rankImage;
    [SerializeField] private PressedButton _inviteButton;
    [SerializeField] private TMP_Text _inviteText;
    /// <summary>
    /// In toggle mode, invite state is shown by swapping two images. The text label and the
    /// button's interactable flag are left alone.
    /// </summary>
    [SerializeField] private bool _isToggle;
    [SerializeField] private Image _toggleOffImage;
    [SerializeField] private Image _toggleOnImage;

    public event FriendInvitedHandler InvitePressed;

    public ProfileData Profile { get; private set; }
    public UserPresenceData Presence { get; private set; }
    public bool Invited { get; private set; }

    protected override void Awake()
    {
      base.Awake();

      // Serialized references may be unassigned, so every use is guarded.
      if (_inviteButton != null)
      {
        _inviteButton.onClick.AddListener(OnFriendInvitePressed);
      }
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();

      if (_inviteButton != null)
      {
        _inviteButton.onClick.RemoveListener(OnFriendInvitePressed);
      }
    }

    public void Populate(IBadgeAtlas badgeAtlas, ClanAtlas clanAtlas, IRankAtlas rankAtlas, CustomColors customColors, ProfileData friendData, ClanData clanData, UserPresenceData presence, bool inSameGame)
    {
      // A null profile returns before anything is written, so a reused pooled row keeps whatever
      // it showed before.
      if (friendData == null)
      {
        return;
      }

      // Invited is cleared because a pooled row may still carry the invited flag from its last
      // friend.
      Invited = false;
      _inSameGame = inSameGame;
      Profile = friendData;
      Presence = presence;

      if (_rankImage != null)
      {
        _rankImage.sprite = rankAtlas.GetSprite(friendData.LevelID);
      }

      if (_rankText != null)
      {
        _rankText.text = friendData.LevelID.ToString();
      }

      bool isOnline = false;
      bool isInGame = false;
      if (presence != null)
      {
        isOnline = presence != null && presence.IsOnline;
        // A non-zero room ID marks the friend as in a game here even when IsOnline is false.
        isInGame = presence.RoomID != 0;
      }
      _friendUI?.Populate(badgeAtlas, clanAtlas, friendData, clanData, isOnline, isInGame);

      RefreshInviteButton();
    }

    public void SetOnline(UserPresenceData presence, bool inSameGame)
    {
      _inSameGame = inSameGame;
      Presence = presence;
      bool isOnline = false;
      bool isInGame = false;
      if (presence != null)
      {
        isOnline = presence != null && presence.IsOnline;
        isInGame = presence.RoomID != 0;
      }
      _friendUI?.SetOnline(isOnline, isInGame);

      RefreshInviteButton();
    }

    public void SetInvited(bool invited)
    {
      Invited = invited;

      RefreshInviteButton();
    }

    /// <summary>
    /// Label priority is same game, then invited, then invite. For example, Invited and _inSameGame
    /// both true shows "IN GAME" with the button disabled.
    /// </summary>
    private void RefreshInviteButton()
    {
      if (_isToggle)
      {
        _toggleOffImage?.gameObject.SetActive(!Invited);
        _toggleOnImage?.gameObject.SetActive(Invited);
        return;
      }

      if (_inviteText != null)
      {
        if (_inSameGame)
        {
          _inviteText.text = InGameText;
        }
        else if (Invited)
        {
          _inviteText.text = InvitedText;
        }
        else
        {
          _inviteText.text = InviteText;
        }
      }

      if (_inviteButton != null)
      {
        // The button is clickable only while the friend is neither invited nor already in this
        // game.
        _inviteButton.interactable = !Invited && !_inSameGame;
      }
    }

    private void OnFriendInvitePressed()
    {
      InvitePressed?.Invoke(this);
    }

    /// <summary>
    /// The handler passes the row itself, so one list method can serve every row.
    /// </summary>
    public delegate void FriendInvitedHandler(FriendInviteEntry entry);
  }
}
