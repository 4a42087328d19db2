using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class CameraScript : MonoBehaviour
{
    /// <summary>
    /// Holds the last instance to run Awake; a later camera script replaces it.
    /// </summary>
    [HideInInspector]
    public static CameraScript instance;

    [HideInInspector]
    public float CameraSizeHeight;
    [HideInInspector]
    public float CameraSizeWidth;

    [HideInInspector]
    public Camera attachedCamera;

    /// <summary>
    /// minZoom is the larger orthographic size, i.e. the furthest zoom out, and maxZoom the smaller
    /// one, which is why Clamp takes maxZoom first.
    /// </summary>
    [HideInInspector]
    public float minZoom;
    [HideInInspector]
    public float maxZoom;
    [HideInInspector]
    public float defaultZoom;

    [HideInInspector]
    public bool isCameraMoving;
    public bool lockCamera = false;

    private float transitionTime = 0.15f;
    private float zoomTransitionTime = 0.1f;
    private Vector3 camSpeed = Vector3.zero;
    private float middlePointMoveStep = 8f;

    private bool isUsingMiddlePoint;

    public System.Action<float> setCameraHeightAction;
    public System.Action endCameraMovementAction;
    public System.Action endCameraZoomingAction;
    public System.Action middlePointAction;

    private Vector3 cameraDestinationCoordinates;
    private Vector3 cameraMiddlePoint;
    private float cameraZoom;
    private float middleZoom;
    private float cameraZoomSpeed;

    [HideInInspector]
    public bool clampCameraZoom = true;

    private float initialSize;
    private bool windowIsOpened = false;


    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake()
    {
        attachedCamera = Camera.main;
        instance = this;
    }


    /// <summary>
    /// Init this instance.
    /// </summary>
    public void Init()
    {
        // The diagonal in inches picks the limits; a screen of 6 inches or more gets a wider range
        // outside the Campaign scene.
        float inches = ScreenInches();

        //init object depends on scane type
        if (inches >= 6f)
        {
            if (SceneManager.GetActiveScene().name == "Campaign")
            {
                maxZoom = 3;
                minZoom = 12;
                defaultZoom = 6;
            }
            else
            {
                maxZoom = 4;
                minZoom = 15;
                defaultZoom = 6;
            }
        }
        else
        {
            if (SceneManager.GetActiveScene().name == "Campaign")
            {
                maxZoom = 3;
                minZoom = 12;
                defaultZoom = 6;
            }
            else
            {
                maxZoom = 4;
                minZoom = 14;
                defaultZoom = 5;
            }
        }

    }


    /// <summary>
    /// Screens inches calculation.
    /// </summary>
    /// <returns>Screen inches.</returns>
    private float ScreenInches()
    {
        // Width 1920 and height 1080 at 320 dpi give about 2203 / 320 ≈ 6.9 inches; this relies on
        // Screen.dpi being non-zero.
        return Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Screen.dpi;
    }


    /// <summary>
    /// Moves the camera.
    /// </summary>
    /// <param name="destination">Destination.</param>
    /// <param name="targetZoom">Target zoom.</param>
    public void MoveCamera(Vector3 destination, float targetZoom)
    {
        // The camera is kept at z = -10 so that the 2D scene stays in front of it.
        destination.z = -10;

        cameraDestinationCoordinates = destination;
        cameraZoom = Mathf.Clamp(targetZoom, maxZoom, minZoom);

        isCameraMoving = true;
        isUsingMiddlePoint = false;
    }


    /// <summary>
    /// Moves the camera.
    /// </summary>
    /// <param name="destination">Destination.</param>
    public void MoveCamera(Vector3 destination)
    {
        destination.z = -10;

        cameraDestinationCoordinates = destination;
        cameraZoom = attachedCamera.orthographicSize;

        isCameraMoving = true;
        isUsingMiddlePoint = false;
    }


    /// <summary>
    /// Moves the camera.
    /// </summary>
    /// <param name="targetZoom">Target zoom.</param>
    public void MoveCamera(float targetZoom)
    {
        cameraDestinationCoordinates = attachedCamera.transform.position;
        // This overload neither clamps the target zoom nor resets z, since it keeps the current
        // position.
        cameraZoom = targetZoom;

        isCameraMoving = true;
        isUsingMiddlePoint = false;
    }


    /// <summary>
    /// Moves the camera three point.
    /// </summary>
    /// <param name="destination">Destination.</param>
    /// <param name="targetZoom">Target zoom.</param>
    /// <param name="middlePoint">Middle point.</param>
    /// <param name="middleZoom">Middle zoom.</param>
    public void MoveCameraThreePoint(Vector3 destination, float targetZoom, Vector3 middlePoint, float middleZoom)
    {
        destination.z = -10;

        cameraDestinationCoordinates = destination;
        cameraZoom = Mathf.Clamp(targetZoom, maxZoom, minZoom);

        cameraMiddlePoint = new Vector3(middlePoint.x, middlePoint.y, -10f);
        this.middleZoom = Mathf.Clamp(middleZoom, maxZoom, minZoom);

        isCameraMoving = true;
        isUsingMiddlePoint = true;
    }


    /// <summary>
    /// Moves the camera three point. Zoom = current zoom level.
    /// </summary>
    /// <param name="destination">Destination.</param>
    /// <param name="targetZoom">Target zoom.</param>
    /// <param name="middlePoint">Middle point.</param>
    public void MoveCameraThreePoint(Vector3 destination, float targetZoom, Vector3 middlePoint)
    {
        destination.z = -10;

        cameraDestinationCoordinates = destination;
        cameraZoom = Mathf.Clamp(targetZoom, maxZoom, minZoom);

        cameraMiddlePoint = new Vector3(middlePoint.x, middlePoint.y, -10f);
        middleZoom = attachedCamera.orthographicSize;

        isCameraMoving = true;
        isUsingMiddlePoint = true;
    }


    /// <summary>
    /// Moves the camera three point. Current position as a middle point.
    /// </summary>
    /// <param name="destination">Destination.</param>
    /// <param name="targetZoom">Target zoom.</param>
    /// <param name="middleZoom">Middle zoom.</param>
    public void MoveCameraThreePoint(Vector3 destination, float targetZoom, float middleZoom)
    {
        destination.z = -10;

        cameraDestinationCoordinates = destination;
        cameraZoom = Mathf.Clamp(targetZoom, maxZoom, minZoom);

        // With no middle point given, the halfway point between the current position and the
        // destination is used.
        cameraMiddlePoint = Vector3.Lerp(attachedCamera.transform.position, destination, 0.5f);
        this.middleZoom = Mathf.Clamp(middleZoom, maxZoom, minZoom);

        isCameraMoving = true;
        isUsingMiddlePoint = true;
    }


    /// <summary>
    /// Moves the camera three point. Zoom = current level. Current position as a middle point.
    /// </summary>
    /// <param name="destination">Destination.</param>
    /// <param name="middleZoom">Middle zoom.</param>
    public void MoveCameraThreePoint(Vector3 destination, float middleZoom)
    {
        destination.z = -10;

        cameraDestinationCoordinates = destination;
        cameraZoom = attachedCamera.orthographicSize;

        cameraMiddlePoint = Vector3.Lerp(attachedCamera.transform.position, destination, 0.5f);
        this.middleZoom = Mathf.Clamp(middleZoom, maxZoom, minZoom);

        isCameraMoving = true;
        isUsingMiddlePoint = true;
    }


    /// <summary>
    /// Moves the camera three point. Zoom = current level.
    /// </summary>
    /// <param name="destination">Destination.</param>
    /// <param name="middlePoint">Middle point.</param>
    public void MoveCameraThreePoint(Vector3 destination, Vector3 middlePoint)
    {
        destination.z = -10;

        cameraDestinationCoordinates = destination;
        cameraZoom = attachedCamera.orthographicSize;

        cameraMiddlePoint = new Vector3(middlePoint.x, middlePoint.y, -10f);
        middleZoom = attachedCamera.orthographicSize;

        isCameraMoving = true;
        isUsingMiddlePoint = true;
    }


    /// <summary>
    /// Sets the camera height.
    /// </summary>
    /// <param name="height">Height.</param>
    public void SetCameraHeight(float height)
    {
        if (setCameraHeightAction != null)
        {
            setCameraHeightAction(height);
        }

        CameraSizeHeight = height;

        // The stored width is half the visible width from the aspect ratio, for example a height
        // of 5 at 16:9 gives about 8.9.
        CameraSizeWidth = (float)Screen.width / (float)Screen.height * CameraSizeHeight;
        attachedCamera.orthographicSize = CameraSizeHeight;
    }


    /// <summary>
    /// Clamps the camera's height.
    /// </summary>
    public void ClampCameraHeight()
    {
        if (clampCameraZoom)
        {
            SetCameraHeight(Mathf.Clamp(attachedCamera.orthographicSize, maxZoom, minZoom));
        }
    }


    /// <summary>
    /// Sets the camera's size.
    /// </summary>
    public void SetCameraSize()
    {
        // The first call saves the zoom to return to; repeated calls leave it alone until
        // ReturnCameraSizeToOriginal is called.
        if (windowIsOpened)
        {
            return;
        }

        initialSize = attachedCamera.orthographicSize;
        windowIsOpened = true;
        SetCameraHeight(5);
    }


    /// <summary>
    /// Returns the camera's size to the original one.
    /// </summary>
    public void ReturnCameraSizeToOriginal()
    {
        SetCameraHeight(initialSize);
        windowIsOpened = false;
    }


    /// <summary>
    /// Clamps the camera position.
    /// </summary>
    /// <param name="min">Minimum view point.</param>
    /// <param name="max">Maximum view point.</param>
    public void ClampCameraPosition(Vector2 min, Vector2 max)
    {
        // The position is not clamped during a scripted move, so the move can reach its target.
        if (isCameraMoving)
            return;

        // Each axis is clamped on one side only; if the view is wider than the bounds, only the
        // max edge is enforced.
        if (attachedCamera.transform.position.x + CameraSizeWidth > max.x)
        {
            attachedCamera.transform.position = new Vector3(max.x - CameraSizeWidth, attachedCamera.transform.position.y, attachedCamera.transform.position.z);
        }
        else if (attachedCamera.transform.position.x - CameraSizeWidth < min.x)
        {
            attachedCamera.transform.position = new Vector3(min.x + CameraSizeWidth, attachedCamera.transform.position.y, attachedCamera.transform.position.z);
        }

        if (attachedCamera.transform.position.y + CameraSizeHeight > max.y)
        {
            attachedCamera.transform.position = new Vector3(attachedCamera.transform.position.x, max.y - CameraSizeHeight, attachedCamera.transform.position.z);
        }
        else if (attachedCamera.transform.position.y - CameraSizeHeight < min.y)
        {
            attachedCamera.transform.position = new Vector3(attachedCamera.transform.position.x, min.y + CameraSizeHeight, attachedCamera.transform.position.z);
        }
    }


    /// <summary>
    /// Zooms the camera in or out on current position.
    /// </summary>
    /// <param name="destinationZoom">New zoom level.</param>
    /// <param name="totalTime">Animation duration. By default 1 second.</param>
    /// <param name="clampCamera">Use camera zoom clamping.</param>
    public void ZoomOnPosition(float destinationZoom, float totalTime = 1.0f, bool clampCamera = true)
    {
        ZoomOnPosition(attachedCamera.transform.position, destinationZoom, attachedCamera.orthographicSize, totalTime, clampCamera);
    }


    /// <summary>
    /// Zooms the camera in or out on specified position.
    /// </summary>
    /// <param name="position">position</param>
    /// <param name="startZoom">Zoom start size.</param>
    /// <param name="totalTime">Animation duration. By default 1 second.</param>
    public void ZoomOnPosition(Vector3 position, float destinationZoom, float startZoom, float totalTime = 1.0f, bool clampCamera = true)
    {
        position = new Vector3(position.x, position.y, -10f);
        StartCoroutine(ZoomOnPositionRoutine(position, destinationZoom, startZoom, totalTime, clampCamera));
    }


    /// <summary>
    /// Zooms the camera in or out on specified position - coroutine.
    /// </summary>
    /// <returns>The on position coroutine.</returns>
    /// <param name="position">position</param>
    /// <param name="destinationZoom">New zoom level.</param>
    /// <param name="startZoom">Zoom start size.</param>
    /// <param name="totalTime">Animation duration.</param>
    IEnumerator ZoomOnPositionRoutine(Vector3 position, float destinationZoom, float startZoom, float totalTime, bool clampCamera = true)
    {
        // Stopping any scripted move keeps Update from working against the zoom animation.
        isCameraMoving = false;
        // Passing false lets the zoom go beyond the limits until the routine ends and clamping is
        // turned back on.
        clampCameraZoom = clampCamera;

        float currentTime = 0f;

        attachedCamera.transform.position = position;
        SetCameraHeight(startZoom);

        while (currentTime < totalTime)
        {
            SetCameraHeight(Mathf.Lerp(startZoom, destinationZoom, currentTime / totalTime));
            // The position is set again each frame so a camera that drifts or is dragged stays on
            // the zoom target.
            attachedCamera.transform.position = position;

            currentTime += Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }

        clampCameraZoom = true;
        isCameraMoving = false;
    }


    /// <summary>
    /// Update this instance.
    /// </summary>
    void Update()
    {
        if (isCameraMoving)
        {
            if (isUsingMiddlePoint)
            {
                // The middle leg moves at a fixed step of 0.8 units per frame, independent of
                // frame time, while the zoom eases in.
                attachedCamera.transform.position = Vector3.MoveTowards(attachedCamera.transform.position, cameraMiddlePoint, zoomTransitionTime * middlePointMoveStep);
                attachedCamera.orthographicSize = Mathf.SmoothDamp(attachedCamera.orthographicSize, middleZoom, ref cameraZoomSpeed, zoomTransitionTime);

                if (Vector2.Distance(attachedCamera.transform.position, cameraMiddlePoint) < 0.1f && Mathf.Abs(attachedCamera.orthographicSize - middleZoom) < 0.1f)
                {
                    isUsingMiddlePoint = false;
                    if (middlePointAction != null)
                    {
                        middlePointAction();
                    }
                    // Calling Update again starts the final leg in this same frame, so the camera
                    // does not stand still for a frame.
                    Update();
                }
            }
            else
            {
                attachedCamera.transform.position = Vector3.SmoothDamp(attachedCamera.transform.position, cameraDestinationCoordinates, ref camSpeed, transitionTime);
                attachedCamera.orthographicSize = Mathf.SmoothDamp(attachedCamera.orthographicSize, cameraZoom, ref cameraZoomSpeed, zoomTransitionTime);
                CameraSizeHeight = attachedCamera.orthographicSize;
                CameraSizeWidth = (float)Screen.width / (float)Screen.height * CameraSizeHeight;

                //Stop camera movement
                if (Vector2.Distance(attachedCamera.transform.position, cameraDestinationCoordinates) < 0.1f && Mathf.Abs(attachedCamera.orthographicSize - cameraZoom) < 0.1f)
                {
                    isCameraMoving = false;

                    // On arrival, position and size snap to the exact targets, which removes the
                    // 0.1 tolerance left by the easing.
                    attachedCamera.transform.position = cameraDestinationCoordinates;
                    SetCameraHeight(cameraZoom);

                    // The callbacks are cleared as they run, so each registered action fires
                    // only for one move.
                    if (endCameraMovementAction != null)
                    {
                        System.Action movementAction = endCameraMovementAction;
                        endCameraMovementAction = null;
                        movementAction();
                    }
                    if (endCameraZoomingAction != null)
                    {
                        System.Action zoomingAction = endCameraZoomingAction;
                        endCameraZoomingAction = null;
                        zoomingAction();
                    }
                }
            }
        }
    }


    /// <summary>
    /// Clamps the camera zoom while the camera is moving.
    /// </summary>
    void LateUpdate()
    {
        if (isCameraMoving)
        {
            // This runs after Update has eased the size, so the limits take precedence over a
            // target beyond them.
            ClampCameraHeight(); //Clamping camera image size
        }
    }

}
