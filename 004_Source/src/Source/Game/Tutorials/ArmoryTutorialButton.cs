/*
 * Opens an armory tutorial popup when this object is pressed, through the PressedButton's
 * PointerEnter event or a touch or held mouse button whose raycast hits this transform. Nothing
 * opens while the FTUE service is active or while this button's previous popup still exists. Each
 * opening stores a PlayerPrefs flag keyed by the tutorial type's name, which CheckTutorial reads
 * to open the popup on first visit.
 */
using Source.Core.FTUE;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.Tutorials
{
    public sealed class ArmoryTutorialButton : SYBEVAN.SYBEVANBehaviour
    {
        string _typeName;
        Camera _mainCamera;
        ArmoryTutorialPopup _visiblePopup;

        [SerializeField]
        ArmoryTutorialType _type;
        [SerializeField]
        PressedButton _button;
        [SerializeField]
        ArmoryTutorialPopup _popup;
        [SerializeField]
        Collider _bounds;

        protected override void Awake()
        {
            base.Awake();

            _mainCamera = Camera.main;
            _typeName = _type.ToString();

            _button.PointerEnter += OnTutorialButtonClicked;
        }

        void Update()
        {
            if (isActiveAndEnabled)
            {
                // Re-raycasts every frame the press is held; the _visiblePopup check in
                // OnTutorialButtonClicked keeps this from spawning duplicates.
                if (Input.touchCount > 0 || Input.GetMouseButton(0))
                {
                    Vector3 inputPosition = Vector3.zero;

                    inputPosition = Input.touchCount > 0 ? (Vector3)Input.touches[0].position : Input.mousePosition;

                    Ray ray = _mainCamera.ScreenPointToRay(inputPosition);
                    if (Physics.Raycast(ray, out RaycastHit hit))
                    {
                        if (hit.transform == _transform)
                        {
                            OnTutorialButtonClicked();
                        }
                    }
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _button.PointerEnter -= OnTutorialButtonClicked;
        }

        public void CheckTutorial()
        {
            // Absent keys read as 0, so the popup opens until some opening has stored 1.
            bool seen = PlayerPrefs.GetInt(_typeName, 0) == 1;
            if (!seen)
            {
                OnTutorialButtonClicked();
            }
        }

        void OnTutorialButtonClicked()
        {
            if (FTUEService.Instance?.IsActive == true)
            {
                return;
            }

            // Unity's overloaded == treats a destroyed popup as null, so after the popup closes
            // itself a new one can open.
            if (_visiblePopup == null)
            {
                PlayerPrefs.SetInt(_typeName, 1);
                PlayerPrefs.Save();
                _visiblePopup = Instantiate(_popup);
            }
        }
    }
}
