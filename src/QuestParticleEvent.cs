/*
 * Plain data for one particle flight: start and end points, travel time, radius and flags.
 */
using UnityEngine;

public class QuestParticleEvent {

	public bool changeScene = false;

	public Vector3 startCoords = Vector3.zero;
	public Vector3 endCoords = Vector3.zero;

	public float travelTime = 1;
	public int radius = 50;

	public string specialAction = string.Empty;
}
