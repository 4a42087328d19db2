/*
 * Plays a full-screen cloud animation through a static Clouds instance, set in Awake, which also
 * hides the object at once. Show and Hide activate the object, fire an animator trigger and set
 * isPlaying. OnShowCallback and OnHideCallback clear isPlaying, and OnHideCallback also
 * deactivates the object. Idle fires its trigger without touching isPlaying.
 */
using UnityEngine;

public class CloudsManager : MonoBehaviour {
	
	public static CloudsManager Clouds;
	
	[HideInInspector]
	public bool isPlaying;
	
	private Animator cloudsAnimator;	
	private readonly int ShowTrigger = Animator.StringToHash("Show");
	private readonly int HideTrigger = Animator.StringToHash("Hide");
	private readonly int IdleTrigger = Animator.StringToHash("Idle");
	
	void Awake ()
	{
		Clouds = this;
		cloudsAnimator = GetComponent<Animator>();
		gameObject.SetActive(false);
	}
	
	public void OnShowCallback ()
	{
		isPlaying = false;
	}
	
	public void OnHideCallback ()
	{
		gameObject.SetActive(false);
		isPlaying = false;
	}
	
	public void Show ()
	{
		gameObject.SetActive(true);
		isPlaying = true;
		cloudsAnimator.SetTrigger(ShowTrigger);
	}
	
	public void Hide ()
	{
		gameObject.SetActive(true);
		cloudsAnimator.SetTrigger(HideTrigger);
		isPlaying = true;
	}
	
	public void Idle ()
	{
		gameObject.SetActive(true);
		cloudsAnimator.SetTrigger(IdleTrigger);
	}
}
