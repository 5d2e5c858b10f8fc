using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SYBEVAN;
using SYBEVAN.DependencyInjection;

namespace Source.Game.UI {
  /// <summary>
  /// Translates a ScrollView to position elements as a carousel list. Supports horizontal and vertical settings.
  ///
  /// </summary>
  public sealed class ScrollCarousel : SYBEVANBehaviour, IBeginDragHandler, IEndDragHandler, IPointerClickHandler {
    [SerializeField]
    private ScrollRect _scrollRect;  //The ScrollView to populate and apply snap calculations on.
    [SerializeField]
    private Transform _content;  //the layout group component attached to the scroll views content.
    [SerializeField]
    private float ScrollRate = 7.5f;  // the scroll rate for the slow scroll phase.

    private List<RectTransform> _elements = null;
    /// <summary>
    /// Taken from the first element only, so all elements are taken to share one width. It stays 0
    /// until RefreshContent finds an element, so the index-change check below can't fire.
    /// </summary>
    private float _elementWidth = 0;
    private bool _isDragging = false;
    private bool _isLerping = false;
    private Vector3 _lerpTarget = default(Vector3);
    private int _lerpTargetIndex = 0;
    private bool _hasSetLerpIndex = false;

    public delegate void IndexChangedHandler(int index);
    public delegate void FocusedHandler();

    /// <summary>
    /// Subscribe to this event to get update messages when the current carousel index has changed.
    /// </summary>
    public event IndexChangedHandler IndexChanged;

    /// <summary>
    /// Subscribe to this message to get update messages when the user has interacted with the carousel.
    /// </summary>
    public event FocusedHandler Focused;

    /// <summary>
    /// The currently focused index of the scroll carousel.
    /// </summary>
    public int CurrentIndex { get; private set; }

    protected override void Awake() {
      base.Awake();
      _elements = new List<RectTransform>();
    }

    private void Update()
    {
      if (_content != null && _isLerping)
      {
        // Exponential ease toward the target. It stops once within 0.05 units, so it never has to
        // reach it exactly.
        _content.localPosition = Vector3.Lerp(_content.localPosition, _lerpTarget, ScrollRate * Time.deltaTime);
        if (Vector3.Distance(_content.localPosition, _lerpTarget) < 0.05f)
        {
          _isLerping = false;
        }
        // IndexChanged fires once per ScrollTo, as soon as the content is within half an element
        // of the target, before the lerp ends.
        if(!_hasSetLerpIndex && Vector3.Distance(_content.localPosition, _lerpTarget) < _elementWidth / 2)
        {
          _hasSetLerpIndex = true;
          SetIndex(_lerpTargetIndex);
        }
      }
    }

    /// <summary>
    /// Refreshes the scroll views list element.
    /// </summary>
    public void RefreshContent()
    {
      if (_content == null)
      {
        return;
      }
      _elements.Clear();

      foreach (Transform t in _content)
      {
        RectTransform rect = t as RectTransform;
        if (rect != null)
        {
          _elements.Add(rect);
        }
      }
      // Forces a layout rebuild so widths and positions read afterwards reflect the layout this
      // frame.
      LayoutRebuilder.ForceRebuildLayoutImmediate(_content as RectTransform);

      if (_elements.Count > 0)
      {
        _elementWidth = _elements[0].rect.width;
      }
    }

    /// <summary>
    /// Moves back to the content position and selects the given element index.
    /// </summary>
    /// <param name="index">The index to move to.</param>
    public void SnapTo(int index)
    {
      if (index < 0 || index >= _elements.Count)
      {
        LogError("The index is out of range: " + index);
        return;
      }

      if (_scrollRect != null)
      {
        // Velocity is zeroed so ScrollRect inertia does not fight the placement.
        _scrollRect.velocity = Vector2.zero;
      }
      if (_content != null)
      {
        _content.localPosition = -_elements[index].localPosition;
      }
      SetIndex(index);
    }

    public void ScrollTo(int index)
    {
      if (index < 0 || index >= _elements.Count)
      {
        LogError("The index is out of range: " + index);
        return;
      }

      if (_scrollRect != null)
      {
        _scrollRect.velocity = Vector2.zero;
      }
      _isLerping = true;
      _lerpTarget = -_elements[index].localPosition;
      _lerpTargetIndex = index;
      _hasSetLerpIndex = false;
    }
  
    private void SetIndex(int index)
    {
      CurrentIndex = index;

      if (IndexChanged != null)
      {
        IndexChanged(index);
      }
    }

    private int FindClosestIndex(Vector3 localPosition)
    {
      float prevDist = float.PositiveInfinity;
      int closestIndex = 0;
      for (int i = 0; i < _elements.Count; ++i)
      {
        // Content is negated because content offset -p centres the element at p. Ties keep the
        // lower index.
        float dist = Vector3.Distance(-localPosition, _elements[i].localPosition);
        if (dist < prevDist)
        {
          prevDist = dist;
          closestIndex = i;
        }
      }

      return closestIndex;
    }

    private Vector3 GetDisplacement(Vector2 velocity, float decelerationRate)
    {
      // Rough estimate of how far inertia would carry the content. Example: velocity 100 with rate
      // 0.135 gives about 100·e^-1.135 ≈ 32.
      return velocity * Mathf.Exp(-(1f + decelerationRate));
    }

    /// <summary>
    /// Handles the starting beginning of a drag navigation.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
      EventSystem.current.SetSelectedGameObject(gameObject);
      if (Focused != null)
      {
        Focused();
      }
      _isLerping = false;
      _isDragging = true;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
      // Clicks ending a drag are ignored so a drag doesn't also select the element under the
      // pointer.
      if (!_isDragging)
      {
        GameObject clickedObject = eventData.pointerPressRaycast.gameObject;
        if (clickedObject != null)
        {
          EventSystem.current.SetSelectedGameObject(gameObject);
          if (Focused != null)
          {
            Focused();
          }

          Transform tClickedObject = clickedObject.transform;
          int count = _elements.Count;
          for (int i = 0; i < count; ++i)
          {
            // Only a hit on an element's own root transform counts. Hits on its child graphics
            // match nothing.
            if (tClickedObject == _elements[i])
            {
              ScrollTo(i);
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Handles the ending of a drag navigation.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
      _isDragging = false;

      if (_scrollRect == null || _content == null)
      {
        return;
      }

      // XOR is true only when exactly one axis is on. With both or neither, the closest-element
      // projection is ambiguous.
      if (!(_scrollRect.horizontal ^ _scrollRect.vertical))
      {
        LogError("Must enable exactly 1 axis for the scroll carousel to function");
        return;
      }

      Vector3 displacment = GetDisplacement(_scrollRect.velocity, _scrollRect.decelerationRate);

      // Snaps to where inertia would have ended, not where the drag was released.
      int closestIndex = FindClosestIndex(_content.localPosition + displacment);
      ScrollTo(closestIndex);
    }
  }
}
