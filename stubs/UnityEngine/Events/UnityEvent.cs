// Stand-in for Unity's engine (UnityEngine.Events): UnityEvent<T0>, as an InputField's onEndEdit.
using System;

namespace UnityEngine.Events
{
    // Nothing adds a listener (the scene files that wired them are missing): raising the event calls nothing.
    [Serializable]
    public abstract class UnityEvent<T0>
    {
        public void Invoke(T0 arg0) { }
    }
}
