/*
 * Bobs the object upward by 0.04 units and back, then removes this component. Start records the
 * position and an offset target, and Update steps a three-state machine: it lerps y up over 0.1
 * seconds, lerps it down over 0.1 seconds, then snaps back to the recorded position.
 */
using UnityEngine;

public class BounceAndDestory : MonoBehaviour {

	double total_time = 0;
	byte status = 0;
	float time_step = 0.1f;
	Vector3 scale = new Vector3(0.04f, 0.04f, 0.04f);
	Vector3 original_scale;

	// Use this for initialization
	void Start () {
		original_scale = gameObject.transform.position;
		// The target is the recorded position plus 0.04 on each axis, and only its y is used.
		this.scale += this.original_scale;
	
	}
	
	// Update is called once per frame
	void Update () {
		if (status == 0) {

			this.gameObject.transform.position = new Vector3(this.original_scale.x, Mathf.Lerp(this.original_scale.y, this.scale.y, (float)(total_time / time_step)), this.gameObject.transform.position.z);
			if ((total_time / time_step) >= 1.0) {
				total_time = 0;
				status = 1;
			}

		} else if (status == 1) {

			this.gameObject.transform.position = new Vector3(this.original_scale.x, Mathf.Lerp(this.scale.y, this.original_scale.y, (float)(total_time / time_step)), this.gameObject.transform.position.z);
			if ((total_time / time_step) >= 1.0) {
				total_time = 0;
				status = 2;
			}

		} else if (status == 2) {

			this.gameObject.transform.position = this.original_scale;

			// This destroys only this component, not the GameObject.
			Destroy (this);
		}

		this.total_time += Time.deltaTime;
	
	}
}
