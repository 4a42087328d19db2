/*
 * Plain data holders for a subregion's identifiers and an outpost's invasion, SOS, timing and
 * return-price state; no logic lives here.
 */
using UnityEngine;

/// <summary>
/// Sub region id.
/// </summary>
public class SubRegionId
{
    public int region_id;
    public int subregion_id;
    public int subregion_db_id;
}

/// <summary>
/// Outpost.
/// </summary>
public class Outpost
{
    public int outPostId;
    public bool isActive;
    public bool isInvaded;
    public bool canSOS;
    public bool hadSendSOS;
    public int timeInvasion;
    public int timeCreated;
    public GameResources returnPrice;
    public UnityEngine.UI.Text remainingTime;
}
