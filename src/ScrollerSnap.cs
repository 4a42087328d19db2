/*
 * Snaps a horizontally paged ScrollRect to whole screens. After a drag ends, Update waits until
 * horizontal velocity falls below minScrollerSpeed. CalcScreenSnap then rounds MainScrollRect's x
 * position to a screen index between 0 and 1 - Screens, reports it one-based through
 * CallbackMethod and starts a SmoothDamp toward that screen. A new drag stops the easing, and
 * velocity is zeroed whenever MainScrollRect goes outside minPosition..maxPosition.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollerSnap : UIBehaviour, IBeginDragHandler, IEndDragHandler
{
    private ScrollRect scroller;
    public GameObject MainScrollRect;
    public int Screens;
    public int ScreenWidth;
    public float GridSpacing;
    public System.Action<int> CallbackMethod;
    private Vector2 refDampSpeed = Vector2.zero;

    public float minScrollerSpeed = 15f;
    public float dampTime = 0.08f;

    private float sizePerScreen;

    private bool isSliding;
    private bool isAutosliding;

    public float minPosition;
    public float maxPosition;

    private Vector2 position;
    private Vector2 destinationPosition;

    private void OnEnable()
    {
        if (scroller == null)
        {
            scroller = GetComponent<ScrollRect>();
        }
    }

    /// <summary>
    /// Takes a one-based screen: screen 1 maps to index 0 and screen 3 to -2. sizePerScreen is set
    /// first because SnapToScreen reads it. No callback is made.
    /// </summary>
    public void SetScreen(int screen)
    {
        sizePerScreen = ScreenWidth + GridSpacing;
        SnapToScreen(1 - screen);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        isSliding = true;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        isAutosliding = false;
    }

    void Update()
    {
        if (isSliding)
        {
            if (Mathf.Abs(scroller.velocity.x) < minScrollerSpeed)
            {
                scroller.velocity = Vector2.zero;
                CalcScreenSnap();
                isSliding = false;
            }
        }
        if (scroller.velocity.x != 0)
        {
            if (MainScrollRect.transform.localPosition.x < minPosition || MainScrollRect.transform.localPosition.x > maxPosition)
            {
                scroller.velocity = Vector2.zero;
            }
        }
        if (isAutosliding)
        {
            // Easing continues every frame, even after arriving, until the next drag begins.
            MainScrollRect.transform.localPosition = Vector2.SmoothDamp(MainScrollRect.transform.localPosition, destinationPosition, ref refDampSpeed, dampTime);
        }
    }

    void CalcScreenSnap()
    {
        sizePerScreen = ScreenWidth + GridSpacing;
        // Example: ScreenWidth 1000 and GridSpacing 20 give 1020. An x of -1300 gives round(-1.27
        // + 0.2) = -1, and an x of -1800 gives round(-1.76 + 0.2) = -2.
        int screenSnap = (int)Mathf.Round(MainScrollRect.transform.localPosition.x / sizePerScreen + 0.2f);
        if (screenSnap > 0)
        {
            screenSnap = 0;
        }
        else if (screenSnap < 1 - Screens)
        {
            screenSnap = 1 - Screens;
        }
        SnapToScreen(screenSnap);

        if (CallbackMethod != null)
            CallbackMethod(Mathf.Abs(screenSnap) + 1);
    }

    void SnapToScreen(int screen)
    {
        // Example: screen -1, sizePerScreen 1020 and ScreenWidth 1000 give x = -1020 - 500 =
        // -1520. ScreenWidth / 2 is integer division.
        destinationPosition = new Vector3(screen * sizePerScreen - ScreenWidth / 2, 0, 0);
        isAutosliding = true;
    }
}
