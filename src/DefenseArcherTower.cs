/*
 * Runs a defensive tower. In the Hit state it shoots one straight projectile per second at its
 * target and updates the target's health when the shot lands. On entering Dead it hides itself and
 * leaves a destruction effect and a ruin in its place.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class DefenseArcherTower : UnitsCommon 
{
	public GameObject[] UnitProjectiles;
	public Transform UnitProjectilesStart;

	private int currentProjectileId = 0;
	private float IdleTimeLeft;
	private float IdleTime = 1.0f;

	public override void SetSide(UnitSide newSide, bool withAnimation = true, bool forceChange = false){
		Side = newSide;
	}

	public override void SetState(UnitState newState, bool forceChange = false){
		//Check if unit is alive
		if(State != newState && newState == UnitState.Dead){
			//Building destroyed
			gameObject.SetActive(false);
			
			if(BattleSounds.instance != null){
				BattleSounds.instance.PlayOneShot(BattleSounds.instance.DestroyBuilding);
			}

			string ruinFile = "Buildings/ruin_3x3";
			
			//Add broken building
			try{
				GameObject deahAnimation = Instantiate(Resources.Load<GameObject>("Units/Effects/BuildingDestroyed"));
				deahAnimation.transform.position = transform.position;
				deahAnimation.transform.SetParent(transform.parent);
				var timer = deahAnimation.AddComponent<Timer>();
				timer.DestoryTheGameObject = true;
				timer.CountDown = 5.0f;
				timer.Pause = false;

				GameObject trapRuin = Instantiate(Resources.Load<GameObject>(ruinFile));
				trapRuin.transform.position = transform.position;
				trapRuin.transform.SetParent(transform.parent);
			}catch(System.Exception e){
				Debug.Log(ruinFile + " // " + e.Message);
			}
		}else if(!gameObject.activeSelf){
			gameObject.SetActive(true);
		}

		State = newState;
	}

	// Update is called once per frame
	void Update ()
	{
		// A dead tower neither counts time nor fires.
		if(State == UnitState.Dead) return;

		//Attack target
		if(State == UnitState.Hit){
			IdleTimeLeft += Time.deltaTime;
			
			if(IdleTimeLeft >= IdleTime){
				IdleTimeLeft = 0f;
				StartCoroutine(UpdateProjectile());
			}
		}
	}

	IEnumerator UpdateProjectile(){
		GameObject target = CurrentTarget.GiveMeTarget();
		if(target == null) yield break;

		int projectileId = currentProjectileId;
		currentProjectileId++;
		if(currentProjectileId >= UnitProjectiles.Length){
			currentProjectileId = 0;
		}

		UnitProjectiles[projectileId].SetActive(true);
		Vector3 projStart = UnitProjectilesStart.position;
		Vector3 targetPosition = target.transform.position;
		// The target is flattened to the launch depth and fixed at launch. Flight takes 0.1 s per
		// unit, e.g. 20 units take 2 s.
		targetPosition.z = projStart.z;
		UnitProjectiles[projectileId].transform.position = projStart;
		UnitProjectiles[projectileId].transform.LookAt(target.transform);
		UnitProjectiles[projectileId].transform.Rotate(Vector3.up, 90.0f);

		double currentTime = 0;
		float totalTime = 0.1f * Vector3.Distance(projStart, targetPosition);
		while (currentTime < totalTime) {
			UnitProjectiles[projectileId].transform.position =  Vector3.Lerp(projStart, targetPosition, (float)currentTime/totalTime);
			currentTime += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		
		UnitProjectiles[projectileId].SetActive(false);

		if(CurrentTarget != null){
			CurrentTarget.PopulateHealthBar(true);
		}
	}
}
