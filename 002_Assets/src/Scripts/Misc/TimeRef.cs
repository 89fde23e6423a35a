/*
 * Abstract base for a playable timeline. Subclasses report duration, data readiness, play
 * readiness, errors and the current time, and implement Play, Pause and a per-frame Update. The
 * status setters are protected, so only subclasses can change them.
 */
using UnityEngine;

namespace PanoramaVideoDemo
{
    /// <summary>
    /// Time reference and calculator
    /// </summary>
    public abstract class TimeRef : MonoBehaviour
    {
        public int totalDuration { get; protected set; }
        public bool isDataReady { get; protected set; }
        public bool hasError { get; protected set; }
        public string errorMessage { get; protected set; }
        public abstract bool isPlayReady { get; }
        public abstract int currentTime { get; }
        public abstract void Play(int position = -1);
        public abstract void Pause();
        protected abstract void Update();
    }
}
