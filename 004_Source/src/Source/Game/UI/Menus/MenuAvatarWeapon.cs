/*
 * Menu view of a weapon model that keeps its animator's Show bool matched to the inherited _show
 * flag. The flag is reapplied when the object is enabled and after each show or scaling call.
 * MenuAvatar shows the weapon in place, plays WarpIn and reads EndEffector and
 * OneHandedWeaponStance to set the avatar's IK.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Source.Game.UI.Menus
{
    [SelectionBase]
    public sealed class MenuAvatarWeapon : MenuModelView
    {
        private static readonly int WarpInHash = Animator.StringToHash("WarpIn");
        private static readonly int ShowHash = Animator.StringToHash("Show");

        [SerializeField] private Animator _animator;
        [SerializeField, FormerlySerializedAs("_placement")] private HRListPlacement _listPlacement;
        [SerializeField] private Renderer _wipeRenderer;
        [SerializeField] private Transform _endEffector;
        [SerializeField] private bool _oneHandedWeaponStance;

        public bool OneHandedWeaponStance => _oneHandedWeaponStance;

        public Transform EndEffector => _endEffector;

        public Animator Animator => _animator;

        public Material Material => _renderer.material;

        protected override void Awake()
        {
            base.Awake();
            if (_animator == null)
            {
                LogError("no animator reference set! GameObject: {0}", name);
            }
        }

        /// <summary>
        /// Reapplies the Show bool on every enable, so the animator matches _show after the object
        /// has been inactive.
        /// </summary>
        private void OnEnable()
        {
            RefreshAnimator();
        }

        public void WarpIn()
        {
            if (_animator != null)
            {
                _animator.SetTrigger(WarpInHash);
            }
        }

        /// <summary>
        /// Unlike ShowInPlace, this also moves the model to the list placement and records that
        /// rotation as the origin rotation.
        /// </summary>
        public void ShowForList(bool show = true)
        {
            _show = show;
            RefreshAnimator();
            _transform.localPosition = _listPlacement.Position;
            _transform.localRotation = _listPlacement.Rotation;
            _transform.localScale = _listPlacement.Scale;
            _originRotation = _listPlacement.Rotation;
        }

        /// <summary>
        /// Leaves the transform where the caller put it, for example parented to an avatar bone.
        /// </summary>
        public void ShowInPlace(bool show = true)
        {
            _show = show;
            RefreshAnimator();
        }

        private void RefreshAnimator()
        {
            if (_animator != null)
            {
                _animator.SetBool(ShowHash, _show);
            }
        }

        /// <summary>
        /// A null material still goes to the base class but is not copied to the wipe renderer.
        /// </summary>
        public override void SetMaterial(Material iBLMaterial)
        {
            base.SetMaterial(iBLMaterial);
            if(_wipeRenderer != null && iBLMaterial != null)
            {
                _wipeRenderer.material = iBLMaterial;
            }
        }

        /// <summary>
        /// The base show call runs first, and then the animator is brought back in line with _show.
        /// </summary>
        public override void ShowAutoScaleToBounds(BoxCollider colliderToMatch)
        {
            base.ShowAutoScaleToBounds(colliderToMatch);
            RefreshAnimator();
        }

        public override void ShowScaledToBounds(Bounds worldSpaceDisplayAreaBounds)
        {
            base.ShowScaledToBounds(worldSpaceDisplayAreaBounds);
            RefreshAnimator();
        }
    }
}
