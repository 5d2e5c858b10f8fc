/*
 * A left and right arrow selector that steps through a list of strings, shows the current one and
 * reports each new position through an optional callback. Init sets the strings and the callback
 * and moves to a starting position, and the arrows call SetIterator with one more or one less.
 * With _isWrapping set, positions wrap around both ends. Otherwise the arrow at each end is
 * disabled, and that is what keeps stepping inside the list.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.CustomGames
{
    public sealed class IteratingListView : SYBEVAN.SYBEVANBehaviour
    {
        [SerializeField]
        private Button _nextButton;

        [SerializeField]
        private Button _previousButton;

        [SerializeField]
        private TextMeshProUGUI _text;

        [SerializeField]
        private bool _isWrapping;

        private List<string> _displayStrings;
        /// <summary>
        /// Current position in _displayStrings, which owners read through Iterator.
        /// </summary>
        private int _iterator;

        private Action<int> _iteratorChangedCallback;

        public int Iterator => _iterator;

        protected override void Awake()
        {
            base.Awake();

            if (_nextButton != null)
            {
                _nextButton.onClick.AddListener(MoveNext);
            }
            else
            {
                LogError($"{nameof(_nextButton)} is null!");
            }

            if (_previousButton != null)
            {
                _previousButton.onClick.AddListener(MovePrevious);
            }
            else
            {
                LogError($"{nameof(_previousButton)} is null!");
            }

            if (_text == null)
            {
                LogError($"{nameof(_text)} is null!");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_nextButton != null)
            {
                _nextButton.onClick.RemoveListener(MoveNext);
            }

            if (_previousButton != null)
            {
                _previousButton.onClick.RemoveListener(MovePrevious);
            }
        }

        public void Init(List<string> stringsToDisplay, Action<int> iteratorChangedCallback = null)
        {
            _displayStrings = stringsToDisplay;
            _iteratorChangedCallback = iteratorChangedCallback;

            SetIterator(0);
        }

        /// <summary>
        /// Unlike the public overload, keeps the current strings when none are passed and starts at
        /// startingIterator, which defaults to 1.
        /// </summary>
        internal void Init(Action<int> iteratorChangedCallback, int startingIterator = 1, List<string> stringsToDisplay = null)
        {
            if (stringsToDisplay != null)
            {
                _displayStrings = stringsToDisplay;
            }

            _iteratorChangedCallback = iteratorChangedCallback;

            SetIterator(startingIterator);
        }

        public void SetInteractable(bool isInteractable)
        {
            if (_isWrapping)
            {
                _nextButton.interactable = isInteractable;
                _previousButton.interactable = isInteractable;
            }
            else
            {
                if (isInteractable)
                {
                    // Turning interaction back on enables only the arrows that can still move.
                    _nextButton.interactable = _iterator != _displayStrings.Count - 1;
                    _previousButton.interactable = _iterator != 0;
                }
                else
                {
                    _nextButton.interactable = false;
                    _previousButton.interactable = false;
                }
            }
        }

        public void SetIterator(int newIterator)
        {
            if (_isWrapping)
            {
                // With 4 strings, -1 wraps to 3 and 4 wraps to 0; an empty list stays at 0.
                if (_displayStrings.Count > 0)
                {
                    // Use this math to wrap for negative numbers as well 
                    _iterator = (newIterator + _displayStrings.Count) % _displayStrings.Count;
                }
                else
                {
                    _iterator = 0;
                }
            }
            else
            {
                // There is no clamping here; the arrow states set next keep MoveNext and
                // MovePrevious in range. With no strings set yet, the null count leaves the next
                // arrow enabled.
                _iterator = newIterator;
                _nextButton.interactable = _iterator != _displayStrings?.Count - 1;
                _previousButton.interactable = _iterator != 0;
            }

            // The callback fires with the final, wrapped position, before the text changes.
            _iteratorChangedCallback?.Invoke(_iterator);

            if (_displayStrings != null)
            {
                // A position past the end leaves the previous text showing.
                if (_iterator < _displayStrings.Count)
                {
                    _text.text = _displayStrings[_iterator];
                }
            }
            else
            {
                _logger.LogError($"{nameof(_displayStrings)} is null! Make sure to call {nameof(Init)} before any button is pressed!");
            }
        }

        private void MoveNext()
        {
            SetIterator(_iterator + 1);
        }

        private void MovePrevious()
        {
            SetIterator(_iterator - 1);
        }
    }
}
