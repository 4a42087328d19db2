// Stand-in for Unity's engine (UnityEngine.ParticleSystem): keeps its settings and whether it plays; emits nothing.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public float duration = 5f;
        public float startLifetime = 5f;

        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Clear() { }
        public void Emit(int count) { }
    }
}
