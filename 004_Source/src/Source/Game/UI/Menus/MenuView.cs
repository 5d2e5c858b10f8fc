/*
 * Abstract base for menu screens that shows or hides a panel and its linked 3D scene objects, and
 * slides both between an in-view slot and off-screen slots. ActivatePanel toggles the Canvas (or
 * the GameObject) and the registered 3D objects, whose first-seen visibility it remembers.
 * PlaceScreen moves the anchors and shifts each 3D object from the world position cached when it
 * was registered. TransitionIn and TransitionOut animate placement through one shared coroutine
 * while the spinner blocker is raised, then call the OnMenuActive or OnMenuDeactivated hook. Awake
 * must run before Initialize, ActivatePanel or PlaceScreen, because it fills the position cache
 * and the rect reference they use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.Tweens;
using Source.Core.Util;
using Source.Game.UI.Signals;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// ReSharper disable ForCanBeConvertedToForeach
// ReSharper disable ArrangeStaticMemberQualifier
// ReSharper disable ArrangeObjectCreationWhenTypeEvident

namespace Source.Game.UI.Menus
{
	public abstract class MenuView : SYBEVANBehaviour, IInitialize, IDisplayable
	{
		#region Private Variables

		/// <summary>
		/// Set in Awake by casting _transform; it stays null if the object has no RectTransform,
		/// which Awake logs.
		/// </summary>
		protected RectTransform _rectTransform;
		/// <summary>
		/// Index-aligned with _registered3d: entry i is the base world position of object i.
		/// PlaceScreen adds offsets to these values rather than to current positions, so repeated
		/// placements do not accumulate.
		/// </summary>
		private List<Vector3> _cached3dPositions;
		/// <summary>
		/// Snapshot of each registered object's activeSelf, taken on the first ActivatePanel call
		/// and restored whenever the panel is activated.
		/// </summary>
		protected bool[] _cached3dVisibility;
		protected bool _isVisible;
		protected bool _inView;
		/// <summary>
		/// The running slide, if any. TransitionIn and TransitionOut stop it before starting
		/// another, and LerpCoroutine clears it when it finishes.
		/// </summary>
		protected SYBEVANCoroutine _coroutine;
		/// <summary>
		/// Written by GetPlacementData as a side effect and added to 3D positions only when _id is
		/// ScreenId.Lobby.
		/// </summary>
		private Vector3 _lobbyDisplacement;
		private List<UIRenderable> _uIRenderables;

		#endregion

		#region Inspector

		[SerializeField] protected int _verticalOffset;
		[SerializeField] protected ScreenId _id;
		[SerializeField] private List<GameObject> _registered3d;
		[SerializeField] private RectTransform _overrideTransform;
		[SerializeField] private RectTransform _contentsOverride;
		[SerializeField] protected bool _hideNavigation;
		[SerializeField] protected bool _nonLegacy;
		[SerializeField] private Canvas _canvas;
		[SerializeField] private bool _showPlayerAvatar;
		/// <summary>
		/// -1 means no drag is in progress. Only the pointer that began the drag may rotate the
		/// avatar.
		/// </summary>
		protected int _pointerId = -1;
		#endregion

		#region Properties

		public ScreenId Id => _id;
		public int VerticalOffset => _verticalOffset;
		public bool ShowPlayerAvatar => _showPlayerAvatar;
		/// <summary>
		/// Read-only view, so the list can only change through the register methods, which keep
		/// _cached3dPositions aligned.
		/// </summary>
		public ReadOnlyCollection<GameObject> Registered3d => _registered3d.AsReadOnly();
		public RectTransform RectTransform => _rectTransform;
		public bool Visible => _isVisible;
		public bool HideNavigation => _hideNavigation;
		/// <summary>
		/// Created on first access; the transition hooks read the backing field, so they do nothing
		/// if this was never touched.
		/// </summary>
		public List<UIRenderable> UIRenderables
		{
			get
			{
				if (_uIRenderables == null)
					_uIRenderables = new List<UIRenderable>();
				return _uIRenderables;
			}
		}
		public bool NonLegacy => _nonLegacy;

		#endregion

		[Inject] protected Camera Camera { get; set; }
		[Inject] protected UIRootController Roots { get; set; }
		[Inject] protected RequestActiveMenuSignal RequestActiveMenuSignal { get; set; }
		[Inject] public ValidRenderArea ValidRenderArea { get; set; }
		[Inject] protected MenuAvatarShowcase AvatarShowcase { get; set; }
		[Inject] protected SpinnerBlocker Blocker { get; set; }

		#region MonoBehaviour

		protected override void Awake()
		{
			base.Awake();

			_rectTransform = _transform as RectTransform;
			_cached3dPositions = new List<Vector3>();
			if (_registered3d != null)
			{
				for (var i = 0; i < _registered3d.Count; i++)
				{
					_cached3dPositions.Add(_registered3d[i].transform.position);
				}
			}

			if (_rectTransform == null)
			{
				LogError("Add a rect transform to this object! GameObject: {0}", name);
			}
		}

		#endregion Monobehaviour

		#region IInitailize

		/// <summary>
		/// worldPositionStays is false, so the rect keeps its local anchors and offsets under
		/// MenuRoot instead of being adjusted to hold its world position.
		/// </summary>
		public virtual void Initialize()
		{
			_rectTransform.SetParent(Roots.MenuRoot, false);
		}

		#endregion IInitailize

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Roots = null;
			Camera = null;
			ValidRenderArea = null;
			_isVisible = false;
			_inView = false;
		}

		#region Menu Activation

		/// <summary>
		/// Only snaps the screen to InView when display is true; otherwise the anchors stay
		/// wherever they last were.
		/// </summary>
		public void Display(bool display = false)
		{
			ActivatePanel(true);
			if (display)
			{
				PlaceScreen(ScreenPlacement.InView);
			}
		}

		/// <summary>
		/// The default false hides the panel. Disabling only the Canvas stops drawing but leaves
		/// the GameObject and its components running.
		/// </summary>
		public virtual void ActivatePanel(bool isActive = false)
		{
			if (_canvas != null)
			{
				_canvas.enabled = isActive;
			}
			else
			{
				gameObject.SetActive(isActive);
			}

			// The snapshot is taken once, so later activations restore the visibility the objects
			// had at the very first call.
			if (_cached3dVisibility == null)
			{
				_cached3dVisibility = new bool[_registered3d.Count];
				for (var i = 0; i < _registered3d.Count; i++)
				{
					var registeredObject = _registered3d[i];
					_cached3dVisibility[i] = registeredObject.activeSelf;
				}
			}

			if (!isActive)
			{
				for (var i = 0; i < _registered3d.Count; i++)
				{
					var registeredObject = _registered3d[i];
					registeredObject.SetActive(isActive);
				}
			}
			else
			{
				// Min keeps indexes valid when the list size has changed since the snapshot. For
				// example, with a snapshot of 3 entries and 4 registered objects, the fourth
				// object is left as it is.
				var min = Mathf.Min(_cached3dVisibility.Length, _registered3d.Count);
				for (var i = 0; i < min; i++)
				{
					var registeredObject = _registered3d[i];
					registeredObject.SetActive(_cached3dVisibility[i]);
				}
			}

			_isVisible = isActive;
		}

		#endregion

		/// <summary>
		/// The world position captured here becomes the base that PlaceScreen offsets from later
		/// on.
		/// </summary>
		public void Register3DElement(GameObject objectToRegister)
		{
			_registered3d.Add(objectToRegister);
			_cached3dPositions.Add(objectToRegister.transform.position);
			if (_registered3d.Count != _cached3dPositions.Count)
			{
				_logger.LogError("_registered3d.Count != _cached3dPositions , Ensure that 3D element registering/unregistering is only done via the designated methods!");
			}
		}

		/// <summary>
		/// Removes the same index from both lists, which keeps the position cache aligned.
		/// </summary>
		public void Unregister3DElement(GameObject objectToUnregister)
		{
			var indexOf = _registered3d.IndexOf(objectToUnregister);
			if (indexOf == -1)
			{
				_logger.LogError("Attempted to unregister an unregistered 3d element");
				return;
			}

			_registered3d.RemoveAt(indexOf);
			_cached3dPositions.RemoveAt(indexOf);

			if (_registered3d.Count != _cached3dPositions.Count)
			{
				_logger.LogError("_registered3d.Count != _cached3dPositions , Ensure that 3D element registering/unregistering is only done via the designated methods!");
			}
		}

		/// <summary>
		/// Only forgets the objects; it does not destroy them or reset _cached3dVisibility.
		/// </summary>
		protected void UnregisterAll3dElements()
		{
			_registered3d.Clear();
			_cached3dPositions.Clear();
		}

		protected void SetAllRegistered3DElementsActive(bool isActive)
		{
			for (int i = _registered3d.Count, j = 0; j < i; j++)
			{
				_registered3d[j].SetActive(isActive);
			}
		}

		/// <summary>
		/// Unity's Destroy takes effect at the end of the frame, but the lists are cleared at once.
		/// </summary>
		protected void DestroyAllRegistered3dElements()
		{
			for (int i = _registered3d.Count, j = 0; j < i; j++)
			{
				Destroy(_registered3d[j]);
			}

			_registered3d.Clear();
			_cached3dPositions.Clear();
		}

		/// <summary>
		/// Maps a placement to the root's slot data and sets the lobby displacement to 10 units in
		/// the same direction. An unknown value logs an error and returns a default PlacementData
		/// with zero anchors and offset.
		/// </summary>
		private PlacementData GetPlacementData(ScreenPlacement placement)
		{
			PlacementData placementData = new PlacementData();
			switch (placement)
			{
				case ScreenPlacement.InView:
					placementData = Roots.InView;
					_lobbyDisplacement = Vector3.zero;
					break;
				case ScreenPlacement.Above:
					placementData = Roots.Above;
					_lobbyDisplacement = Vector3.up * 10;
					break;
				case ScreenPlacement.Right:
					placementData = Roots.Right;
					_lobbyDisplacement = Vector3.right * 10;
					break;
				case ScreenPlacement.Below:
					placementData = Roots.Below;
					_lobbyDisplacement = Vector3.down * 10;
					break;
				case ScreenPlacement.Left:
					placementData = Roots.Left;
					_lobbyDisplacement = Vector3.left * 10;
					break;
				default:
					_logger.LogError("Unsupported placement type!");
					break;
			}
			return placementData;
		}

		/// <summary>
		/// Gives every renderable the normal render stencil. menuContext is not used here and is
		/// passed through for overrides.
		/// </summary>
		protected virtual void OnMenuTransitionIn(object menuContext)
		{
			if (_uIRenderables != null && _uIRenderables.Count > 0)
			{
				for (int i = 0; i < _uIRenderables.Count; i++)
				{
					UIRenderable uIRenderable = _uIRenderables[i];
					uIRenderable.SetStencilInfo(ValidRenderArea.RenderStencilInfo);
				}
			}
		}

		/// <summary>
		/// A renderable keeps drawing only if it has bounds and its collision rect lies inside the
		/// valid render area; all others get the don't-render stencil.
		/// </summary>
		protected virtual void OnMenuTransitionOut()
		{
			if (_uIRenderables != null && _uIRenderables.Count > 0)
			{
				for (int i = 0; i < _uIRenderables.Count; i++)
				{
					UIRenderable uIRenderable = _uIRenderables[i];
					if (uIRenderable.Bounds != null && ValidRenderArea.IsInValidRenderRect(uIRenderable.CollisionRect))
					{
						uIRenderable.SetStencilInfo(ValidRenderArea.RenderStencilInfo);
					}
					else
					{
						uIRenderable.SetStencilInfo(ValidRenderArea.DontRenderStencilInfo);
					}
				}
			}
		}
		protected virtual void OnMenuActive()
		{
		}

		protected virtual void OnMenuDeactivated()
		{
		}

		#region Positionining/Animation

		protected virtual void PlaceScreen(ScreenPlacement placement)
		{
			_inView = placement == ScreenPlacement.InView ? true : false;
			PlaceScreen(GetPlacementData(placement));
		}

		/// <summary>
		/// Sets each 3D position to its cached position plus offset3d. For example, cached (1,0,5)
		/// with offset (0,20,0) gives (1,20,5); on the Lobby screen placed Above, the extra up*10
		/// makes it (1,30,5).
		/// </summary>
		protected void PlaceScreen(PlacementData screenPosition)
		{
			var offset = screenPosition.offset3d;
			if (_cached3dPositions != null)
			{
				// _cached3dPositions has an entry per prop: Awake caches the inspector props and
				// Register3DElement adds the rest.
				for (int i = 0; i < _registered3d.Count; i++)
				{
					var originalValue = _cached3dPositions[i];
					var newPosition = _registered3d[i].transform.position;
					newPosition.x = originalValue.x + offset.x;
					newPosition.y = originalValue.y + offset.y;
					newPosition.z = originalValue.z + offset.z;
					if (_id == ScreenId.Lobby)
					{
						newPosition += _lobbyDisplacement;
					}
					_registered3d[i].transform.position = newPosition;
				}
			}

			// Anchors go to _overrideTransform when it is set, otherwise to this rect. When
			// _contentsOverride is also set, the anchors are left unchanged.
			if (_overrideTransform != null)
			{
				if (_contentsOverride != null)
				{
					var size = _overrideTransform.sizeDelta;
					var halfwayPoint = _contentsOverride.rect.width;

					_overrideTransform.sizeDelta = size;
				}
				else
				{
					_overrideTransform.anchorMin = screenPosition.anchorMin;
					_overrideTransform.anchorMax = screenPosition.anchorMax;
				}
			}
			else
			{
				_rectTransform.anchorMin = screenPosition.anchorMin;
				_rectTransform.anchorMax = screenPosition.anchorMax;
			}
		}

		/// <summary>
		/// Blends the anchors and offset of two slots; interpolant 0.5 between anchorMin (0,1) and
		/// (0,0) gives (0,0.5). GetPlacementData runs for 'to' last, so the lobby displacement is
		/// that of the destination for the whole slide.
		/// </summary>
		protected virtual void PlaceScreen(ScreenPlacement from, ScreenPlacement to, float interpolant)
		{
			var fromPlacementData = GetPlacementData(from);
			var toPlacementData = GetPlacementData(to);

			var placementData = new PlacementData
			{
				anchorMin = Vector2.Lerp(fromPlacementData.anchorMin, toPlacementData.anchorMin, interpolant),
				anchorMax = Vector2.Lerp(fromPlacementData.anchorMax, toPlacementData.anchorMax, interpolant),
				offset3d = Vector3.Lerp(fromPlacementData.offset3d, toPlacementData.offset3d, interpolant)
			};

			PlaceScreen(placementData);
		}

		/// <summary>
		/// Runs for 0.5 seconds, advancing by frame time. The last eased interpolant is below 1, so
		/// the final PlaceScreen(to) snaps the screen exactly into its slot.
		/// </summary>
		protected virtual IEnumerator LerpCoroutine(ScreenPlacement from, ScreenPlacement to, bool showPlayerAvatar)
		{
			var elapsed = 0f;
			var duration = 0.5f;
			while (elapsed < duration)
			{
				// Eases from 0 toward 1 as elapsed nears duration, moving fast at first and
				// slowing at the end.
				var interpolant = Quart.EaseOut(elapsed, 0f, 1f, duration);
				PlaceScreen(from, to, interpolant);
				elapsed += Time.deltaTime;
				yield return null;
			}

			PlaceScreen(to);

			// Arriving in view activates the menu. Any other destination hides the panel through
			// ActivatePanel's default false.
			if (to == ScreenPlacement.InView)
			{
				if (showPlayerAvatar)
				{
					AvatarShowcase.SnapToScreenPose(_id);
				}
				OnMenuActive();
			}
			else
			{
				ActivatePanel();
				OnMenuDeactivated();
			}

			// Releases the blocker raised when the transition began, and marks that no slide is
			// running.
			Blocker.SetActive(false, "Please Wait...");
			_coroutine = null;
		}

		public virtual bool IsAnyChildMenuOpen()
		{
			return false;
		}

		public virtual void ToggleChildMenus(bool enabled)
		{
		}

		/// <summary>
		/// The transition-out hook runs first, in both the animated and the instant path.
		/// </summary>
		public void TransitionOut(MenuChangeData data)
		{
			OnMenuTransitionOut();

			if (data.Animate)
			{
				Blocker.SetActive(true, string.Empty);
				// The outgoing menu exits on the side opposite to where the incoming one enters:
				// Right goes to Left, Above goes to Below. An unsupported value keeps Above.
				var toPlacement = ScreenPlacement.Above;
				switch (data.FromPlacement)
				{
					case ScreenPlacement.Above:
						toPlacement = ScreenPlacement.Below;
						break;
					case ScreenPlacement.Right:
						toPlacement = ScreenPlacement.Left;
						break;
					case ScreenPlacement.Below:
						toPlacement = ScreenPlacement.Above;
						break;
					case ScreenPlacement.Left:
						toPlacement = ScreenPlacement.Right;
						break;
					// With FromPlacement InView the screen does not move, and LerpCoroutine then
					// calls OnMenuActive instead of hiding the panel.
					case ScreenPlacement.InView:
						toPlacement = ScreenPlacement.InView;
						break;
					default:
						LogWarning("Unsupported screen placement!");
						break;
				}

				// An interrupted slide never reaches its own blocker release; the blocker raised
				// above is released when the new coroutine ends.
				if (_coroutine != null)
				{
					_coroutine.Stop();
				}

				// The avatar is hidden only when the incoming change does not want it shown.
				if (!data.ShowPlayerAvatar)
				{
					AvatarShowcase.Hide();
				}

				_coroutine = SYBEVANStartCoroutine(LerpCoroutine(ScreenPlacement.InView, toPlacement, data.ShowPlayerAvatar));
			}
			else
			{
				// The stopped slide cannot release its blocker, so this does it before hiding the
				// panel at once.
				if (_coroutine != null)
				{
					_coroutine.Stop();
					Blocker.SetActive(false, "Please Wait...");
				}

				ActivatePanel();
				if (!data.ShowPlayerAvatar)
				{
					AvatarShowcase.Hide();
				}

				OnMenuDeactivated();
			}
		}

		public void TransitionIn(MenuChangeData data)
		{
			// The panel is made visible before placement so that the slide is drawn.
			if (!_isVisible)
			{
				ActivatePanel(true);
			}

			if (data.Animate)
			{
				// An interrupted slide is closed out by releasing its blocker and running the
				// deactivation hook before the new slide begins.
				if (_coroutine != null)
				{
					_coroutine.Stop();
					Blocker.SetActive(false, "Please Wait...");
					OnMenuDeactivated();
				}
				Blocker.SetActive(true, string.Empty);
				OnMenuTransitionIn(data.Context);
				// Slides from the side named by FromPlacement into view.
				_coroutine = SYBEVANStartCoroutine(LerpCoroutine(data.FromPlacement, ScreenPlacement.InView, data.ShowPlayerAvatar));
			}
			else
			{
				if (_coroutine != null)
				{
					_coroutine.Stop();
					Blocker.SetActive(false, "Please Wait...");
				}
				OnMenuTransitionIn(data.Context);
				PlaceScreen(ScreenPlacement.InView);
				if (data.ShowPlayerAvatar)
				{
					AvatarShowcase.SnapToScreenPose(_id);
				}
				OnMenuActive();
			}
		}
		#endregion

		#region IDragHandler
		/// <summary>
		/// The first pointer claims the drag; any other pointer is ignored until that drag ends.
		/// </summary>
		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (_pointerId == -1)
			{
				_pointerId = eventData.pointerId;
			}
			else
			{
				return;
			}
			AvatarShowcase.BeginVisualRotation(eventData.position);
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (eventData.pointerId == _pointerId)
			{
				AvatarShowcase.DragVisualRotation(eventData.position);
			}
		}

		/// <summary>
		/// Only the claiming pointer can end the drag and free _pointerId for the next one.
		/// </summary>
		public virtual void OnEndDrag(PointerEventData eventData)
		{
			if (eventData.pointerId == _pointerId)
			{
				_pointerId = -1;
				AvatarShowcase.EndVisalRotation();
			}
		}
		#endregion

		#region On Button Actions
		public virtual void OnBackButtonPressed()
		{
			RequestActiveMenuSignal.Fire(ScreenTransitionType.Pop, ScreenId.Back, true);
		}

		#endregion On Button Actions
	}
}
