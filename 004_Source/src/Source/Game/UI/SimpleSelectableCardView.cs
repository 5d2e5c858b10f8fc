using Source.Game.UI.Menus;
using UnityEngine;
using UnityEngine.UI;
using SYBEVAN;

namespace Source.Game.UI
{
  /// <summary>
  /// A Card View with simple Select states. Subscribe to the
  /// event and get a callback after the card has animated.
  /// </summary>
  public sealed class SimpleSelectableCardView : SYBEVANBehaviour
  {
    public delegate void CardSelectedHandler();
    public event CardSelectedHandler CardSelected;

    [SerializeField]
    private PressedButton _button;      // Pressable button for the card.
    [SerializeField]
    private CardView _cardView;         // Cards display container.

    public CardView Card
    {
      get
      {
        return _cardView;
      }
    }

    protected override void Awake()
    {
      base.Awake();
      if (_button != null)
      {
        // The press fires on pointer down rather than click. It is unsubscribed in OnDestroy to
        // match.
        _button.PointerDown += OnSlotSelected;
      }
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();

      // Releases the card's sprite when this view is destroyed.
      if (_cardView != null)
      {
        _cardView.ClearSprite();
      }

      if (_button != null)
      {
        _button.PointerDown -= OnSlotSelected;
      }
    }

    private void OnSlotSelected()
    {
      // Subscribers are called with no card argument. They must capture which card they subscribed
      // to.
      if (CardSelected != null)
      {
        CardSelected();
      }
    }
  }
}
