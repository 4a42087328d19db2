// Stand-in for Unity's engine (UnityEngine.Canvas, CanvasGroup): keep their values; nothing is drawn.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public bool pixelPerfect;
        public int sortingOrder;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}
