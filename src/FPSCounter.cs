using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the average frame rate over each updateInterval, as the mean of per-frame rates scaled by
/// timeScale.
/// </summary>
public class FPSCounter : MonoBehaviour
{
	/// <summary>
	/// Interval at which FPS gets updated on the screen per second.
	/// </summary>

	public float updateInterval = 0.5f;
	private float accum   = 0; // FPS accumulated over the interval
	private int   frames  = 0; // Frames drawn over the interval
	private float timeleft; // Left time for current interval

	public Text text;

	// Use this for initialization
	void Start()
	{
		timeleft = updateInterval;  
	}
	
	// Update is called once per frame
	void Update()
	{
		timeleft -= Time.deltaTime;
		// A timeScale of zero adds nothing here, so the display reads 0 while the game is paused.
		accum += Time.timeScale/Time.deltaTime;
		++frames;

		// Interval ended - update GUI text and start new interval
		if( timeleft <= 0.0 ) {

			float fps = accum/frames;
			string sFPS = string.Format("{0:F2} FPS",fps);
		
			text.text = sFPS;
			timeleft = updateInterval;
			accum = 0.0f;
			frames = 0;
		}
	}
}
