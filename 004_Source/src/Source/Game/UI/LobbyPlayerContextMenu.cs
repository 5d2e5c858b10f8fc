/*
 * Per-player menu in a lobby that stores the player's user ID, level and whether they are human.
 * Presses on its add-friend, profile and menu buttons are relayed as events that carry the menu
 * itself. Init must be called to set these values before handlers read them. ToggleButtonRenderers
 * hides or shows the buttons through alpha and raycast targeting instead of deactivating objects,
 * and stores the result in IsShowing. Button listeners are added in Awake and removed in
 * OnDestroy.
 */
using Source.Core.Util;
using Source.Game.Atlases;
using Source.Game.UI.Menus.CustomGames;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI
{
  public class LobbyPlayerContextMenu : MonoBehaviour
  {

    public event FriendButtonClickEvent FriendButtonClicked;
    public event ProfileButtonClickEvent ProfileButtonClicked;
    public event ContextMenuButtonClickEvent ContextMenuClicked;

    [SerializeField] private PressedButton _addFriendButton;
    [SerializeField] private PressedButton _profileButton;
    [SerializeField] private SpritelessButton _contextMenuButton;
    [SerializeField] private Image _buttonBacking;
    [SerializeField] private Image _addFriendButtonImage;
    [SerializeField] private Image _profileButtonImage;
    /// <summary>
    /// Spinner targets are not used in this class; they are exposed through properties for other
    /// code.
    /// </summary>
    [SerializeField] private SpinnerTarget _addFriendButtonSpinnerTarget;
    [SerializeField] private SpinnerTarget _profileButtonSpinnerTarget;

    private int _userID;
    private int _levelID;
    private bool _isHuman;
    
    public int UserID => _userID;

    public int LevelID => _levelID;
    
    public bool IsHuman => _isHuman;
    
    public SpinnerTarget AddFriendButtonSpinnerTarget => _addFriendButtonSpinnerTarget;
    
    public SpinnerTarget ProfileButtonSpinnerTarget => _profileButtonSpinnerTarget;

    /// <summary>
    /// Public setter, so callers can change this without changing the button visuals.
    /// </summary>
    public bool IsShowing { get; set; }

    private void Awake()
    {
      _addFriendButton.onClick.AddListener(OnFriendButtonClicked);
      _profileButton.onClick.AddListener(OnProfileButtonClicked);

      _contextMenuButton.OnButtonClicked += OnContextMenuButtonClicked;
    }

    private void OnDestroy()
    {
      _addFriendButton.onClick.RemoveListener(OnFriendButtonClicked);
      _profileButton.onClick.RemoveListener(OnProfileButtonClicked);

      _contextMenuButton.OnButtonClicked -= OnContextMenuButtonClicked;
    }

    public void Init(int userID, int levelID, bool isHuman)
    {
      // Logs the values on every Init call.
      Debug.Log($"Initializing user id {userID} Level ID {levelID}");
      _userID = userID;
      _levelID = levelID;
      _isHuman = isHuman;
    }

    /// <summary>
    /// Alpha 0 with raycasting off keeps the objects active and in the layout, yet invisible and
    /// unclickable. The backing image only has its alpha changed.
    /// </summary>
    public void ToggleButtonRenderers(bool show)
    {
      float alpha = show ? 1 : 0;
      _buttonBacking.SetAlpha(alpha);
      _addFriendButtonImage.SetAlpha(alpha);
      _addFriendButtonImage.raycastTarget = show;
      _profileButtonImage.SetAlpha(alpha);
      _profileButtonImage.raycastTarget = show;
      
      IsShowing = show;
    }
    
    /// <summary>
    /// Affects only the menu button; the other two keep their own interactable state.
    /// </summary>
    public void ToggleContextMenuInteractibility(bool interactable)
    {
      _contextMenuButton.Interactable = interactable;
    }
    
    /// <summary>
    /// Affects only the add-friend button; the profile button is unchanged.
    /// </summary>
    public void TogglFriendButtonInteractibility(bool interactable)
    {
      _addFriendButton.interactable = interactable;
    }
    
    private void OnProfileButtonClicked()
    {
      ProfileButtonClicked?.Invoke(this);
    }

    private void OnFriendButtonClicked()
    {
      FriendButtonClicked?.Invoke(this);
    }

    private void OnContextMenuButtonClicked()
    {
      ContextMenuClicked?.Invoke(this);
    }
  }
}
