using UnityEngine;
using SYBEVAN;

namespace Source.Game.UI
{
  /// <summary>
  /// Offsets a list content containing an unspecified number of entries to a selected entry.
  /// </summary>
  public sealed class ScrollSnap : SYBEVANBehaviour
  {
    [SerializeField]
    private RectTransform _listScroll;
    [SerializeField]
    private RectTransform _listContent;

    /// <summary>
    /// Snap to the given transform.
    /// </summary>
    /// <param name="entry">The view element to snap to.</param>
    public void SnapTo(Transform entry)
    {
      if (_listContent == null || _listScroll == null || entry == null)
      {
        return;
      }

      // Layout must be current, or entry positions may be stale for newly added entries.
      Canvas.ForceUpdateCanvases();

      // Shifts content so the entry's pivot lands at the viewport centre. This assumes a top-left
      // pivot on _listScroll. Example: a 400×300 viewport adds (200, -150).
      _listContent.anchoredPosition =
        (Vector2)_listScroll.InverseTransformPoint(_listContent.position)
        - (Vector2)_listScroll.InverseTransformPoint(entry.position)
        + new Vector2(_listScroll.rect.width / 2f, -_listScroll.rect.height / 2f);
    }
  }
}
