// Replacement for the EnhancedUI EnhancedScroller plugin (its CustomEnhancedScroller form): a list
// on a ScrollRect that asks its delegate for the number of cells, their sizes and their views.
// Every cell is made at once (no virtualization); cleared cells are kept inactive for reuse.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedUI.EnhancedScroller
{
}

namespace EnhancedUI.CustomEnhancedScroller
{
    public interface ICustomEnhancedScrollerDelegate
    {
        int GetNumberOfCells(CustomEnhancedScroller scroller);

        float GetCellViewSize(CustomEnhancedScroller scroller, int dataIndex);

        CustomEnhancedScrollerCellView GetCellView(CustomEnhancedScroller scroller, int dataIndex, int cellIndex);
    }

    public class CustomEnhancedScrollerCellView : MonoBehaviour
    {
        public int dataIndex;

        internal CustomEnhancedScrollerCellView prefab;

        public virtual void RefreshCellView()
        {
        }
    }

    [RequireComponent(typeof(ScrollRect))]
    public class CustomEnhancedScroller : MonoBehaviour
    {
        public enum ScrollDirectionEnum
        {
            Vertical,
            Horizontal
        }

        public ScrollDirectionEnum scrollDirection;

        private ScrollRect scrollRect;
        private RectTransform container;
        private readonly List<CustomEnhancedScrollerCellView> activeCells = new List<CustomEnhancedScrollerCellView>();
        private readonly List<CustomEnhancedScrollerCellView> recycledCells = new List<CustomEnhancedScrollerCellView>();
        private readonly List<float> cellOffsets = new List<float>();
        private float contentSize;

        private ICustomEnhancedScrollerDelegate scrollerDelegate;
        private bool reloadData;

        /// <summary>
        /// Setting the delegate reloads the data on the next Update, as the plugin does.
        /// </summary>
        public ICustomEnhancedScrollerDelegate Delegate
        {
            get { return scrollerDelegate; }
            set { scrollerDelegate = value; reloadData = true; }
        }

        public int NumberOfCells
        {
            get { return Delegate != null ? Delegate.GetNumberOfCells(this) : 0; }
        }

        private bool Vertical
        {
            get { return scrollDirection == ScrollDirectionEnum.Vertical; }
        }

        /// <summary>
        /// How far the content can move: its size less the size of the scroller's own rect.
        /// </summary>
        private float ScrollSize
        {
            get
            {
                Rect view = GetComponent<RectTransform>().rect;
                return Mathf.Max(0f, contentSize - (Vertical ? view.height : view.width));
            }
        }

        /// <summary>
        /// Pixels from the top (vertical) or the left (horizontal), kept in the ScrollRect.
        /// </summary>
        private float ScrollPosition
        {
            get
            {
                return Vertical ? (1f - scrollRect.verticalNormalizedPosition) * ScrollSize : scrollRect.horizontalNormalizedPosition * ScrollSize;
            }
            set
            {
                float normalized = ScrollSize > 0f ? Mathf.Clamp01(value / ScrollSize) : 0f;
                if (Vertical)
                {
                    scrollRect.verticalNormalizedPosition = 1f - normalized;
                }
                else
                {
                    scrollRect.horizontalNormalizedPosition = normalized;
                }
            }
        }

        void Awake()
        {
            scrollRect = GetComponent<ScrollRect>();
            container = new GameObject("Container", typeof(RectTransform)).GetComponent<RectTransform>();
            container.SetParent(transform, false);
            container.SetAsFirstSibling();
            if (Vertical)
            {
                container.gameObject.AddComponent<VerticalLayoutGroup>();
            }
            else
            {
                container.gameObject.AddComponent<HorizontalLayoutGroup>();
            }
            scrollRect.content = container;
        }

        void Update()
        {
            if (reloadData)
            {
                ReloadData();
            }
        }

        /// <summary>
        /// Always scrolls back to the start; the plugin's ReloadData takes a scroll position factor
        /// to keep, which this one lacks.
        /// </summary>
        public void ReloadData()
        {
            reloadData = false;
            Build();
            ScrollPosition = 0f;
        }

        /// <summary>
        /// Builds the cells again for a changed count, keeping the scroll position.
        /// </summary>
        public void ResizeWithoutClear()
        {
            float position = ScrollPosition;
            Build();
            ScrollPosition = position;
        }

        public void ClearCells()
        {
            foreach (CustomEnhancedScrollerCellView cell in activeCells)
            {
                cell.gameObject.SetActive(false);
            }
            recycledCells.AddRange(activeCells);
            activeCells.Clear();
            cellOffsets.Clear();
            contentSize = 0f;
        }

        /// <summary>
        /// A cleared cell made from the same prefab, or a new copy of the prefab; active either way.
        /// </summary>
        public CustomEnhancedScrollerCellView GetCellView(CustomEnhancedScrollerCellView cellPrefab)
        {
            // Recycled cells are matched by the prefab they were copied from, where the plugin
            // matches them by the cell view's cellIdentifier string.
            CustomEnhancedScrollerCellView cell = recycledCells.Find(c => c.prefab == cellPrefab);
            if (cell != null)
            {
                recycledCells.Remove(cell);
            }
            else
            {
                cell = Instantiate(cellPrefab);
                cell.prefab = cellPrefab;
            }
            cell.gameObject.SetActive(true);
            cell.transform.SetParent(container, false);
            return cell;
        }

        /// <summary>
        /// Takes only the data index and puts that cell's start at the top or left edge, clamped to
        /// the scroll range, without the plugin's scroller and cell offsets or tweening.
        /// </summary>
        public void JumpToDataIndex(int dataIndex)
        {
            ScrollPosition = cellOffsets[dataIndex];
        }

        public void RefreshActiveCellViews()
        {
            foreach (CustomEnhancedScrollerCellView cell in activeCells)
            {
                cell.RefreshCellView();
            }
        }

        private void Build()
        {
            ClearCells();
            int count = NumberOfCells;
            for (int i = 0; i < count; i++)
            {
                float size = Delegate.GetCellViewSize(this, i);
                CustomEnhancedScrollerCellView cell = Delegate.GetCellView(this, i, i);
                cell.dataIndex = i;
                cell.transform.SetParent(container, false);
                cell.transform.SetAsLastSibling();
                RectTransform rect = cell.GetComponent<RectTransform>();
                rect.sizeDelta = Vertical ? new Vector2(rect.sizeDelta.x, size) : new Vector2(size, rect.sizeDelta.y);
                // Cells are laid end to end with no spacing or padding, where the plugin adds
                // these between and around them.
                rect.localPosition = Vertical ? new Vector3(0f, -contentSize, 0f) : new Vector3(contentSize, 0f, 0f);
                activeCells.Add(cell);
                cellOffsets.Add(contentSize);
                contentSize += size;
            }
            container.sizeDelta = Vertical ? new Vector2(container.sizeDelta.x, contentSize) : new Vector2(contentSize, container.sizeDelta.y);
        }
    }
}
