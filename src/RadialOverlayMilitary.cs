/*
 * Fills a military building's radial panel with one slot per package of its building type, then
 * shows the panel. Package keys are unit slots: a slot already holding one of this building's
 * castle units shows only a done marker, and any other slot shows its price in up to two amount
 * lines with icons. Init runs from Awake, or lazily from Populate, because Unity runs Awake only
 * once the object first becomes active. Hide sets the animator's "Visible" flag while the panel is
 * active in the hierarchy and otherwise calls AnimationHideDone, which deactivates the panel and
 * notifies the parent RadialOverlay.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RadialOverlayMilitary : MonoBehaviour {

	RadialOverlay ParentInstance;
	Animator AnimationControler;

	/// <summary>
	/// Parallel arrays indexed by slot position: entry i of each one belongs to the i-th package
	/// key in enumeration order.
	/// </summary>
	public	Text[] txtAmount1 = new Text[5];
	public	Text[] txtAmount2 = new Text[5];
	public	Image[] iconRes1 = new Image[5];
	public	Image[] iconRes2 = new Image[5];
	public	Image[] iconUnit = new Image[5];
	public	GameObject[] resources = new GameObject[5];
	public	GameObject[] iconDone = new GameObject[5];

	void Awake() {
		if (ParentInstance == null) {
			Init ();
		}
	}

	void Init() {
		ParentInstance = transform.parent.GetComponent<RadialOverlay>();
		AnimationControler = GetComponent<Animator>();
		AnimationControler.speed = 2.5f;
	}

	public void Populate(int buildingDbId) {
		if (ParentInstance == null) {
			Init();
		}

		int id = StaticData.MyCastleBuildings[buildingDbId].building_id;

		// Stops before touching any slot or showing the panel when the type has no data or a unit
		// id under 1.
		if ((StaticData.BuildingsInfo[id].data == null) || StaticData.BuildingsInfo[id].data.Unit_Id < 1) {
			Debug.Log("Invalid buildign info");
			return;
		} 

		Sprite icon = Resources.Load<Sprite>("UnitsIcons/" + StaticData.Units[StaticData.BuildingsInfo[id].data.Unit_Id].name);
		if (icon != null) {
			// Every unit icon gets the same sprite, loaded by the unit's name; a missing sprite
			// only logs and leaves the old sprites in place.
			foreach (Image s in iconUnit) {
				s.sprite = icon;
			}
		} else {
			Debug.Log("Icon not found: UnitsIcons/" + StaticData.Units[StaticData.BuildingsInfo[id].data.Unit_Id].name);
		}


		// Slot numbers of castle units belonging to this building; a package whose key appears
		// here counts as done.
		List<int> unitsindb = new List<int>();

		foreach (CastleUnit cu in StaticData.MyCastleUnits.Values) {
			if (cu.building_db_id == buildingDbId) {
				unitsindb.Add(cu.slot);
			}
		}

		int i = 0;
		foreach (int p in StaticData.BuildingsInfo[id].package.Keys) {

			// Colours are reset to yellow first, so red or blue from an earlier Populate does not
			// carry over to this slot.
			if (txtAmount1[i] != null) {
				txtAmount1[i].color = ParentInstance.YellowText;
			}

			if (txtAmount2[i] != null) {
				txtAmount2[i].color = ParentInstance.YellowText;
			}

			if (unitsindb.Contains(p)) {
				resources[i].SetActive(false);
				iconDone[i].SetActive(true);
				// The index must still advance on a done slot, since slot i of the arrays matches
				// the i-th package.
				i++;
				continue;
			} else {
				resources[i].SetActive(true);
				iconDone[i].SetActive(false);
			}

			Packages package = StaticData.BuildingsInfo[id].package[p];

			// A missing price, or one with all zero amounts and no goods table, shows the two
			// translated labels instead of amounts, with both icons hidden.
			if (package.price == null || ((package.price.Wealth == 0) && (package.price.Workers == 0) && (package.price.Gems == 0) && (package.price.Goods == null))) {
				txtAmount1[i].text = Translations.Translate("radial_menu_military_top");
				txtAmount2[i].text = Translations.Translate("radial_menu_military_bottom");
				iconRes1[i].gameObject.SetActive(false);
				iconRes2[i].gameObject.SetActive(false);
			} else {
				if (iconRes1[i] != null) {
					iconRes1[i].gameObject.SetActive(true);
				}

				if (iconRes2[i] != null) {
					iconRes2[i].gameObject.SetActive(false);
				}

				if (txtAmount2[i] != null) {
					txtAmount2[i].text = "";
				}

				// Gems take precedence: when set, they alone fill the first line, red if the
				// player's credits fall short and blue otherwise.
				if (package.price.Gems > 0) {
					txtAmount1[i].text = StaticData.NumberFormat(package.price.Gems, false);

					if (StaticData.Player.credits < package.price.Gems) {
						txtAmount1[i].color = ParentInstance.RedText;
					} else {
						txtAmount1[i].color = ParentInstance.BlueText;
					}

				} else {
					// first tracks whether line one is still free; wealth, then workers, then
					// goods fill it, and the next cost goes to line two. For example, Wealth 0,
					// Workers 40 and one good of 5 show 40 workers above and 5 of that good below.
					bool first = true;

					if (package.price.Wealth > 0) {
						
						txtAmount1[i].text = StaticData.NumberFormat(package.price.Wealth, false);
						iconRes1[i].sprite = StaticData.getIcon("wealth");
						
						if (StaticData.MyCastle.wealth < package.price.Wealth) {
							txtAmount1[i].color = ParentInstance.RedText;
						}

						first = false;
					} 

					if (package.price.Workers > 0) {
						if (first) {
							txtAmount1[i].text = StaticData.NumberFormat(package.price.Workers, false);
							iconRes1[i].sprite = StaticData.getIcon("workers");
							if (StaticData.MyCastle.workers < package.price.Workers) {
								txtAmount1[i].color = ParentInstance.RedText;
							}
							first = false;
						} else {
							txtAmount2[i].text = StaticData.NumberFormat(package.price.Workers, false);
							iconRes2[i].sprite = StaticData.getIcon("workers");
							iconRes2[i].gameObject.SetActive(true);
							if (StaticData.MyCastle.workers < package.price.Workers) {
								txtAmount2[i].color = ParentInstance.RedText;
							}
						}
					} 

					if (package.price.Goods != null && package.price.Goods.Count > 0) {
						foreach (int gid in package.price.Goods.Keys) {
							if (first) {
								txtAmount1[i].text = StaticData.NumberFormat(package.price.Goods[gid], false);
								iconRes1[i].sprite = StaticData.getIcon(StaticData.AllGoods[gid].name);
								if (!StaticData.MyGoods.ContainsKey(gid) || StaticData.MyGoods[gid] < package.price.Goods[gid]) {
									txtAmount1[i].color = ParentInstance.RedText;
								}
								first = false;
							} else {
								txtAmount2[i].text = StaticData.NumberFormat(package.price.Goods[gid], false);
								iconRes2[i].sprite = StaticData.getIcon(StaticData.AllGoods[gid].name);
								iconRes2[i].gameObject.SetActive(true);
								if (!StaticData.MyGoods.ContainsKey(gid) || StaticData.MyGoods[gid] < package.price.Goods[gid]) {
									txtAmount2[i].color = ParentInstance.RedText;
								}
								// Only two lines exist, so once a good fills line two the
								// remaining goods are not shown.
								break;
							}
						}
					}
				}
			}

			i++;
		}



		Show();
	}

	public void Show() {
		if (!gameObject.activeSelf) {
			this.gameObject.SetActive(true);
		}
	}

	public void Hide() {
		if (gameObject.activeInHierarchy) {
			AnimationControler.SetBool("Visible", false);
		} else if (gameObject.activeSelf) {
			AnimationHideDone();
		}
	}

	public void AnimationHideDone() {
		this.gameObject.SetActive(false);
		ParentInstance.SubAnimationDone();
	}
}
