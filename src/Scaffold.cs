using UnityEngine;

/// <summary>
/// Empty behaviour; attaching it only marks an object.
/// </summary>
public class Scaffold : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
