// Stand-in for Unity's engine (UnityEngine.ParticleSystem): keeps its settings; emits nothing.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public float duration = 5f;
        public float startLifetime = 5f;

        public void Play() { }
        public void Stop() { }
        public void Clear() { }
        public void Emit(int count) { }
    }
}
