/*
 * Drives the name tag shown above an actor: a text label plus a sprite background whose width
 * follows the name length. SetName stores the plain name, and SetStreak and ClearStreak rebuild
 * the label from it, so SetName must run first or the label shows only the streak. Colors come
 * from the CustomColors asset, and placement is a fixed offset under the given parent.
 */
using Source.Core.Util;
using SYBEVAN;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.Objects
{
    public sealed class AliasName : SYBEVANBehaviour
    {
        [SerializeField] private TMP_Text _aliasName;
        [SerializeField] private SpriteRenderer _background;
        [SerializeField] private CustomColors _customColors;

        private const float MinNameLength = 1.5f;
        private const float MaxNameLength = 7.0f;
        private static readonly Vector3 AliasOffSet = new Vector3(0.0f, 2.1f, 0.0f);

        private string _name = string.Empty;
        
        public string Name
        {
            get { return _name; }
        }

        public void SetName(string name)
        {
            _name = name;
            _aliasName.text = name;
            var size = _background.size;
            // Width is half the character count, truncated to int and then clamped to 1.5..7:
            // "Player" (6 characters) gives 3, 3 characters give 1 and then 1.5, 20 characters
            // give 10 and then 7. A null name throws here.
            var fromNameLength = (int) (name.Length * 0.5f);
            size.x = Mathf.Clamp(fromNameLength, MinNameLength, MaxNameLength);
            _background.size = size;
        }

        public void SetStreak(int streak)
        {
            _aliasName.text = $"<b>{streak}x</b>\n" + _name;
        }

        public void ClearStreak()
        {
            _aliasName.text = _name;
        }

        public void SetTeamColor(bool friendly, bool ownedByLocalPlayer)
        {
            if (!ownedByLocalPlayer)
            {
                _aliasName.color = friendly ? _customColors.FriendlyAlias.Text : _customColors.EnemyAlias.Text;
                _background.color = friendly
                    ? _customColors.FriendlyAlias.Background
                    : _customColors.EnemyAlias.Background;
            }
            else
            {
                _aliasName.color = _customColors.LocalPlayerAlias.Text;
                _background.color = _customColors.LocalPlayerAlias.Background;
            }
        }

        internal void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }

        internal void SetParent(Transform parent)
        {
            _transform.Parent(parent, AliasOffSet, Quaternion.identity, Vector3.one);
        }
    }
}
