// Stand-in for Unity's engine (UnityEngine.Canvas, CanvasGroup): keep their values; nothing is drawn.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public bool pixelPerfect;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }
}
