/*
 * Paces queued events. Subclasses call AddEvent, and each Tick releases at most one event to
 * OnEventReady once enough time has passed. The first event of a burst waits _startDelay, or
 * _presentDelay if that is shorter, and each later event waits _presentDelay. After the queue
 * drains, the processor waits _exitDelay, calls OnEventQueueEmpty and resets for the next burst.
 * Game over clears the queue and calls KillEvents.
 */
using System;
using System.Collections.Generic;
using NorviRio.Core;
using SYBEVAN.DependencyInjection;
using UnityEngine;
using SYBEVAN.Tickers;
using Source.Core.ArmajetClientService;

namespace Source.Game.UI.Gameplay
{
    public abstract class EventProcessor<IEvent> : ITickable, IInitialize, IDisposable where IEvent : class
    {
        private float _eventReadyTimer;
        private float _eventExitTimer;
        private Queue<IEvent> _eventQueue;
        private bool _processingEvents;
        private bool _firstEvent;

        private float _presentDelay;
        private float _exitDelay;
        private float _startDelay;

        protected GameState _gameState;

        [Inject] protected GameStateChangedSignal GameStateChangedSignal { get; set; }

        public EventProcessor(float presentDelay, float exitDelay, float startdelay = 0f)
        {
            _presentDelay = presentDelay;
            _exitDelay = exitDelay;
            _startDelay = startdelay;
            _eventQueue = new Queue<IEvent>();
            _firstEvent = true;
        }

        public virtual void Initialize()
        {
            if (GameStateChangedSignal != null)
            {
                GameStateChangedSignal.Event += OnGameStateChanged;
            }
        }

        public virtual void Dispose()
        {
            if (_eventQueue != null)
            {
                _eventQueue.Clear();
            }

            if (GameStateChangedSignal != null)
            {
                GameStateChangedSignal.Event -= OnGameStateChanged;
            }
            
            // Once the queue is null, Tick, AddEvent and ClearEvents do nothing.
            _eventQueue = null;
        }

        public void Tick()
        {
            if (_eventQueue != null)
            {
                if (_eventQueue.Count > 0)
                {
                    _processingEvents = true;

                    // Example with presentDelay 2 and startdelay 0: the first event fires on the
                    // first tick that sees it, and the next fires once the ready timer has
                    // gathered 2 seconds of ticks.
                    if (_eventReadyTimer >= _presentDelay || (_firstEvent && _eventReadyTimer >= _startDelay))
                    {
                        _eventReadyTimer = 0f;
                        _eventExitTimer = 0f;

                        IEvent currentEvent = _eventQueue.Dequeue();

                        // A null entry still uses up its turn and ends the first-event window.
                        if (currentEvent != null)
                        {
                            OnEventReady(currentEvent);
                        }

                        _firstEvent = false;
                    }
                    else
                    {
                        _eventReadyTimer += Time.deltaTime;
                    }
                }
                else if (_processingEvents && _eventQueue.Count == 0)
                {
                    // The ready timer does not advance during this wait, so an event added now
                    // still waits the full presentDelay, counted from zero.
                    if (_eventExitTimer >= _exitDelay)
                    {
                        OnEventQueueEmpty();
                        _processingEvents = false;
                        _eventReadyTimer = 0f;
                        _eventExitTimer = 0f;
                        _firstEvent = true;
                    }
                    else
                    {
                        _eventExitTimer += Time.deltaTime;
                    }
                }
            }
        }

        public void AddEvent(IEvent data)
        {
            if (_eventQueue != null)
            {
                _eventQueue.Enqueue(data);
            }
        }

        protected abstract void KillEvents();
        protected abstract void OnEventReady(IEvent gameEvent);
        protected abstract void OnEventQueueEmpty();

        /// <summary>
        /// Clearing leaves _processingEvents set, so after a mid-burst clear the exit delay still
        /// runs and OnEventQueueEmpty is still called.
        /// </summary>
        public void ClearEvents()
        {
            if (_eventQueue != null)
            {
                _eventQueue.Clear();
            }
        }

        private void OnGameStateChanged(GameState gameState)
        {
            _gameState = gameState;

            // End of the game, so clear everything
            if (_gameState == GameState.GameOver)
            {
                ClearEvents();
                KillEvents();
            }
        }
    }
}
