using UnityEngine;
using System.Collections;

/// <summary>
/// Global script wich all in-game windows are using
/// </summary>
public class WindowScript : MonoBehaviour
{
	/// <summary>
	/// Return true if window is used by map camera
	/// </summary>
	public bool isCameraWindow;

	[HideInInspector]
	public RectTransform rectTransform;

	/// <summary>
	/// One handle is shared by open and close, so starting either transition stops the other.
	/// </summary>
	protected Coroutine coroutineInstance;                // Used to assign transition coroutine to instance

	private Vector3 defaultTransitionSpeed = Vector3.zero;    // Used for transition
	private float defaultTransitionTime = 0.1f;               // Used for transition


	/// <summary>
	/// The field can be set in the inspector. Otherwise it is taken from this GameObject.
	/// </summary>
	void Awake()
	{
		if (rectTransform == null)
			rectTransform = GetComponent<RectTransform>();
	}


	// Shared function for closing window
	public void OnCloseClick()
	{
		GuiManager.gui.CloseActiveWindow(false);
	}


	#region CallBacks

	/// <summary>
	/// On window open callback
	/// </summary>
	public virtual void OnOpenCallback()
	{
		return;
	}

	/// <summary>
	/// On window open callback
	/// Call from transition
	/// </summary>
	public virtual void OnOpenFinishedCallback()
	{
		return;
	}

	/// <summary>
	/// Calls after rectTransform and coroutine initialization
	/// </summary>
	public virtual void PopulateWindow()
	{
		return;
	}

	/// <summary>
	/// On window close callback
	/// </summary>
	public virtual void OnCloseCallback()
	{
		return;
	}

	/// <summary>
	/// On window close callback
	/// Call from closing transition
	/// </summary>
	public virtual void OnCloseFinishedCallback()
	{
		return;
	}

	#endregion CallBacks

	/// <summary>
	/// Display selected window
	/// </summary>
	public virtual void ShowWindow()
	{
		// Just in case
		if (rectTransform == null)
			rectTransform = GetComponent<RectTransform>();

		// Clears velocity left over from an interrupted transition, so opening starts at rest.
		defaultTransitionSpeed = Vector3.zero;

		// If this window is not used as camera window, set it to the center position
		if (!isCameraWindow)
			rectTransform.position = new Vector3(Screen.width / 2, Screen.height / 2);

		// Zero scale is set before activation so the first visible frame is not at full size.
		rectTransform.localScale = Vector3.zero;
		rectTransform.gameObject.SetActive(true);

		// If coroutine is still active (i.e. - double clicking)
		// Stop it first to prevent many coroutines gathering up
		if (coroutineInstance != null)
			StopCoroutine(coroutineInstance);

		// Start coroutine to show the window to get smooth transition
		coroutineInstance = StartCoroutine(ShowWindowTransition());

		return;
	}

	/// <summary>
	/// Window opening transition function
	/// </summary>
	private IEnumerator ShowWindowTransition()
	{
		// Snaps to one above 0.995. The open callback runs only when this loop finishes.
		while (rectTransform.localScale != Vector3.one)
		{
			Vector3 scale = rectTransform.localScale;

			// Correct scaling
			if (scale.x > 0.995f)
			{
				Vector3 finalScale = Vector3.one;
				rectTransform.localScale = finalScale;
				yield return finalScale;
			}
			else
			{
				rectTransform.localScale = Vector3.SmoothDamp(rectTransform.localScale, Vector3.one, ref defaultTransitionSpeed, defaultTransitionTime);
				yield return new WaitForEndOfFrame();
			}
		}

		// Call callback after transition is success
		OnOpenFinishedCallback();

		yield break;
	}

	/// <summary>
	/// Close active window
	/// </summary>
	public virtual void CloseWindow()
	{
		// Just in case
		if (rectTransform == null)
			rectTransform = GetComponent<RectTransform>();

		// Clears the opening velocity, which points toward one and would slow the shrink.
		defaultTransitionSpeed = Vector3.zero;

		// If coroutine is still active (i.e. - when window is opening)
		// Stop it first to prevent many coroutines gathering up
		if (coroutineInstance != null)
			StopCoroutine(coroutineInstance);

		// Start coroutine to close this window with smooth transition
		coroutineInstance = StartCoroutine(CloseWindowTransition());

		return;
	}

	/// <summary>
	/// Window closing transition function
	/// </summary>
	private IEnumerator CloseWindowTransition()
	{
		while (rectTransform.localScale != Vector3.zero)
		{
			if (rectTransform.localScale.x < 0.005f)
			{
				// The callback runs while the object is still active and before the scale becomes
				// zero.
				OnCloseFinishedCallback();
				rectTransform.localScale = Vector3.zero;
				// When rectTransform is on this GameObject, deactivating it also stops this
				// coroutine.
				rectTransform.gameObject.SetActive(false);
				yield return null;
			}
			else
			{
				rectTransform.localScale = Vector3.SmoothDamp(rectTransform.localScale, Vector3.zero, ref defaultTransitionSpeed, defaultTransitionTime);
				yield return new WaitForEndOfFrame();
			}
		}

		yield break;
	}
}
