/*
 * A pop-up overlay that shows smoothed FPS and frame time, a running average with min and max, and
 * managed memory. Each Display call toggles it, moving it under the canvas when on and back under
 * the menu container when off. Update works only while the overlay is enabled. Setting
 * CalculateAvgFPS starts a timed run that records one sample per second and keeps a running mean
 * of the samples. When the run ends, the min and max of those means become the shown values.
 * Initialize must run first to allocate the buffers.
 */
using System;
using System.Collections.Generic;
using System.Text;

using TMPro;
using UnityEngine;

namespace Source.Core.Debugging
{
    public sealed class FPSDebugMenu : DebugMenu
    {
        private const int SampleTimeInSeconds = 60;
        private const int MaxSampleCount = SampleTimeInSeconds * 2;
        private const float SimulationTimeInSeconds = SampleTimeInSeconds * 2;

        private float _deltaTime = 0f;

        private bool _enabled;

        [SerializeField]
        private TextMeshProUGUI _fpsText;

        [SerializeField]
        private TextMeshProUGUI _memoryText;

        private int[] _fpsSamples;
        private int _sampleCount;
        private float _elapsedSampleTime;

        private float _elapsedSimulationTime;

        private List<int> _averages;
        private int _minFPS;
        private int _maxFPS;
        /// <summary>
        /// _minFPS and _maxFPS hold the results of the last finished run; _currentFPSAvg is the
        /// mean of the current run's samples so far.
        /// </summary>
        private int _currentFPSAvg;

        private StringBuilder _stringBuilder;

        public override string MenuItemName
        {
            get
            {
                return _enabled ? "Hide FPS" : "Show FPS";
            }
        }

        public override bool Popup
        {
            get
            {
                // Open a pop-up instead of displaying inline
                return true;
            }
        }

        public bool CalculateAvgFPS { get; set; }

        private int GetCurrentFPSAvg()
        {
            int sum = 0;

            for (int i = 0; i < _sampleCount; ++i)
            {
                sum += _fpsSamples[i];
            }

            if (_sampleCount > 0)
            {    
                // Integer mean: samples 59, 60 and 62 sum to 181 and give 60; with no samples the
                // result is 0.
                sum /= _sampleCount;
            }

            return sum;
        }

        private int GetMinFPS()
        {
            // With no recorded averages this returns int.MaxValue, and GetMaxFPS returns
            // int.MinValue.
            int minFPS = int.MaxValue;

            for (int i = 0; i < _averages.Count; ++i)
            {
                int average = _averages[i];

                if (average < minFPS)
                {
                    minFPS = average;
                }
            }

            return minFPS;
        }

        private int GetMaxFPS()
        {
            int maxFPS = int.MinValue;

            for (int i = 0; i < _averages.Count; ++i)
            {
                int average = _averages[i];

                if (average > maxFPS)
                {
                    maxFPS = average;
                }
            }

            return maxFPS;
        }

        #region IInitialize

        public override void Initialize()
        {
            base.Initialize();

            _deltaTime = 0f;
            this.gameObject.SetActive(false);

            _fpsSamples = new int[MaxSampleCount];

            _averages = new List<int>();

            _stringBuilder = new StringBuilder(75, 100);
        }

        #endregion

        private void Update()
        {
            if (_enabled)
            {
                // Exponential smoothing: each frame moves the stored time 10% toward the latest
                // delta. For example, 0.016 followed by a 0.026 frame becomes 0.017.
                _deltaTime += (Time.deltaTime - _deltaTime) * 0.1f;

                float msec = _deltaTime * 1000.0f;
                // FPS comes from the smoothed time, so 0.017 s shows as 58.
                float fps = 1.0f / _deltaTime;

                _elapsedSampleTime += Time.deltaTime;


                //fps simulation
                if (!CalculateAvgFPS)
                {
                    // Outside a run the counter is zeroed every frame. During a run it grows by
                    // two frame deltas per frame, here and again below, so the 120-second limit is
                    // reached after about 60 seconds of play.
                    _elapsedSimulationTime = 0f;
                }
                _elapsedSimulationTime += Time.deltaTime;

                if (CalculateAvgFPS)
                {
                    _elapsedSimulationTime += Time.deltaTime;

                    if (_elapsedSampleTime >= 1f)
                    {
                        // One sample is taken per second of accumulated time, and the recomputed
                        // mean is appended as one more average.
                        _fpsSamples[_sampleCount++] = (int)fps;

                        _elapsedSampleTime = 0f;

                        _currentFPSAvg = GetCurrentFPSAvg();

                        _averages.Add(_currentFPSAvg);
                    }

                    // The sample count is reset when a run ends, so a second run starts writing
                    // from the first slot.
                    if (_elapsedSimulationTime > SimulationTimeInSeconds)
                    {
                        CalculateAvgFPS = false;
                        _sampleCount = 0;

                        // Min and max are taken over the per-second running means, not over the
                        // raw samples.
                        _minFPS = GetMinFPS();
                        _maxFPS = GetMaxFPS();

                        _averages.Clear();

                        for (int i = 0; i < _fpsSamples.Length; ++i)
                        {
                            _fpsSamples[i] = 0;
                        }
                    }
                }

                if (_fpsText != null)
                {
                    _stringBuilder.Length = 0;
                    _stringBuilder.AppendFormat("FPS: {0} MS: {1} Avg FPS {2} \n Min FPS {3} Max FPS {4}", (int)fps, (int)msec, _currentFPSAvg, _minFPS, _maxFPS);

                    _fpsText.text = _stringBuilder.ToString();
                }

                // True on the frame in which Time.time passes a multiple of 2, so memory updates
                // about every two seconds; dividing by 1,000,000 gives decimal megabytes.
                if (_memoryText != null && Time.time % 2 <= Time.deltaTime)
                {
                    string memory = string.Format("Memory: {0}MB", GC.GetTotalMemory(false) / 1000000);

                    _memoryText.text = memory;
                }
            }
        }

        #region IDisplayable

        public override void Display(bool show = true)
        {
            // Any call toggles the overlay off when it is on, so Display(true) while enabled hides
            // it, and Display(false) always hides it.
            _enabled = show && !_enabled;

            base.Display(_enabled);

            if(_transform != null)
            {
                // While on, it sits directly under the canvas so it stays visible outside the menu
                // area; when off, it returns to the menu container.
                Transform parent = _enabled ? _canvasParent : _panelParent;

                _transform.SetParent(parent, false);
            }

            this.gameObject.SetActive(_enabled);
        }
        #endregion
    }
}
