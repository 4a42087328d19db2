/*
 * Represents a building during battle. Entering the Dead state hides it, plays a castle or
 * building destruction sound, and spawns a timed destruction effect plus a ruin prefab sized to
 * the building's footprint. Any other state shows it again. It also forwards its grid cell to a
 * road script and gives attackers a random aim point around itself.
 */
using UnityEngine;

public class BuildingInBattle : UnitsCommon 
{
	public	int					BuildingId;
	public	RoadOrientation		roadScript;
	public	int					currentX;
	public	int					currentY;
	public	int					entityId;
	public	int 				cnt;

	public override void SetState (UnitState newState, bool forceChange = false)
	{
		if (State == newState)
		{
			return;
		}
		if (newState == UnitState.Dead)
		{
			gameObject.SetActive (false);
			if (BattleSounds.instance != null)
			{
				if (StaticData.BuildingsInfo [BuildingId].type == "TownHall")
				{
					BattleSounds.instance.Play (BattleSounds.instance.DestroyCastle);
				}
				else
				{
					BattleSounds.instance.PlayOneShot (BattleSounds.instance.DestroyBuilding);
				}
			}
			// The ruin prefab is picked by footprint, so a 3 by 3 building loads
			// "Buildings/ruin_3x3".
			string	path = "Buildings/ruin_" + StaticData.BuildingsInfo [BuildingId].width + "x" + StaticData.BuildingsInfo [BuildingId].height;
            try
            {
                GameObject destroy = Instantiate(Resources.Load<GameObject>("Units/Effects/BuildingDestroyed")) as GameObject;
                destroy.transform.position = transform.position;
                destroy.transform.SetParent(transform.parent);

                Timer t = destroy.AddComponent<Timer>();
                t.DestoryTheGameObject = true;
                t.CountDown = 5;
                t.Pause = false;

                GameObject house = Instantiate(Resources.Load<GameObject>(path)) as GameObject;
                house.transform.position = transform.position;
                house.transform.SetParent(transform.parent);
            }
            catch (System.Exception e)
            {
                Debug.Log (path + " // " + e.Message);
            }
		}
		else
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive (true);
		}
		State = newState;
	}

	public void PopulateRoad ()
	{
		if (roadScript == null)
		{
			return;
		}
		roadScript.Populate (entityId, (int) currentX, (int) currentY, true);	
	}

	public Vector3 GetBuildingRandomHit ()
	{
		// The aim point lies up to 1 unit off centre on x and y, with z set to 0.
		return (new Vector3 (transform.position.x + Random.Range (-1f, 1f),
								transform.position.y + Random.Range (-1f, 1f), 0));
	}

}
