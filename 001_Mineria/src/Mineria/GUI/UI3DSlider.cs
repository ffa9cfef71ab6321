/*
 * Draws a bar from two UI3DSlicedSprites: a background Width pixels wide and a left-aligned
 * foreground floor(Width * Value) pixels wide, so Value acts as the filled fraction.
 * EnableCountdown makes Update interpolate Value from a start value to a stop value over a period
 * in seconds. The period is timed from the first Update after the call. Width relays out on every
 * set, while Value relays out only when it changes.
 */
using UnityEngine;

namespace Mineria.GUI
{
    public class UI3DSlider : MonoBehaviour
    {
        public UI3DSlicedSprite Background;
        public UI3DSlicedSprite Foreground;

        public int Width
        {
            get
            {
                return _width;
            }

            set
            {
                _width = value;
                _UpdateLayout();
            }
        }

        public float Value
        {
            get
            {
                return _value;
            }

            set
            {
                if (_value != value)
                {
                    _value = value;
                    _UpdateLayout();
                }
            }
        }

        public void EnableCountdown(float startValue, float stopValue, float period)
        {
            // The -1 sentinel makes the next Update record the start time; that frame leaves Value
            // unchanged.
            _CountdownStartTime = -1f;
            _CountdownStartValue = startValue;
            _CountdownStopValue = stopValue;
            _CountdownPeriod = period;
            _EnableAutoCountdown = true;
        }

        public void DisableCountdown()
        {
            _EnableAutoCountdown = false;
        }

        private void _UpdateLayout()
        {
            // For example, Width 200 and Value 0.37 give a 74-pixel foreground.
            Foreground.Width = Mathf.FloorToInt(_width * _value);
            Background.Width = _width;

            // Both bars shift left by half the background's physical width, so their left-aligned
            // origins coincide. The foreground's -0.01 Z separates it from the background's plane.
            Foreground.transform.localPosition = new Vector3(Background.PhysicalWidth / -2.0f, 0, -0.01f);
            Background.transform.localPosition = new Vector3(Background.PhysicalWidth / -2.0f, 0, 0f);
        }

        private void Start()
        {
            Foreground.Align = UI3DSlicedSprite.HorizontalAlignment.Left;
            Background.Align = UI3DSlicedSprite.HorizontalAlignment.Left;
            _UpdateLayout();
        }

        private void Update()
        {
            if (_EnableAutoCountdown)
            {
                if (_CountdownStartTime == -1f)
                {                    
                    _CountdownStartTime = Time.time;
                }
                else if ((Time.time - _CountdownStartTime) < _CountdownPeriod)
                {
                    // Each frame sets Value by linear interpolation; e.g. 1 to 0 over 10 s reads
                    // 0.7 after 3 s.
                    Value = Mathf.Lerp(_CountdownStartValue, _CountdownStopValue, (Time.time - _CountdownStartTime) / _CountdownPeriod);
                }
                else
                {
                    // After the period the value is held at the stop value while the countdown stays enabled.
                    Value = _CountdownStopValue;
                }
            }
        }

        private int _width;
        private float _value;
        private float _CountdownStartTime = -1f;
        private float _CountdownStartValue;
        private float _CountdownStopValue;
        private float _CountdownPeriod;
        private bool _EnableAutoCountdown;
    }
}
