/*
 * Moves the object along a bowed path from startPos to endPosition over travelTime seconds. Begin
 * activates the object and records the start time and the offset. Update turns elapsed time into a
 * fraction, and MoveObject places the object. When the fraction reaches 1, the object snaps to the
 * end point and can optionally return to startPos or be deactivated.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurvedLerp : MonoBehaviour {
	
	public Vector3 startPos;
	public Vector3 endPosition;
	public float travelTime;
	public float deviationFactorX;
	public float deviationFactorY;
	[HideInInspector]
	public bool disableOnFinish;
	[HideInInspector]
	public bool isFlying;
	[HideInInspector]
	public float fracComplete;
	public bool returnToOriginalPosition;
	
	private Transform mTrans;
	private Vector3 distance;
	private float startTime;
	
	/// <summary>
	/// Begin must run first, since it assigns mTrans.
	/// </summary>
	void Update() {
		if (isFlying) {
			float fracJourney = (Time.time - startTime) / travelTime;
			fracComplete = fracJourney;
			
			if (fracComplete >= 1) {
				MoveObject (1);
				isFlying = false;
				if(returnToOriginalPosition) {
					mTrans.position = startPos;
				}
				if(disableOnFinish) {
					mTrans.gameObject.SetActive(false);
				}
				return;
			}
			
			MoveObject (fracComplete);
		}
	}
	
	public void Begin(bool disableOnFinish = false) {
		mTrans = transform;
		mTrans.gameObject.SetActive (true);
		mTrans.position = startPos;
		distance = endPosition - startPos;
		this.disableOnFinish = disableOnFinish;
		startTime = Time.time;
		fracComplete = 0;
		isFlying = true;
	}
	
	private void MoveObject(float fFraction) {
		// This is linear progress plus a sine bulge that is zero at both ends and full at 0.5;
		// from (0,0) to (10,0) with deviationFactorY 2, halfway gives (5,2).
		float deviationX = distance .x * fFraction + Mathf.Sin(fFraction*Mathf.PI) * deviationFactorX;
		float deviationY = distance.y * fFraction  + Mathf.Sin (fFraction*Mathf.PI) * deviationFactorY;
		
		// The position is built as a Vector2, so z becomes 0.
		mTrans .position = new Vector2(startPos.x + deviationX,
		                          startPos.y + deviationY);
	}
}
