/*
 * One unit button in a placement window. Populate collects the player's unplaced units of UnitId
 * (place "none") into CastleUnits, then sets the count, healing icon, attack value and pad state.
 * OnUnitClick takes the first entry and passes its db_id to whichever owner reference is set, or
 * to the tutorial, then removes it so the shown count drops. CastleUnits is created only in
 * Populate, so Populate must run before any click.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UnitItem : MonoBehaviour
{
    public Image padActive;
    public Image padDefault;
    public Image padInactive;

    public Image iconUnit;

    public Text txtQuantity;

    public Image iconOffense;
    public Image iconDefense;
    public Image iconHealing;

    public Text txtPopulation;
    
    public int UnitId;
    public bool isOffense;
    public SortedDictionary<string, CastleUnit> CastleUnits;
    
    public TacticsWindow TacticInstance;
    public SocialInteractionWindow SocialInstance;
    public CampInteractionWindow CampInstance;

    public void Populate () {

        int quantity = 0;
        bool useHealingIcon = false;
        CastleUnits = new SortedDictionary<string, CastleUnit> ();
        foreach (CastleUnit unit in StaticData.MyCastleUnits.Values) {
            if (unit.unit_id == UnitId && unit.place == "none") {
                quantity += 1;
                if (unit.damage > 0) {
                    useHealingIcon = true;
                }
                // Keys are "damage_dbid" strings, sorted by the default string comparer. For
                // example, "0_12" comes before "35_4", so an undamaged unit is taken before a
                // damaged one.
                CastleUnits.Add (unit.damage.ToString()+"_"+unit.db_id.ToString () , unit);
            }
        }

        iconHealing.gameObject.SetActive(useHealingIcon);

        if (isOffense) {
            iconOffense.gameObject.SetActive (true);
            iconDefense.gameObject.SetActive (false);
            txtPopulation.text = StaticData.Units [UnitId].offense != null ? StaticData.NumberFormat(StaticData.Units [UnitId].offense.ap, false) : string.Empty;
        } else {
            iconOffense.gameObject.SetActive (false);
            iconDefense.gameObject.SetActive (true);
            txtPopulation.text = StaticData.Units [UnitId].defense != null ? StaticData.NumberFormat(StaticData.Units [UnitId].defense.ap, false) : string.Empty;
        }

        txtQuantity.text = quantity.ToString ();

        // A unit with zero quantity shows the default pad if any owned building's data has this
        // Unit_Id, and the inactive pad otherwise.
        if (quantity == 0) {

            bool activePad = false;

            padActive.gameObject.SetActive (false);

            foreach (CastleBuilding castleBuilding in StaticData.MyCastleBuildings.Values) {
                // Buildings whose info has no data are skipped.
                if(StaticData.BuildingsInfo [castleBuilding.building_id].data != null)
                if (StaticData.BuildingsInfo [castleBuilding.building_id].data.Unit_Id == UnitId) {
                    activePad = true;
                    break;
                }
            }

            if (activePad) {
                padActive.gameObject.SetActive (false);
                padInactive.gameObject.SetActive (false);
                padDefault.gameObject.SetActive (true);
            } else {
                padActive.gameObject.SetActive (false);
                padDefault.gameObject.SetActive (false);
                padInactive.gameObject.SetActive (true);
            }

        } else {
            padActive.gameObject.SetActive (true);
            padInactive.gameObject.SetActive (false);
            padDefault.gameObject.SetActive (false);
        }

    }

    public void OnUnitClick () {

        // With no units outside the tutorial, a click opens the unit's info popup instead of
        // placing anything.
        if(CastleUnits.Count == 0 && StaticData.MyCastle.tutorial_step == 0) {
            GuiManager.gui.ShowUnitPopup (UnitId, isOffense);
            return;
        }

        if (TacticInstance){
            if (CastleUnits.Count > 0){
                if (isOffense){
                    // The foreach with break only reads the first entry in sorted key order.
                    foreach (CastleUnit unit in CastleUnits.Values){
                        TacticInstance.PlaceOffenseUnit(unit.db_id);
                        break;
                    }
                }
                else{
                    foreach (CastleUnit unit in CastleUnits.Values){
                        TacticInstance.PlaceDefenseUnit(unit.db_id);
                        break;
                    }
                }

                // Removing the first key and breaking at once means the enumerator is never
                // advanced after the dictionary changes.
                foreach (KeyValuePair<string, CastleUnit> unitPair in CastleUnits){
                    CastleUnits.Remove(unitPair.Key);
                    break;
                }
            }
            txtQuantity.text = CastleUnits.Count.ToString();
        }
        else if (SocialInstance){
            if (CastleUnits.Count > 0){
                foreach (KeyValuePair<string, CastleUnit> unitPair in CastleUnits){
                    SocialInstance.PlaceOffenseUnit(unitPair.Value.db_id);
                    CastleUnits.Remove(unitPair.Key);
                    break;
                }
            }
            txtQuantity.text = CastleUnits.Count.ToString();
        }
        else if (CampInstance){
            if (CastleUnits.Count > 0){
                foreach (KeyValuePair<string, CastleUnit> unitPair in CastleUnits){
                    CampInstance.PlaceOffenseUnit(unitPair.Value.db_id);
                    CastleUnits.Remove(unitPair.Key);
                    break;
                }
            }
            txtQuantity.text = CastleUnits.Count.ToString();
        }
        else{
            // With no owner set, clicks do anything only during the tutorial, where they place the
            // unit through Tutorial.PlaceClubman.
            if (StaticData.MyCastle.tutorial_step > 0){
                if (CastleUnits.Count > 0){
                    foreach (string key in CastleUnits.Keys){
                        Tutorial.instance.PlaceClubman(CastleUnits[key].db_id);
                        CastleUnits.Remove(key);
                        break;
                    }
                }
                txtQuantity.text = CastleUnits.Count.ToString();
            }
        }


    }
}
