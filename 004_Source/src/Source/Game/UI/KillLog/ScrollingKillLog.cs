/*
 * Stacks kill log rows under a locator, newest on top, and removes each row once its life runs
 * out. AddEntry spawns a pooled KillLogEntry, records its spawn time and pushes the stack up by
 * one row. Each frame, Update places rows from the newest down and fades each over the last
 * _entryFadeOutDuration of its _entryLifeSeconds. It returns fully faded rows to the pool and
 * eases the stack offset back to 0, so new rows slide into place.
 */
using System.Collections.Generic;
using SYBEVAN;
using SYBEVAN.DependencyInjection.Factories;
using Source.Core.WebServices.Data;
using UnityEngine;

namespace Source.Game.UI.KillLog
{
    public sealed class ScrollingKillLog : SYBEVANBehaviour
    {
        private struct KillLogEntryTracker
        {
            public KillLogEntry Entry;
            public float SpawnTime;

            public KillLogEntryTracker(KillLogEntry entry, float spawnTime)
            {
                Entry = entry;
                SpawnTime = spawnTime;
            }
        }
        
        [SerializeField] private RectTransform _firstElementLocator;
        [SerializeField] private KillLogEntry _entryPrefab;
        [SerializeField] private float _spacing;
        [SerializeField] private float _entryLifeSeconds;
        [SerializeField] private float _entryFadeOutDuration;
        [SerializeField] private float _transitionInSeconds;
        
        /// <summary>
        /// Kept oldest first; Update walks it from the end so the newest row is placed at the top.
        /// </summary>
        private List<KillLogEntryTracker> _entries;
        private MonoFactory<KillLogEntry> _factory;
        /// <summary>
        /// Extra upward shift of the whole stack; each new entry raises it by one row, and Update
        /// eases it back to 0.
        /// </summary>
        private float _currentOffset;
        /// <summary>
        /// Taken from the latest spawned row and used for every row, so all rows are treated as the
        /// same height.
        /// </summary>
        private float _entryHeight;
        
        protected override void Awake()
        {
            base.Awake();
            _entries = new List<KillLogEntryTracker>();
            _factory = new MonoFactory<KillLogEntry>(_entryPrefab, 10);
        }

        private void Update()
        {
            var itemOffset = 0f;

            // Walking backwards lets RemoveAt(i) drop expired rows without skipping any.
            for (var i = _entries.Count - 1; i >= 0; i--)
            {
                _entries[i].Entry.Transform.localPosition = Vector3.up * (_currentOffset + itemOffset);
                itemOffset -= _entryHeight + _spacing;
                var spawnTime = _entries[i].SpawnTime;
                var timeElapsed = Time.time - spawnTime;

                var alpha = 1f;

                // With a 5 s life and a 1 s fade, alpha stays 1 until 4 s, is 0.5 at 4.5 s and
                // reaches 0 at 5 s, when the row is removed; InverseLerp clamps to 0..1.
                if (timeElapsed > (_entryLifeSeconds - _entryFadeOutDuration))
                {
                    alpha = 1f - Mathf.InverseLerp(0f, _entryFadeOutDuration,
                        timeElapsed - (_entryLifeSeconds - _entryFadeOutDuration));
                }

                if (alpha > 0f)
                {
                    _entries[i].Entry.SetAlpha(alpha);
                    continue;
                }

                _entries[i].Entry.ClearSprite();
                _factory.Despawn(_entries[i].Entry);
                _entries.RemoveAt(i);
            }

            if (_currentOffset > 0)
            {
                // Moves down one row height per _transitionInSeconds. With spacing 10, height 40
                // and 0.25 s, one new entry sets the offset to 50, which drops at 200 per second
                // and is gone in 0.25 s; two quick entries give 100 and take 0.5 s.
                _currentOffset -= (_spacing + _entryHeight) * (Time.deltaTime / _transitionInSeconds);
                _currentOffset = Mathf.Max(0f, _currentOffset);
            }
        }

        public void AddEntry(Weapon weaponInfo, string shooterName, Color shooterColor, string victimName, Color victimColor, Sprite sprite, Sprite prefixSprite)
        {
            var entry = AddEntry();
            entry.Init(shooterName, shooterColor, victimName, victimColor, sprite, prefixSprite);
        }
        
        public void AddEntry(string text, Sprite prefixSprite, Color prefixSpriteColor)
        {
            var entry = AddEntry();
            entry.Init(text, prefixSprite, prefixSpriteColor);
        }

        private KillLogEntry AddEntry()
        {
            var entry = _factory.Spawn();
            // Passing false keeps the prefab's local layout under the locator. The new row starts
            // one row above its resting place because _currentOffset grows by its height plus
            // spacing.
            entry.Transform.SetParent(_firstElementLocator, false);
            _entries.Add(new KillLogEntryTracker(entry, Time.time));
            _entryHeight = ((RectTransform)entry.Transform).rect.height;
            _currentOffset += _spacing + _entryHeight;
            return entry;
        }
    }
}
