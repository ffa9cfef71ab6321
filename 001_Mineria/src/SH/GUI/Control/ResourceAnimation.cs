/*
 * Animates a resource counter: UpdateResource records a start value, target, maximum and time
 * window, and Update interpolates toward the target over that window. The label text, the progress
 * slider and a pulsing icon scale are refreshed at most about every 0.05 s. When the window ends,
 * or when start and target are equal, all three snap to their final state and the animation
 * switches itself off. SetNumber and SetUnknownNumber write the label directly and reset the
 * slider to zero.
 */
using UnityEngine;
using System;

namespace SH.GUI.Control
{
    public class ResourceAnimation
        : MonoBehaviour
    {
        #region Properties

        public UISprite Icon;

        public UILabel Number;

        public UISlider Progress;

        #endregion

        #region Private Members

        private long _startNumber;

        private long _targetNumber;

        private long _maxNumber;

        private DateTime _lastUpdate;

        private DateTime _startTime;

        private DateTime _endTime;

        /// <summary>
        /// Icon scale captured on first use, so later pulses multiply the original scale rather
        /// than compounding.
        /// </summary>
        private Vector3? _scale;

        /// <summary>
        /// True while an animation started by UpdateResource is still running.
        /// </summary>
        private bool _fEnabled;

        #endregion

        private void Update()
        {
            if (_fEnabled)
            {
                DateTime vTimeNow = DateTime.Now;

                // A zero or negative duration, or an unchanged value, fails this test and goes
                // straight to the final snap below.
                if (vTimeNow < _endTime &&
                    _startNumber != _targetNumber)
                {
                    float vNumber;
                    TimeSpan vTimeSpan;

                    vTimeSpan = vTimeNow - _lastUpdate;

                    // Throttles refreshes; _lastUpdate starts at DateTime.MinValue, so the first
                    // frame always passes.
                    if (vTimeSpan.TotalSeconds >= 0.05)
                    {
                        _lastUpdate = vTimeNow;

                        // Lerp clamps the time fraction to 0..1. Example: moving from 100 to 500
                        // over 2 s, at 1 s the fraction is 0.5 and the value is 300.
                        vNumber = Mathf.Lerp(
                            _startNumber,
                            _targetNumber,
                            (float)(((vTimeNow - _startTime).TotalSeconds) / ((_endTime - _startTime).TotalSeconds)));

                        _UpdateNumber(vNumber);

                        _UpdateProgress(vNumber);

                        {
                            float vFraction;

                            // Cycles every 500 ms; the first half grows the icon from 1.0 to 1.05
                            // times its scale and the second half shrinks it back. At 125 ms,
                            // fraction 0.25 gives 1.025.
                            vFraction = (vTimeNow.Millisecond % 500) / 500.0f;

                            const float THRESHOLD_TIME = 0.5f;

                            const float THRESHOLD_TIME1 = 1.05f;

                            if (vFraction < THRESHOLD_TIME)
                            {
                                _UpdateIcon(Mathf.Lerp(1.0f, THRESHOLD_TIME1, vFraction / THRESHOLD_TIME));
                            }
                            else
                            {
                                _UpdateIcon(Mathf.Lerp(THRESHOLD_TIME1, 1.0f, (vFraction - THRESHOLD_TIME) / THRESHOLD_TIME));
                            }
                        }
                    }
                }
                else
                {
                    _UpdateNumber(_targetNumber);

                    _UpdateProgress(_targetNumber);

                    _UpdateIcon(1);

                    _fEnabled = false;
                }
            }
        }

        private void _UpdateNumber(float number)
        {
            // The cast truncates the fraction before thousands-separated formatting.
            Number.text = ((int)number).ToString("N0");
        }

        private void _UpdateIcon(float scaler)
        {
            if (Icon != null)
            {
                if (!_scale.HasValue)
                {
                    _scale = Icon.transform.localScale;
                }
                Icon.transform.localScale = _scale.Value * scaler;
            }
        }

        private void _UpdateProgress(float number)
        {
            if (Progress != null)
                Progress.value = Mathf.Clamp01(number / _maxNumber);
        }

        #region 成员方法

        public void SetNumber(string number)
        {
            if (Number != null)
                Number.text = number;

            if (Progress != null)
                Progress.value = 0;
        }

        public void SetUnknownNumber()
        {
            if (Number != null)
                Number.text = Localization.Get("Unknown");
            if (Progress != null)
                Progress.value = 0;
        }

        /// <summary>
        /// 使资源值变化起来
        /// </summary>
        /// <param name="targetNumber">目标值</param>
        /// <param name="maxNumber">总计值</param>
        /// <param name="seconds">动画的持续时间</param>
        public void UpdateResource(long targetNumber, long maxNumber, float seconds)
        {
            _startTime = DateTime.Now;

            _endTime = _startTime.AddSeconds(seconds);

            // The new animation starts from the previous target, not from whatever value the label
            // currently shows.
            _startNumber = _targetNumber;

            _targetNumber = targetNumber;

            _maxNumber = maxNumber;

            _lastUpdate = DateTime.MinValue;

            _fEnabled = true;
        }

        #endregion
    }
}
