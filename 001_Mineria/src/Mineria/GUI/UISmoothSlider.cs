/*
 * Eases a slider toward Target so that it lands there at TargetTime. Setting TargetTime or Value
 * re-enables the component, and it disables itself once the target time has passed.
 */
using UnityEngine;

using System;

namespace Mineria.GUI
{
    public class UISmoothSlider : MonoBehaviour
    {
        DateTime _lastUpdate;
        DateTime _targetTime;

        public float Target;
        public UISlider Slider;

        public DateTime TargetTime
        {
            get
            {
                return _targetTime;
            }
            set
            {
                _targetTime = value;
                _lastUpdate = DateTime.Now;
                enabled = true;
            }
        }

        public float Value
        {
            get
            {
                return Slider.value;
            }
            set
            {
                Slider.value = value;
                _lastUpdate = DateTime.Now;
                enabled = true;
            }
        }

        void Start()
        {
            _lastUpdate = DateTime.Now;
        }

        void Update()
        {
            // Skips frames where no time has passed, which would make the fraction zero.
            if(_lastUpdate < DateTime.Now)
            {
                if(DateTime.Now < TargetTime)
                {
                    // The fraction is elapsed time over time remaining, which gives linear motion:
                    // from 0 to 1 with 2 s left, 0.5 s steps give 0.25, then 0.25 + 0.75/3 = 0.5.
                    Slider.value = Mathf.Lerp(Slider.value, Target, (float)((DateTime.Now - _lastUpdate).TotalSeconds / (TargetTime - _lastUpdate).TotalSeconds));
                    _lastUpdate = DateTime.Now;
                }
                else
                {
                    // Past the target time the value snaps to Target, and Update stops running.
                    Slider.value = Target;
                    enabled = false;
                }
            }
        }
    }

}
