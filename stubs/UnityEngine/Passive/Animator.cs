// Stand-in for Unity's engine (UnityEngine.Animator): keeps its parameters and the state last played; animates nothing,
// but ends a trigger's clip, or a bool's that the host names, after ClipLength and fires its end event (the clips are missing).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int hash;

        public int shortNameHash { get { return hash; } }
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        // The clouds' clips: the game waits 0.6 s for them (SocialInteractionWindow.GoHome, BattleWindow.VisitOpponent).
        const float ClipLength = 0.6f;
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        AnimatorStateInfo state;

        /// <summary>Set by the host: the event that ends the clip a bool's value plays (the clips are missing).</summary>
        public static readonly Dictionary<(string name, bool value), string> BoolClipEvents = new Dictionary<(string, bool), string>();

        // CRC-32 of the name, as Unity hashes state and parameter names.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            names[(int)~crc] = name;
            return (int)~crc;
        }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }

        // The trigger's state is taken to bear its name and its clip to last ClipLength; the clip's end event calls
        // On<State>Callback on the object's scripts then, as the game names those receivers (CloudsManager).
        public void SetTrigger(int id)
        {
            parameters[id] = true;
            string state;
            if (names.TryGetValue(id, out state))
            {
                foreach (MonoBehaviour b in GetComponents<MonoBehaviour>())
                {
                    Frames.AddTimer(b, "On" + state + "Callback", ClipLength);
                }
            }
        }
        // A bool that plays a clip named by the host (BoolClipEvents) ends it after ClipLength with the clip's event.
        public void SetBool(string name, bool value)
        {
            parameters[StringToHash(name)] = value;
            string clipEvent;
            if (BoolClipEvents.TryGetValue((name, value), out clipEvent))
            {
                foreach (MonoBehaviour b in GetComponents<MonoBehaviour>())
                {
                    Frames.AddTimer(b, clipEvent, ClipLength);
                }
            }
        }
        public bool GetBool(string name) { object v; return parameters.TryGetValue(StringToHash(name), out v) && (bool)v; }

        public void Play(string stateName) { state.hash = StringToHash(stateName); }
        public void Play(string stateName, int layer, float normalizedTime) { state.hash = StringToHash(stateName); }
        public void CrossFade(int stateNameHash, float transitionDuration, int layer, float normalizedTime) { state.hash = stateNameHash; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return state; }
    }
}
