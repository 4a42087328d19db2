/*
 * Fades a CanvasGroup's alpha between 0 and 1. PlayForward and PlayReverse record a start time, a
 * start factor and a direction, and Update then advances animatedFactor each frame and copies it
 * to the group's alpha until it passes either end. Toggle and the two reset methods read or set
 * the same factor.
 */
using UnityEngine;

public class AnimateAlphaScript : MonoBehaviour {
	private const int ShowingDirection  =  1;

	private const int HidingDirection   = -1;

	public float startValue;
 	public float endValue;
	public float duration;
	
	[HideInInspector]
	public float animatedFactor;

	[SerializeField] 
	private CanvasGroup canvasGroup;

	private bool isPlaying;
	private float startTime;

	private int direction;	
	private float startFactor;
	private float durationAfterTimeScale;

	void Start () {
		isPlaying = false;
		animatedFactor = 0.0f;
		direction = ShowingDirection;
	}

	public void PlayForward(){
		// Update measures against Time.time, so the duration is multiplied by the current time
		// scale; for a duration of 2 at timeScale 0.5 this gives 1.
		durationAfterTimeScale = duration * Time.timeScale;
		startTime = Time.time;
		direction = ShowingDirection;
		startFactor = 0f;
		isPlaying = true;
	}

	public void PlayReverse(){
		durationAfterTimeScale = duration * Time.timeScale;
		startTime = Time.time;
		direction = HidingDirection;
		startFactor = 1f;
		isPlaying = true;
	}

	public void Toggle(){
		// Values strictly between 0 and 1 match neither branch, so a toggle during a fade does
		// nothing.
		if(animatedFactor <= 0){
			PlayForward();
		}else if(animatedFactor >= 1){
			PlayReverse();
		}
	}

	public void ResetToBegining() {
		Start ();

		canvasGroup.alpha = animatedFactor;
	}

	public void ResetToEnd() {
		isPlaying = false;
		direction = HidingDirection;
		animatedFactor = 1f;

		canvasGroup.alpha = animatedFactor;
	}

	void Update () {
		if(isPlaying){		
			float factorChange = (Time.time - startTime)/durationAfterTimeScale;
			animatedFactor = startFactor + factorChange * direction;

			// The factor can overshoot, for example to 1.03; alpha is clamped, but animatedFactor
			// keeps that value, which still meets Toggle's >= 1 test.
			if(animatedFactor > 1){
				canvasGroup.alpha = 1;
				isPlaying = false;
			}else if(animatedFactor < 0){
				canvasGroup.alpha = 0;
				isPlaying = false;
			}else{
				 canvasGroup.alpha = animatedFactor;
			}
		}
	}
}
