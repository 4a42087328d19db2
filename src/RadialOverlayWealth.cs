/*
 * Shows, for each package of the building's type, the wealth reward plus this castle building's
 * per-package bonus, and the package period as time text, then shows the panel. During the
 * tutorial, Show notifies the tutorial and keeps only the first child active; Hide reactivates the
 * others.
 */
using UnityEngine;
using UnityEngine.UI;

public class RadialOverlayWealth : MonoBehaviour {

	RadialOverlay ParentInstance;
	Animator AnimationControler;
	public Text[] txtAmount = new Text[6];
	public Text[] txtTime = new Text[6];

	void Awake() {
		if (ParentInstance == null) {
			Init();
		}
	}

	void Init() {
		ParentInstance = transform.parent.GetComponent<RadialOverlay>();
		AnimationControler = GetComponent<Animator>();
		AnimationControler.speed = 2.5f;
	}

	public void Populate(int buildingDbId) {
		int buildingId = StaticData.MyCastleBuildings[buildingDbId].building_id;

		int i = 0;
		foreach (int order in StaticData.BuildingsInfo[buildingId].package.Keys) {

			Packages p = StaticData.BuildingsInfo[buildingId].package[order];

			if (p.reward != null) {
				int reward = p.reward.Wealth;

				// The bonus is indexed with the same package key whenever the bonus collection is
				// non-empty; e.g. reward 50 with bonus 10 shows "+60".
				if (StaticData.MyCastleBuildings[buildingDbId].packageBonus != null && StaticData.MyCastleBuildings[buildingDbId].packageBonus.Count > 0) {
					reward += StaticData.MyCastleBuildings[buildingDbId].packageBonus[order].Wealth;
				}


				txtAmount[i].text = "+" + StaticData.NumberFormat(reward, false);
			}
			
			// The time is written even when the reward is null, in which case the amount text
			// keeps its earlier value.
			txtTime[i].text = StaticData.SecToTime(p.period, true);
			i++;
		}


		Show();
	}

	public void Show() {
		if (!gameObject.activeSelf) {
			this.gameObject.SetActive(true);
		}
		// Children from index 1 on are hidden, so only child 0 stays visible while the tutorial
		// runs.
		if (StaticData.MyCastle.tutorial_step > 0) {
			Tutorial.instance.OnRadialMenuOpen();
			for (int i = 1; i < this.transform.childCount; i++) {
				transform.GetChild(i).gameObject.SetActive(false);
			}
		}
	}

	public void Hide() {
		if (gameObject.activeInHierarchy) {
			AnimationControler.SetBool("Visible", false);
		} else if (gameObject.activeSelf) {
			AnimationHideDone();
		}
		if (StaticData.MyCastle.tutorial_step > 0) {
			for (int i = 1; i < this.transform.childCount; i++) {
				transform.GetChild(i).gameObject.SetActive(true);
			}
		}
	}

	public void AnimationHideDone() {
		this.gameObject.SetActive(false);
		ParentInstance.SubAnimationDone();
	}
}
