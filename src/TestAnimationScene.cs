/*
 * A camera controller for a test scene. One finger drags the view, two fingers pinch to zoom, and
 * a back button returns to the Login scene. Update drives only the touch path. Both paths share
 * screenDelta as the drag anchor and clamp the orthographic size between minZoom and maxZoom.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TestAnimationScene : MonoBehaviour {

	private float CameraSizeHeight;
	/// <summary>
	/// The world point under the finger or mouse when the drag began; OnDragging measures against
	/// it.
	/// </summary>
	Vector3 screenDelta;
	private float scrollerZoomSpeed = 4f;
	private float minZoom = 2.5f;
	private float maxZoom = 20;

	void Start ()
	{
		// Caps rendering at 60 frames per second and pauses the app while it is in the background.
		Application.targetFrameRate = 60;
		Application.runInBackground = false;
	}

	void Update ()
	{
		ManageTouchControls();
	}

	void SetCameraHeight(float height)
	{
		// Keeps CameraSizeHeight in step with the camera's orthographic size.
		CameraSizeHeight = height;
		GetComponent<Camera>().orthographicSize = CameraSizeHeight;
	}

	void ManageTouchControls()
	{
		if (Input.touchCount == 1)
		{
			Touch t0 = Input.GetTouch(0);
			if (t0.phase == TouchPhase.Began)
			{
				screenDelta = GetComponent<Camera>().ScreenToWorldPoint(t0.position);
			}
			else if (t0.phase == TouchPhase.Moved)
			{
				OnDragging(Camera.main.ScreenToWorldPoint(t0.position));
			}
		}
		else if(Input.touchCount == 2)
		{
			Touch t0 = Input.GetTouch(0);
			Touch t1 = Input.GetTouch(1);

			Vector2 t0PrevPos = t0.position - t0.deltaPosition;
			Vector2 t1PrevPos = t1.position - t1.deltaPosition;

			float prevTouchDeltaMag = (t0PrevPos - t1PrevPos).magnitude;
			float touchDeltaMag = (t0.position - t1.position).magnitude;

			// Fingers moving apart shrink the size and zoom in. For example, a previous gap of 200
			// pixels and a current gap of 160 give deltaMag 1, so the size grows by 4 before the
			// clamp to 2.5 to 20.
			float deltaMag = ((prevTouchDeltaMag - touchDeltaMag)/40);

			GetComponent<Camera>().orthographicSize += deltaMag*scrollerZoomSpeed;
			SetCameraHeight(Mathf.Clamp(GetComponent<Camera>().orthographicSize, minZoom, maxZoom));
		}
	}

	void ManageMouseControls()
	{
		if (Input.GetMouseButtonDown(0))
		{
			screenDelta = GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);
		}
		
		
		if (Input.GetMouseButton(0)) 
		{
			OnDragging(Camera.main.ScreenToWorldPoint(Input.mousePosition));
		} 
		
		// Scrolling forward gives a positive axis value, which lowers the size and zooms in, at
		// the same speed factor as the pinch.
		if (Input.GetAxis("Mouse ScrollWheel") != 0) 
		{
			GetComponent<Camera>().orthographicSize -= Input.GetAxis("Mouse ScrollWheel") * scrollerZoomSpeed ;
			SetCameraHeight(Mathf.Clamp(GetComponent<Camera>().orthographicSize, minZoom, maxZoom));
		}
	}

	/// <summary>
	/// Moves the camera by the gap between the anchor and the pointer's current world point, so the
	/// grabbed world point returns under the pointer. Because the camera has moved, the anchor
	/// stays valid without being reset.
	/// </summary>
	void OnDragging(Vector3 screenCoords)
	{
		GetComponent<Camera>().transform.position = new Vector3(GetComponent<Camera>().transform.position.x + (screenDelta.x - screenCoords.x),
		                                                        GetComponent<Camera>().transform.position.y + (screenDelta.y - screenCoords.y),
		                                                        GetComponent<Camera>().transform.position.z);
	}

	/// <summary>
	/// Leaving loads the Login scene by name, which replaces the current scene.
	/// </summary>
	public void OnBackClick()
	{
		SceneManager.LoadScene("Login");
	}
}
