using UnityEngine;

/// <summary>
/// The server's unix time in seconds, advancing with the clock since the server last told it.
/// </summary>
public static class ServerTime
{
	private static int serverTime;
	private static float setAt;

	public static void SetTime(int time)
	{
		serverTime = time;
		setAt = Time.realtimeSinceStartup;
	}

	public static int GetTime()
	{
		return serverTime + (int)(Time.realtimeSinceStartup - setAt);
	}
}
