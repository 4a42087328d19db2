// Stand-in for Unity's engine (UnityEngine.UI.ScrollRect, Scrollbar): places its content by the normalized position; nothing scrolls by itself.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
    }

    public class ScrollRect : UIBehaviour
    {
        RectTransform m_Content;
        Scrollbar m_VerticalScrollbar;

        public bool horizontal = true;
        public bool vertical = true;
        public bool inertia = true;
        public Vector2 velocity;

        // Made on first use as children "Content" and "Scrollbar Vertical", as Unity's menu makes every scroll view.
        public RectTransform content { get { return m_Content ?? (m_Content = UIChild.Make<RectTransform>(this, "Content")); } set { m_Content = value; } }
        public Scrollbar verticalScrollbar { get { return m_VerticalScrollbar ?? (m_VerticalScrollbar = UIChild.Make<Scrollbar>(this, "Scrollbar Vertical")); } set { m_VerticalScrollbar = value; } }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }

        public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }

        public void StopMovement() { velocity = Vector2.zero; }

        // 0 when the content's low edge sits on the view's low edge, 1 when its high edge sits on the view's high edge.
        float GetNormalized(int axis)
        {
            RectTransform c = content;
            Rect view = ((RectTransform)transform).rect;
            float contentMin = c.localPosition[axis] + c.rect.min[axis];
            float hidden = c.rect.size[axis] - view.size[axis];
            if (hidden <= 0f)
            {
                return view.min[axis] > contentMin ? 1f : 0f;
            }
            return (view.min[axis] - contentMin) / hidden;
        }

        void SetNormalized(float value, int axis)
        {
            RectTransform c = content;
            Rect view = ((RectTransform)transform).rect;
            float contentMin = c.localPosition[axis] + c.rect.min[axis];
            float hidden = c.rect.size[axis] - view.size[axis];
            Vector3 p = c.localPosition;
            p[axis] += view.min[axis] - value * hidden - contentMin;
            c.localPosition = p;
        }
    }
}
