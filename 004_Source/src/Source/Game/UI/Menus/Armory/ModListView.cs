/*
 * Arranges mod entries in an armory menu into groups chosen by rarity index. ModListView holds one
 * ModRarityGroup per rarity and forwards add, remove, counter and icon calls to the group at that
 * index. Each group parents an entry's transform under the first layout root that has room, shows
 * roots as they gain children and hides them when they empty. Initialize must run first, since it
 * gives the groups the logger and creates the list that OnEnable fills. SetRarityCounter must run
 * before Add for a group, because the per-root capacity starts at zero and no entry fits until it
 * is set.
 */
using System;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Armory
{
    public sealed class ModListView : SYBEVANBehaviour, IInitialize
    {
        [SerializeField] private ModRarityGroup[] _rarityLists;

        /// <summary>
        /// Filled by OnEnable with every LayoutSectionController under this object, and used by
        /// ToggleLayoutControllers.
        /// </summary>
        private System.Collections.Generic.List<LayoutSectionController> _layoutControllers;

        public int NumberOfRarityCategories => _rarityLists.Length;
        public void Initialize()
        {
            for (int i = 0; i < _rarityLists.Length; i++) 
                _rarityLists[i].Initialize(_logger);
            _layoutControllers = new System.Collections.Generic.List<LayoutSectionController>();
        }

        public void Add(ModEntry entry, int rarity)
        {
            // A rarity at or past the array length, or one with no group assigned, is logged
            // rather than added.
            if (rarity < _rarityLists.Length && _rarityLists[rarity] != null)
            {
                _rarityLists[rarity].Add(entry);
            }
            else
            {
                _logger.LogError("No rarity list for rarity " + rarity);
            }
        }

        public void Remove(ModEntry entry, int rarity)
        {
            if (rarity < _rarityLists.Length && _rarityLists[rarity] != null)
            {
                _rarityLists[rarity].Remove(entry);
            }
            else
            {
                _logger.LogError("No rarity list for rarity " + rarity);
            }
        }

        public void SetRarityCounter(int rarity, int min, int max)
        {
            // Unlike Add and Remove, this indexes the array directly, so the rarity must be a
            // valid index with a group assigned.
            _rarityLists[rarity].SetRarityCounter(min, max);
        }

        public void SetRarityIcon(int rarity, Sprite sprite)
        {
            _rarityLists[rarity].SetRarityIcon(sprite);
        }

        public void Clear()
        {
            for (int i = 0; i < _rarityLists.Length; i++)
            {
                _rarityLists[i]?.Clear();
            }
        }

        void OnEnable()
        {
            // Children are collected only once Initialize has created the list and only while it
            // is still empty. If OnEnable runs before Initialize, nothing is collected until the
            // object is enabled again.
            if (_layoutControllers != null && _layoutControllers.Count == 0)
                GetComponentsInChildren(_layoutControllers);
        }

        public void ToggleLayoutControllers(bool enabled)
        {
            for (int i = 0; i < _layoutControllers.Count; i++)
            {
                _layoutControllers[i].ToggleLayoutGroups(enabled);
            }
        }
    }

    [Serializable]
    public sealed class ModRarityGroup
    {
        /// <summary>
        /// Maximum number of children per layout root, taken from the max passed to
        /// SetRarityCounter.
        /// </summary>
        private int _elementsPerList;

        [SerializeField] private LayoutGroup[] _listRoots;
        [SerializeField] private ModHeaderCounter _modCounter;
        private System.Collections.Generic.List<ModEntry> _entries;
        private ISBMLog _logger;

        public ModRarityGroup()
        {
            _entries = new System.Collections.Generic.List<ModEntry>();
        }

        public void Initialize(ISBMLog logger)
        {
            _logger = logger;
            // Roots start hidden and are shown by Add when they receive their first entry.
            for (int i = 0; i < _listRoots.Length; i++)
            {
                if (_listRoots[i] != null)
                    _listRoots[i].gameObject.SetActive(false);
            }
        }

        public void Add(ModEntry entry)
        {
            // The entry is recorded here even when no root has room for it below.
            _entries.Add(entry);

            bool wasAdded = false;
            for (int i = 0; i < _listRoots.Length; i++)
            {
                LayoutGroup layoutGroup = _listRoots[i];
                if (layoutGroup == null)
                    continue;

                // Example: with a capacity of 3 and two roots, entries one to three go under root
                // 0 and the fourth goes under root 1. A seventh entry fits nowhere and is only
                // logged.
                if (((Transform)layoutGroup.transform).childCount < _elementsPerList)
                {
                    wasAdded = true;
                    ((Component)entry).transform.SetParent(((Component)layoutGroup).transform, false);
                    ((Component)entry).transform.localScale = Vector3.one;
                    if (!layoutGroup.gameObject.activeSelf)
                        layoutGroup.gameObject.SetActive(true);
                    break;
                }
            }

            if (!wasAdded)
            {
                if (_logger != null)
                {
                    if (_listRoots.Length > 0)
                        _logger.LogWarning("Mod entry could not be shown , group {0} can't fit the weapon, max size is {1}", _listRoots[0].name, _elementsPerList);
                    else
                        _logger.LogWarning("Mod entry could not be shown, there's no list for its rarity");
                }
            }
        }

        public void Remove(ModEntry entry)
        {
            // The entry is unparented even if it never fit a root. Afterwards, any root that has
            // no children left is hidden.
            _entries.Remove(entry);
            ((Component)entry).transform.SetParent(null, true);
            
            for (int i = 0; i < _listRoots.Length; i++)
            {
                if (_listRoots[i] != null && ((Transform)_listRoots[i].transform).childCount == 0 && _listRoots[i].gameObject.activeSelf)
                    _listRoots[i].gameObject.SetActive(false);
            }
        }

        public void Clear()
        {
            for (int i = 0; i < _listRoots.Length; i++)
            {
                // DetachChildren unparents every child of the root without destroying it,
                // including children that were not added through Add.
                if (_listRoots[i] != null)
                {
                    ((Transform)_listRoots[i].transform).DetachChildren();
                    _listRoots[i].gameObject.SetActive(false);
                }
            }
            _entries.Clear();
        }

        public void SetRarityCounter(int min, int max)
        {
            // The max value sets both the displayed counter and how many entries each root may
            // hold.
            _elementsPerList = max;
            _modCounter.SetCounter(min, max);
        }

        public void SetRarityIcon(Sprite sprite) { _modCounter.SetIcon(sprite); }
        public void DisableRarityIcon() { _modCounter.enabled = false; }
    }
}
