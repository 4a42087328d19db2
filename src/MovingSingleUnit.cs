/*
 * Holds an animator, start and end points, and a total time.
 */
using UnityEngine;

public class MovingSingleUnit
{
    public Animator Anime;
    public Vector3  Start;
    public Vector3  End;
    public float    TotalTime;
}
