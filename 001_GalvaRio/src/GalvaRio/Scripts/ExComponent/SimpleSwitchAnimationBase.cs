/*
 * Each frame Update moves the value toward the target set by Switch, but only while an animation
 * is pending. Awake sets the default state and Start pushes it to the subclass through UpdateValue
 * and SetOnOffStatus.
 */
using UnityEngine;

namespace GalvaRio.ExComponent
{
    // On/off animation: moves a value between offValue and onValue at valueSpeed per second,
    // calls UpdateValue each step and SetOnOffStatus when the value passes the thresholds.
    public abstract class SimpleSwitchAnimationBase : MonoBehaviour
    {
        /// <summary>
        /// At 4 per second, a full change from 0 to 1 takes 0.25 s.
        /// </summary>
        protected virtual float valueSpeed { get { return 4f; } }
        protected virtual bool defaultStatus { get { return false; } }
        protected virtual float thresholdStatusOn { get { return onValue; } }
        /// <summary>
        /// Both thresholds default to onValue. The status turns on only when the value reaches 1,
        /// but it turns off on the first frame of switching off, since every value is already at
        /// most 1.
        /// </summary>
        protected virtual float thresholdStatusOff { get { return onValue; } }
        protected float offValue { get { return 0f; } }
        protected float onValue { get { return 1f; } }

        public bool isDoingAnim { get; private set; }

        private bool switchOn;
        private bool status;
        private bool switched;
        private float currentValue;

        protected virtual void Awake()
        {
            // If Switch was called before Awake, for example on an inactive object, the requested
            // state is kept instead of being overwritten by the default.
            if (switched)
                return;
            switchOn = status = defaultStatus;
            currentValue = switchOn ? onValue : offValue;
        }

        protected virtual void Start()
        {
            UpdateValue(currentValue);
            SetOnOffStatus(status);
        }

        public void Switch(bool on, bool immediate = false)
        {
            switched = true;
            switchOn = on;
            // Immediate only jumps the value. The animation flag is still set, so the next Update
            // reports the value and status and then stops.
            if (immediate)
                currentValue = on ? onValue : offValue;
            isDoingAnim = true;
        }

        private void Update()
        {
            if (!isDoingAnim)
                return;
            float target = switchOn ? onValue : offValue;
            currentValue = Mathf.MoveTowards(currentValue, target, valueSpeed * Time.deltaTime);
            UpdateValue(currentValue);
            if (status != switchOn && (switchOn ? currentValue >= thresholdStatusOn : currentValue <= thresholdStatusOff))
                SetOnOffStatus(switchOn);
            // MoveTowards lands exactly on the target, so this exact comparison ends the
            // animation.
            isDoingAnim = currentValue != target;
        }

        protected virtual void SetOnOffStatus(bool status)
        {
            this.status = status;
        }

        protected abstract void UpdateValue(float value);
    }
}
