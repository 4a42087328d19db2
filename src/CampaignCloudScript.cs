/*
 * Moves a cloud sideways every frame at speed units per second, and snaps it back to
 * startPosition_X once its local x reaches endPosition_X, so it loops.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Net.Sockets;
using MiniJSON;

public class CampaignCloudScript : MonoBehaviour {

	public float startPosition_X;
	public float endPosition_X;

	public float speed;

	void Update () {
		if(speed != 0f)
		{
			transform.Translate(speed * Time.deltaTime, 0f, 0f);
			if (transform.localPosition.x >= endPosition_X) {
				transform.localPosition = new Vector3 (startPosition_X, transform.localPosition.y, transform.localPosition.z);
			}
		}
	}
}
