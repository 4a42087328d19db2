/*
 * Plays back a battle whose outcome arrives already computed as a JSON report, turning timed
 * events into on-screen movement, targeting, health and stars. A start, simulate, tutorial or
 * replay method sends an API request with OnBattleReady as the callback. OnBattleReady fills
 * Report, builds one BattleEntity per unit or building with its timed events, and instantiates
 * prefabs under ContentHolder; it sets inBattle last. Update then advances CurrentTime each frame,
 * applies every event whose window covers it, and once BattleTime is reached runs BattleEndTimeout
 * to show the report. SetSpeedTo scales Time.timeScale, so playback speed and the clock move
 * together.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine.UI;

public class Battles : MonoBehaviour {

	/// <summary>
	/// Assigned in Awake so other code reaches this component through Battles.instance; it holds
	/// whichever Battles component woke last.
	/// </summary>
	[HideInInspector]
	public static Battles instance;				// The Instance instance

	/// <summary>
	/// Rebuilt for each battle in OnBattleReady, with defense entities added before offense; Update
	/// walks it in that order and Target events look entities up in it by id.
	/// </summary>
	private List<BattleEntity>   Entities;		// Entities on battle field
	/// <summary>
	/// Rebuilt for each battle; Update shows each star once, when its time has passed.
	/// </summary>
	private List<BattleStarts>	 Stars;				// Battle stars
	
	/// <summary>
	/// Kept equal to Time.timeScale; write it only through SetSpeedTo so the two stay in step.
	/// </summary>
	[HideInInspector]
	public  float SpeedМultiplier = 1.0f;		// Timer speed multiplier
	/// <summary>
	/// Gate for Update; OnBattleReady sets it only after every list and object is built.
	/// </summary>
	[HideInInspector]
	public  bool  inBattle        = false;		// If battle is started?

	/// <summary>
	/// Playback clock in battle seconds, advanced by scaled Time.deltaTime. OnBattleReady does not
	/// reset it, so a new battle starts from the value EndBattle left, which is 0.
	/// </summary>
	[HideInInspector]
	public float CurrentTime      = 0.0f;		// Current time
	/// <summary>
	/// End of playback, computed as the report's finished time plus 1, plus 1 more for each star
	/// whose time equals that value.
	/// </summary>
	[HideInInspector]
	public float BattleTime       = 120.0f;		// Battle time
	/// <summary>
	/// Overwritten from the report's max_time on each battle.
	/// </summary>
	public  float MaxBattleTime   = 120.0f;		// Battle time
	/// <summary>
	/// Parsed from the report's mirror flag when present; otherwise it keeps its previous value.
	/// </summary>
	[HideInInspector]
	public bool  Mirrored         = false;		// Is offense mirrored

	/// <summary>
	/// Replaced on every successful response. InstantiateUnit reads Report.attacker and
	/// Report.defender player ids to color health bars, so both are parsed before any entity.
	/// </summary>
	public BattleReport  Report;				// Battle report
	/// <summary>
	/// Assigned by PrepareGUI only outside the tutorial, so the code that uses it checks it for
	/// null first.
	/// </summary>
	public BattleWindow  WindowInstace;			// Battle window instance

	/// <summary>
	/// Every building and unit is parented here, so clearTheGameObjects can remove a whole battle
	/// by walking its children. It is active only while a battle is loaded.
	/// </summary>
	public Transform ContentHolder;				// Parent transform of all instantiated object

	/// <summary>
	/// InstantiateUnit gives blue to units on the local player's side and red to all others.
	/// </summary>
	private Color 	 HealthBarRed  = new Color32(255,  0,  0, 255);		// Red color used for health bar 
	private Color    HealthBarBlue = new Color32(0  ,174,255, 255);		// Blue color used for health bar 

	/// <summary>
	/// Roads found while parsing the defense. Each one gets PopulateRoad only after the whole
	/// defense list is parsed, when StaticData.NeighborBuildings already holds every road.
	/// </summary>
	private List<BuildingInBattle>  DefenderRoads; 	// All road in battle

	void Awake () {
		instance = this;
	}


#region | Starts battle

	/// <summary>
	/// Sends the mirror flag as "True" or "False" and picks the SOS endpoint when
	/// StaticData.isSOSCampaignAttack is set; for example camp 7 posts to campaign/attack/7.json.
	/// The response goes to OnBattleReady.
	/// </summary>
	public void StartBattleWithCamp(int camp_id, bool mirrored) {
		Dictionary<string, string>  parametres = new Dictionary<string, string>();
		Analytics.instance.LogEvent("Battles", "Camp", "Camp battle", 0);
		parametres.Add ("mirror", mirrored.ToString());
		if(StaticData.isSOSCampaignAttack)
			ApiService.instance.Call ("campaign/sos/attack/" + camp_id + ".json", parametres, OnBattleReady);
		else
			ApiService.instance.Call ("campaign/attack/" + camp_id + ".json", parametres, OnBattleReady);
	}

	/// <summary>
	/// PvP attack; sends the opponent id and mirror flag, and the response feeds the same
	/// OnBattleReady path.
	/// </summary>
	public void StartBattleWith(int player_id, bool mirrored) {
		Analytics.instance.LogEvent("Battles", "PvP", "Player battle", 0);
		Dictionary<string, string>  parametres = new Dictionary<string, string>();
		parametres.Add ("id"    , player_id.ToString());
		parametres.Add ("mirror", mirrored.ToString());		
		ApiService.instance.Call ("battles/attack_player.json", parametres, OnBattleReady);
	}

	/// <summary>
	/// Same parameters as StartBattleWith but uses the simulate endpoint and logs no analytics
	/// event.
	/// </summary>
	public void SimulateBattleWith(int player_id, bool mirrored) {
		Dictionary<string, string>  parametres = new Dictionary<string, string>();
		parametres.Add ("id"    , player_id.ToString());
		parametres.Add ("mirror", mirrored.ToString());		
		ApiService.instance.Call ("battles/simulate_attack_player.json", parametres, OnBattleReady);
	}

	/// <summary>
	/// Tutorial battles send no parameters; the server picks the battlefield.
	/// </summary>
	public void StartTutorialBattle() {		
		Dictionary<string, string>  parametres = new Dictionary<string, string>();
		ApiService.instance.Call ("tutorial/attack_battlefield.json", parametres, OnBattleReady);
	}

	public void StartCampaignTutorialBattle() {		
		Dictionary<string, string>  parametres = new Dictionary<string, string>();
		ApiService.instance.Call ("tutorial/attack_campaign_battlefield.json", parametres, OnBattleReady);
	}
#endregion

#region | Replays battle

/// <summary>
	/// Replays battle by its report id
	/// </summary>
	/// <param name="battle_id">Battle report id.</param>
	public void ReplayBattle(int battle_id) {
		// Loads a stored report instead of creating a battle, so the same OnBattleReady parser
		// plays it back.
		Analytics.instance.LogEvent("Battles", "Replay", "Replay battle", 0);
		Dictionary<string, string>  parametres = new Dictionary<string, string>();
		ApiService.instance.Call ("battle_reports/" + battle_id.ToString() + ".json", parametres, OnBattleReady, false);
		// The sound is scheduled as soon as the request is sent, not when the response arrives.
		if (BattleSounds.instance != null) BattleSounds.instance.PlayWithDelay(BattleSounds.instance.ReportIsLoaded, 0.7f);
	}

#endregion

	/// <summary>
	/// Either restores the village view and shows the server error, or parses the report in a fixed
	/// order: header fields, players, timing, stars, defense, roads, offense, camera target, and
	/// finally inBattle.
	/// </summary>
	private void OnBattleReady(string response) {
		Dictionary<string, object> responceDict = Json.Deserialize (response) as Dictionary<string, object>;		
		if(responceDict.ContainsKey("error")) {
			// Puts speed back to normal and returns to the player's own village before showing the
			// error text.
			SetSpeedTo (1.0f);
			CloudsManager.Clouds.Hide();
			GridManager.instance.HideAllGrids();
			Village.instance.setMode(Mode.View);
			Village.instance.ShowMyCastle();
			Village.instance.CameraOverVillagePosition();
			GuiManager.gui.CloseActiveWindow(false);

			GuiManager.gui.ShowErrorDialogWindow(responceDict["error"].ToString(), null, "error_ok");
		}else{
			// Called again after all entities are built.
			StaticData.ParseJsonData (responceDict, true);
			
			HeaderManager.instance.Populate (true);

			// A fresh report, and the previous battle's objects are removed before the new ones
			// are instantiated under ContentHolder.
			Report = new BattleReport ();
			clearTheGameObjects ();
			// EndBattle hides it again.
			ContentHolder.gameObject.SetActive (true);
			PrepareGUI ();

			Village.instance.supportOnTap = false;
			Village.instance.HideAllContainers ();
			GridManager.instance.HideAllGrids ();

			Dictionary<string, object> battle_report = responceDict ["battle_report"] as Dictionary<string, object>;
			
			// The id falls back to 0 when the key is missing or null; TryParse also leaves 0 when
			// the text is not an integer.
			if (battle_report.ContainsKey ("id") && battle_report ["id"] != null) {
				int.TryParse (battle_report ["id"].ToString (), out Report.id);
			} else {
				Report.id = 0;
			}
			if (battle_report.ContainsKey ("status")) {
				int.TryParse (battle_report ["status"].ToString (), out Report.status);
			}
			if (battle_report.ContainsKey ("won")) {
				bool.TryParse (battle_report ["won"].ToString (), out Report.won);
			}
			
			if (battle_report.ContainsKey ("attacker_info")) {
				Dictionary<string, object> attacker_info = battle_report ["attacker_info"] as Dictionary<string, object>;
				
				Report.attacker = StaticData.ParseBattlePlayer (ref attacker_info);
				
				if (battle_report.ContainsKey ("attacker_damage")) {
					float.TryParse (battle_report ["attacker_damage"].ToString (), out Report.attacker.damage);
				}
			}
			      
			// Attacker resources come from attacker_loot, defender resources from defender_loss;
			// an empty or non-dictionary value leaves the parsed player's resources unchanged.
			if (battle_report.ContainsKey ("attacker_loot")) {
				Dictionary<string, object> attacker_loss = battle_report ["attacker_loot"] as Dictionary<string, object>;
				if(attacker_loss != null && attacker_loss.Count > 0) {
					Report.attacker.resources = StaticData.parseAsGameResource (attacker_loss, string.Empty);
				}
			}


			
			if (battle_report.ContainsKey ("defender_info")) {
				Dictionary<string, object> defender_info = battle_report ["defender_info"] as Dictionary<string, object>;
				
				Report.defender = StaticData.ParseBattlePlayer (ref defender_info);
				
				if (battle_report.ContainsKey ("defender_damage")) {
					float.TryParse (battle_report ["defender_damage"].ToString (), out Report.defender.damage);
				}
			}
			
			if (battle_report.ContainsKey ("defender_loss")) {
				Dictionary<string, object> defender_loss = battle_report ["defender_loss"] as Dictionary<string, object>;
				if(defender_loss != null && defender_loss.Count > 0) {
					Report.defender.resources = StaticData.parseAsGameResource (defender_loss, string.Empty);
				}
			}

			if (battle_report.ContainsKey ("attacker_type") && battle_report ["attacker_type"] != null) {
				Report.attacker.type = StaticData.BattleParticipantFromStringToType(battle_report ["attacker_type"].ToString ());
			}
			
			if (battle_report.ContainsKey ("defender_type") && battle_report ["defender_type"] != null) {
				Report.defender.type = StaticData.BattleParticipantFromStringToType(battle_report ["defender_type"].ToString ());
			}
			
			// The data block must carry max_time and finished, which are read with float.Parse and
			// have no fallback. For example finished 87.5 gives BattleTime 88.5.
			Dictionary<string, object> movesDictionary = battle_report ["data"] as Dictionary<string, object>;
			
			// Both lists exist before ParseStars runs, and BattleTime is set before it because
			// ParseStars compares star times against BattleTime.
			Entities  = new List<BattleEntity>();
			Stars     = new List<BattleStarts>();

			MaxBattleTime = float.Parse (movesDictionary ["max_time"].ToString ());
			BattleTime    = float.Parse (movesDictionary ["finished"].ToString ()) + 1.0f;

			if(movesDictionary.ContainsKey("stars"))
				ParseStars (movesDictionary ["stars"] as Dictionary<string, object>);


			// Reset before the defense is parsed because InstantiateBuilding adds every road keyed
			// by entity id, and Dictionary.Add throws on a repeated key.
			StaticData.NeighborBuildings = new Dictionary<int, NeighborBuilding>();


			DefenderRoads = new List<BuildingInBattle>();
			// Defense is parsed first, then roads are populated, then offense, so Entities always
			// lists defenders before attackers.
			List<object> participantsArray = movesDictionary ["defense"] as List<object>;
			
			if (participantsArray != null && participantsArray.Count > 0) {
				foreach (var obj in participantsArray) {
					ParseEntity (obj);
				}
			}
			
			if (DefenderRoads.Count > 0) {
				for (int i = 0; i < DefenderRoads.Count; i++) {
					DefenderRoads [i].PopulateRoad ();
				}
			}

			participantsArray = movesDictionary ["offense"] as List<object>;
			
			if (participantsArray != null && participantsArray.Count > 0) {
				foreach (var obj in participantsArray) {
					ParseEntity (obj);				
				}
			}


			if (movesDictionary.ContainsKey ("mirror") && movesDictionary ["mirror"] != null) {
				Mirrored = bool.Parse (movesDictionary ["mirror"].ToString ());
			}
			
			if (movesDictionary.ContainsKey ("offense_offset") && movesDictionary ["offense_offset"] != null) {
			}

			// The village camera position is the default target; a first_attack point, given in
			// isometric coordinates, replaces it and is placed at z -10.
			Vector3 targetPosition = Village.instance.CameraOverVillagePosition();
			
			if (movesDictionary.ContainsKey ("first_attack") && movesDictionary ["first_attack"] != null) {
				Dictionary<string, object> coords = movesDictionary ["first_attack"] as Dictionary<string, object>;
				targetPosition = Isometric.IsoToScreen (new Vector2 (float.Parse (coords ["x"].ToString ()), float.Parse (coords ["y"].ToString ())), false, false);
				targetPosition.z = -10.0f;
			}

			
			Village.instance.setMode (Mode.Battle);
			
			StaticData.ParseJsonData (responceDict, true);
			
			// Playback starts at double speed, so one real second covers two battle seconds.
			SetSpeedTo (2.0f);
			if (VillageSounds.instance != null) VillageSounds.instance.StopVillageAmbient();
			CloudsManager.Clouds.Hide();

			// During the tutorial the zoom call gets 6 as its second argument instead of 9.
			if(StaticData.MyCastle.tutorial_step > 0)
				CameraScript.instance.ZoomOnPosition(targetPosition, 6.0f, CameraScript.instance.minZoom, 0.6f);
			else
				CameraScript.instance.ZoomOnPosition (targetPosition, 9.0f, CameraScript.instance.minZoom, 0.6f);
			// Set last, so Update never sees half-built lists.
			inBattle = true;
		}
	}
		

#region Battle Objects
	/// <summary>
	/// Parses stars block and put to Stars list
	/// </summary>
	/// <param name="stars_info">Stars info.</param> 
	private void ParseStars(Dictionary<string, object> stars_info) {
		// Each key is a star type and its value is the time at which it is shown. A time of 0 is
		// moved to 1 second. Each star whose time equals BattleTime extends the battle by one
		// second, so with BattleTime 88.5 and two stars at 88.5, BattleTime becomes 90.5.
		float count = 0.0f; 
		foreach (var key in stars_info.Keys) {
			BattleStarts star = new BattleStarts();
			star.type = key;
			star.time = float.Parse(stars_info[key].ToString());
			if(star.time == 0.0) star.time = 1.0f;
			if(star.time == BattleTime) count += 1;
			Stars.Add(star);
		}
		BattleTime += count;
	}
	

	/// <summary>
	/// Parses the unit or building (entity). initialises
	/// </summary>
	/// <param name="obj">Object.</param>
	private void ParseEntity (object obj) {
		// Every key read with the indexer below must be present, or a KeyNotFoundException ends
		// the parse; only revealed is optional.
		Dictionary<string, object> entityDict = obj as Dictionary<string, object>;
		BattleEntity entity = new BattleEntity();
		bool.TryParse(entityDict["defense"].ToString(), out entity.isDefense);
		// For buildings this value is later replaced by 121, and for units it is delayed by 0.222
		// seconds.
		float.TryParse(entityDict["despawned"].ToString(), out entity.despawn_time);		
		
		int.TryParse(entityDict["id"].ToString(), out entity.id);
		
		int.TryParse(entityDict["h"].ToString(), out entity.height);
		int.TryParse(entityDict["w"].ToString(), out entity.width);
		
		int.TryParse(entityDict["max_range"].ToString(), out entity.maxRange);
		int.TryParse(entityDict["min_range"].ToString(), out entity.minRange);

		if(entityDict.ContainsKey("revealed")) {
			int.TryParse(entityDict["revealed"].ToString(), out entity.revealed);
		} 
		
		Dictionary<string, object> spawned = entityDict["spawned"] as Dictionary<string, object>;
		// The spawn point is the entity's centre, shifted back by half its size using integer
		// division: x 10 with width 3 gives 10 - 1 = 9.
		entity.startCoords = new Vector2(float.Parse (spawned["x"].ToString()) - entity.width / 2 , float.Parse (spawned["y"].ToString()) - entity.height / 2);
		
		// Only the literal "building" makes a building; any other entity_type is treated as a
		// unit.
		if(entityDict["entity_type"].ToString() == "building") {
			int.TryParse(entityDict["entity_id"].ToString(), out entity.buildingId);
			
			InstantiateBuilding(ref entity);
		} else {
			int.TryParse(entityDict["entity_id"].ToString(), out entity.unitId);
			
			InstantiateUnit(ref entity);
		}

		// Events are appended in this order: conditions, damage, range, targeting, then movement.
		// Damage events stay next to each other, which ParseEvent relies on when it chains them.
		entity.Events   = new List<BattleEvent>();
		Dictionary<string, object> eventDict   = entityDict["events"] as Dictionary<string, object>;
		
		ParseEvent (eventDict["conditions"], BattleEventTypes.Condition, ref entity);
		ParseEvent (eventDict["damage"    ], BattleEventTypes.Damage   , ref entity);
		ParseEvent (eventDict["range"     ], BattleEventTypes.Range    , ref entity);
		ParseEvent (eventDict["targeting" ], BattleEventTypes.Target   , ref entity);
		// Movement is parsed only for entities with no building id.
		if(entity.buildingId == 0)
			ParseEvent (eventDict["movement"  ], BattleEventTypes.Move     , ref entity);

		Entities.Add (entity);
	}	
	
	/// <summary>
	/// Parses the event, initialises and add to entity
	/// </summary>
	/// <param name="obj">Object.</param>
	/// <param name="eventType">Event type.</param>
	private void ParseEvent (object obj, BattleEventTypes eventType, ref BattleEntity entity) {
		// A missing or empty list adds nothing.
		List<object> participantsArray = obj as List<object>;		

		// damage:[{time:0.33,hp:22,damage:22,damage_type:["melee","area"]}]
		
		if (participantsArray != null && participantsArray.Count > 0) {
			foreach (var obj1 in participantsArray) {																				
				BattleEvent battleEvent = new BattleEvent();

				battleEvent.type = eventType;
				
				Dictionary<string, object> eventDict = obj1 as Dictionary<string, object>;		

				if(eventType == BattleEventTypes.Condition) {
					battleEvent.startTime = float.Parse(eventDict["start"].ToString());
					battleEvent.endTime   = float.Parse(eventDict["end"].ToString());

				} else if(eventType == BattleEventTypes.Damage) {
					// Each damage event first spans 0.2 seconds at a constant value. When the next
					// damage event arrives, the previous one is stretched to end at its start with
					// its value. For example, events at t=2 with hp 0.8 and t=5 with hp 0.5 become
					// 2→5 running from 0.8 to 0.5, and the last one stays 5→5.2 at 0.5.
					battleEvent.startTime   = float.Parse(eventDict["time"].ToString());
					battleEvent.startDamage = float.Parse(eventDict["hp"].ToString());
					battleEvent.endDamage   = battleEvent.startDamage;
					battleEvent.endTime     = battleEvent.startTime + 0.2f;

					if( entity.Events.Count > 0 && entity.Events[entity.Events.Count-1].type == BattleEventTypes.Damage ) {
						entity.Events[entity.Events.Count-1].endTime = battleEvent.startTime;
						entity.Events[entity.Events.Count-1].endDamage = battleEvent.startDamage;
					} 
				} else if(eventType == BattleEventTypes.Move) {
					battleEvent.startTime   = float.Parse(eventDict["start"].ToString());
					battleEvent.endTime     = float.Parse(eventDict["end"].ToString());
					battleEvent.startCoords = new Vector2(float.Parse(eventDict["x1"].ToString()), float.Parse(eventDict["y1"].ToString()));
					battleEvent.endCoords   = new Vector2(float.Parse(eventDict["x2"].ToString()), float.Parse(eventDict["y2"].ToString()));
				} else if(eventType == BattleEventTypes.Range) {
					battleEvent.startTime   = float.Parse(eventDict["start"].ToString());
					battleEvent.endTime     = float.Parse(eventDict["end"].ToString());
					battleEvent.range       = float.Parse(eventDict["range"].ToString());
				} else if(eventType == BattleEventTypes.Target) {
					// startDamage and endDamage are reused here as stamina values for Update. They
					// default to 1.0 when damage_time is absent, and damage_time_end must be
					// present whenever damage_time is.
					battleEvent.startTime   = float.Parse(eventDict["start"].ToString());
					battleEvent.endTime     = float.Parse(eventDict["end"].ToString());
					battleEvent.target      = int.Parse(eventDict["target"].ToString());
					if(eventDict.ContainsKey ("damage_time")) {
						battleEvent.startDamage = float.Parse(eventDict["damage_time"].ToString());
						battleEvent.endDamage   = float.Parse(eventDict["damage_time_end"].ToString());
					} else {
						battleEvent.startDamage = 1.0f;
						battleEvent.endDamage   = 1.0f;
					}
				}
				
				entity.Events.Add(battleEvent);
			}
		} 
	}
	/// <summary>
	/// Instantiates the building by id and parsed params, initialses it
	/// </summary>
	/// <param name="entity">Obj entity.</param>
	private void InstantiateBuilding (ref BattleEntity entity) {
		// Loads the prefab named in StaticData.BuildingsInfo and places it at the spawn point plus
		// the building's offset. Roads are registered for PopulateRoad and get no health bar;
		// every other building gets a HealthBar aligned under its Image child. On any exception
		// the prefab path and message are logged, and ParseEntity still adds the entity, possibly
		// without a unitScript.
		try {
			entity.theGameObject = Instantiate(Resources.Load<GameObject>("Buildings/" + StaticData.BuildingsInfo[entity.buildingId].name)) as GameObject;
			// A fixed despawn time of 121 seconds keeps buildings on the field until the clock
			// reaches it.
			entity.despawn_time = 121;
			Vector2 pos = new Vector2();
			pos.x = entity.startCoords.x + StaticData.BuildingsInfo[entity.buildingId].offset_x;
			pos.y = entity.startCoords.y + StaticData.BuildingsInfo[entity.buildingId].offset_y;
			entity.theGameObject.transform.SetParent(ContentHolder.transform);
			entity.theGameObject.transform.position = Isometric.IsoToScreen(pos);
			BuildingInBattle buildingInBattle  = entity.theGameObject.AddComponent<BuildingInBattle>();
			buildingInBattle.BuildingId   = entity.buildingId;
			buildingInBattle.entityId     = entity.id;
			buildingInBattle.currentX     = (int)entity.startCoords.x;
			buildingInBattle.currentY     = (int)entity.startCoords.y;
			buildingInBattle.DeadAnimationTime = 0.0f;
			if(StaticData.BuildingsInfo[entity.buildingId].type == "Road") {
				buildingInBattle.roadScript = entity.theGameObject.GetComponent<RoadOrientation>();				
				DefenderRoads.Add(buildingInBattle);
				NeighborBuilding nb = new NeighborBuilding();
				nb.building_id = entity.buildingId;
				nb.x           = (int)entity.startCoords.x;
				nb.y           = (int)entity.startCoords.y;
				StaticData.NeighborBuildings.Add (entity.id, nb);
			} else { 
				GameObject HealthBar = (GameObject)Instantiate((GameObject)Resources.Load("Buildings/HealthBar"));
				Transform BuidingImage = entity.theGameObject.transform.FindChild("Image");
				HealthBar.transform.SetParent(entity.theGameObject.transform);
				HealthBar.GetComponent<RectTransform>().anchoredPosition = new Vector3(BuidingImage.localPosition.x, 0, 0);
				buildingInBattle.HealthCanvas   = HealthBar;
				buildingInBattle.HealthProgress = HealthBar.transform.FindChild("progress").GetComponent<Image>();
			} 
			entity.unitScript = buildingInBattle;
	
		} catch(Exception e) {
			Debug.Log ("Buildings/" + StaticData.BuildingsInfo[entity.buildingId].name);
			Debug.Log (e.Message);
		}
	}

	/// <summary>
	/// Instantiates the unit by id and parsed params, initialses it
	/// </summary>
	/// <param name="entity">Obj entity.</param>
	private void InstantiateUnit (ref BattleEntity entity) {
		// Loads the unit prefab, places it like a building, gives it its side color, initial
		// facing and role-specific range, and logs the path and message on failure.
		try {
			entity.theGameObject = Instantiate(Resources.Load<GameObject>("Units/" + StaticData.Units[entity.unitId].name)) as GameObject;
			// Despawn is delayed by 0.222 seconds past the reported time.
			entity.despawn_time = entity.despawn_time + 0.222f;
			Vector2 pos = new Vector2();
			pos.x = entity.startCoords.x + StaticData.Units[entity.unitId].offset_x;
			pos.y = entity.startCoords.y + StaticData.Units[entity.unitId].offset_y;
			entity.theGameObject.transform.SetParent(ContentHolder.transform);
			entity.theGameObject.transform.position = Isometric.IsoToScreen(pos);
			entity.unitScript = entity.theGameObject.GetComponent<UnitsCommon>();
			entity.unitScript.SetHealth(0.0f);

			// A unit is blue when the local player attacked and it is offense, or the local player
			// defended and it is defense.
			if((Report.attacker.playerId == StaticData.Player.id && !entity.isDefense) ||
			   (Report.defender.playerId == StaticData.Player.id &&  entity.isDefense)
			) entity.unitScript.SetHealthBarColor(HealthBarBlue);
			else
				entity.unitScript.SetHealthBarColor(HealthBarRed);

			// Defenders start facing FrontLeft and attackers BackLeft. Range comes from the unit's
			// defense or offense data only when that block exists.
			if(entity.isDefense) {

				entity.unitScript.SetSide(UnitSide.FrontLeft, false, false);

				if(StaticData.Units[entity.unitId].defense != null) { 
					entity.unitScript.minRange = StaticData.Units[entity.unitId].defense.min_range;
					entity.unitScript.maxRange = StaticData.Units[entity.unitId].defense.max_range;
				}
			} else {
				entity.unitScript.SetSide(UnitSide.BackLeft, false, false);

				if(StaticData.Units[entity.unitId].offense != null) {
					entity.unitScript.minRange = StaticData.Units[entity.unitId].offense.min_range;
					entity.unitScript.maxRange = StaticData.Units[entity.unitId].offense.max_range;
				}	
			}

		} catch(Exception e) {
			Debug.Log ("Units/" + StaticData.Units[entity.unitId].name);
			Debug.Log (e.Message);
		}
	}
#endregion

	/// <summary>
	/// The battle window opens only when tutorial_step is 0; otherwise WindowInstace is left as it
	/// was.
	/// </summary>
	private void PrepareGUI () {

		if(StaticData.MyCastle.tutorial_step == 0) {
			GuiManager.gui.OpenWindow((int)StaticData.Windows.BattleWindow);
			WindowInstace = GuiManager.gui.currentWindow as BattleWindow;
		}
		

	}

#region Battle process
	/// <summary>
	/// Sets time speed. Use  this function instead of Time.timeScale = () for unity
	/// </summary>
	/// <param name="speed">Speed.</param>
	public void SetSpeedTo (float speed) {
		// Time.timeScale also scales Time.deltaTime and WaitForSeconds, so the battle clock and
		// the coroutines here all speed up with it.
		SpeedМultiplier = speed;
		Time.timeScale = speed;
	}

	/// <summary>
	/// Makes main calculation
	/// </summary>
	void Update () {
		// Each frame: end the battle if the clock has passed BattleTime, reveal due stars, despawn
		// expired entities, apply every active event, then advance the clock.
		if(!inBattle) {
			return;
		}

		// At the end, surviving units are set to Idle, speed returns to 1, and the report appears
		// after 3 seconds. Returning here also stops the clock.
		if(CurrentTime >= BattleTime) {
			inBattle = false;
			foreach (var item in Entities) {
				if(item.unitScript != null && item.unitScript.State != UnitState.Dead && item.unitId > 0)
				{
					item.unitScript.SetState(UnitState.Idle);
				}
			}
			SetSpeedTo(1);
			StartCoroutine(BattleEndTimeout(3.0f));
			return;
		}

		if(Stars.Count > 0) {
			foreach (var star in Stars) {
				if(star.active && star.time <= CurrentTime) {
					star.active = false;
					if(WindowInstace != null) WindowInstace.ShowStar (star.type);
				} 
			}
		}

		// An entity past its despawn time is despawned through its script when alive, or just
		// hidden otherwise, and is skipped on every later frame.
		foreach (var item in Entities) {
			if(item.despawned) {
				continue;
			} else if(item.despawn_time <= CurrentTime) {
				if(item.unitScript != null && item.unitScript.State != UnitState.Dead) {
					item.unitScript.Despawn ();
				} else {
					item.theGameObject.SetActive(false);
				}
				item.despawned = true;
			} else {
				foreach (var ev in item.Events) {				
					// The 0.2 second tail lets frames just past endTime still apply the event with
					// lerp clamped to 1, so the final value is always reached. Events are applied
					// in list order, so a later event of the same kind in the same frame overrides
					// an earlier one.
					if(CurrentTime >= ev.startTime && CurrentTime <= ev.endTime + 0.2f) {
						if(ev.type == BattleEventTypes.Move) {
							// A move with no displacement is a pause: the unit idles with no
							// target (target 0) and attacks otherwise.
							if(ev.startCoords == ev.endCoords) {
								if(item.unitScript) {
									if(item.currentTarget == 0) {
										item.unitScript.SetState(UnitState.Idle);
									} else {
										item.unitScript.SetState(UnitState.Hit);
									}
								}
							} else {
								// Fraction of the move done; start 10, end 14 and time 11 give
								// 0.25. Position is interpolated between the two endpoints after
								// each is converted to screen space.
								float lerp = Mathf.Clamp01((CurrentTime - ev.startTime)/(ev.endTime - ev.startTime));							

								item.unitScript.transform.position = Vector3.Lerp(Isometric.IsoToScreen(ev.startCoords), Isometric.IsoToScreen(ev.endCoords), lerp);
								item.unitScript.SetState(UnitState.Walk);

								// Facing is set once per move, on its first frame, from the main
								// direction of travel; it is not set when
								// Village.instance.isOffenseMirrored is true.
								if(!ev.happened) {
									ev.happened = true; 
									if(!Village.instance.isOffenseMirrored) {
										if(ev.startCoords.x > ev.endCoords.x) {
											item.unitScript.SetSide(UnitSide.BackRight, true, true);
										} else if(ev.startCoords.x < ev.endCoords.x) {
											item.unitScript.SetSide(UnitSide.FrontRight, true, true);
										} else if(ev.startCoords.y > ev.endCoords.y) {
											item.unitScript.SetSide(UnitSide.BackLeft, true, true);
										} else if(ev.startCoords.y < ev.endCoords.y) {
											item.unitScript.SetSide(UnitSide.FrontLeft, true, true);
										}
									}
								}
							}
						} else if(ev.type == BattleEventTypes.Range) {
							if(item.unitScript) {
								item.unitScript.maxRange = ev.range;
							}	
						} else if(ev.type == BattleEventTypes.Damage) {
							if(item.unitScript && item.unitScript.State != UnitState.Dead) {
								float lerp = Mathf.Clamp01((CurrentTime - ev.startTime)/(ev.endTime - ev.startTime));
								// Health shown is 1 minus the interpolated value; from 0.8 to 0.5
								// at halfway gives 1 - 0.65 = 0.35. A Dead unit is no longer
								// updated.
								float hp = 1.0f - Mathf.Lerp(ev.startDamage, ev.endDamage, lerp);
								item.unitScript.SetHealth(hp);
								item.unitScript.PopulateHealthBar(true);

								// A damage event whose start value is exactly 0 kills the entity.
								// A TownHall dying also starts the chain destruction of the other
								// buildings.
								if(ev.startDamage == 0.0f) {
										if(item.buildingId > 0 && StaticData.BuildingsInfo[item.buildingId].type == "TownHall")
											StartCoroutine(DestroyAllBuildings(item));
										item.unitScript.SetState(UnitState.Dead);
										item.unitScript.HideHealthBar();

								}
							}
						} else if(ev.type == BattleEventTypes.Target) {
							// The target and stamina update every frame of the window; facing and
							// target lookup happen only on the first frame.
							item.currentTarget = ev.target;
								
							float lerp = Mathf.Clamp01((CurrentTime - ev.startTime)/(ev.endTime - ev.startTime));
							item.unitScript.SetStamina(Mathf.Lerp(ev.startDamage, ev.endDamage, lerp));

							if(!ev.happened) {
								ev.happened = true;

								if(item.unitScript != null) {
									// Target 0 means no target: the unit faces its side's default
									// direction (swapped when offense is mirrored), drops its
									// target and idles.
									if(item.currentTarget == 0) {										

										if(item.isDefense)  {
											if(Village.instance.isOffenseMirrored) {
												item.unitScript.SetSide(UnitSide.FrontRight, true, false);
											} else {
												item.unitScript.SetSide(UnitSide.FrontLeft, true, false);
											}
										} else {
											if(Village.instance.isOffenseMirrored) {
												item.unitScript.SetSide(UnitSide.BackRight, true, false);
											} else {
												item.unitScript.SetSide(UnitSide.BackLeft, true, false);
											}
										}
										item.unitScript.SetTarget(null);
										item.unitScript.SetState(UnitState.Idle);
									} else {
										// The target is found by entity id; unit id 6 also
										// switches to Hit at once.
										foreach (var second in Entities) {
											if(second.id == item.currentTarget) {												
												item.unitScript.SetTarget(second.unitScript);									
												if(item.unitId == 6) {
													item.unitScript.SetState(UnitState.Hit);
												}
												break;
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		// The clock advances after the events are applied, by scaled frame time.
		CurrentTime += Time.deltaTime;		
	}



	IEnumerator DestroyAllBuildings(BattleEntity castleEntity) {
		// Normal speed, so the wave delays are in real seconds.
		SetSpeedTo(1);
		
		Dictionary<int, List<BattleEntity>> LineEntities = new Dictionary<int, List<BattleEntity>>();
		Vector2 castleCoors = Isometric.ScreenToIso(castleEntity.theGameObject.transform.position);
		int castleLine = (int)(castleCoors.x + castleCoors.y);
		foreach (var bEntity in Entities) {
			if(bEntity.buildingId > 0 && bEntity.unitScript.State != UnitState.Dead && bEntity != castleEntity) {
				Vector2 coors = Isometric.ScreenToIso(bEntity.theGameObject.transform.position);
				int lineNum = Math.Abs(castleLine - (int)(coors.x + coors.y));
				if(!LineEntities.ContainsKey(lineNum)) {
					LineEntities.Add(lineNum, new List<BattleEntity>());
				}

				LineEntities[lineNum].Add(bEntity);
			}
		}
		castleEntity.theGameObject.SetActive(false);
		GameObject projectile = Instantiate(Resources.Load<GameObject>("Units/Effects/WaveExplosion")) as GameObject;
		projectile.transform.position = castleEntity.theGameObject.transform.position;
		// Parented beside the castle, under ContentHolder, so clearTheGameObjects removes it too.
		projectile.transform.SetParent(castleEntity.theGameObject.transform.parent);
		yield return new WaitForEndOfFrame();

		foreach (var lineNumber in LineEntities.Keys) {
			foreach (var bEntity in LineEntities[lineNumber]) {
				if( bEntity.buildingId > 0 &&  bEntity.unitScript.State != UnitState.Dead) {
					bEntity.unitScript.SetState(UnitState.Dead);
					bEntity.unitScript.HideHealthBar();
				}
			}
			yield return new WaitForSeconds(0.12f);
		}

		yield return new WaitForSeconds(2.0f);
	}

	/// <summary>
	/// Timeout for ending battle
	/// </summary>
	/// <returns>The end timeout.</returns>
	/// <param name="timeout">Timeout.</param>
	IEnumerator BattleEndTimeout(float timeout) {
		// Hides the battle wave, waits the timeout, then either continues the tutorial or shows
		// the report window if one exists.
		GridManager.instance.HideBattleWave();

		yield return new WaitForSeconds(timeout);
		if(StaticData.MyCastle.tutorial_step > 0)
			Tutorial.instance.OnContinueClick();
		else if(WindowInstace != null)
		WindowInstace.ShowReport();
	}
	
	/// <summary>
	/// Skips battle and show result (skip butoon in the header)
	/// </summary>
	public void SkipToReport () {
		// Jumps the clock to the end and stops playback directly, so unlike the natural end in
		// Update, living units are not switched to Idle.
		CurrentTime = BattleTime;		
		inBattle    = false;
		SetSpeedTo(1);

		StartCoroutine(BattleEndTimeout(0.0f));
	}

	/// <summary>
	/// Ends the battle - clears all
	/// </summary>
	public void EndBattle () {
		// Resets the clock and speed, destroys the battle objects and returns to the player's own
		// village view.
		inBattle    = false;
		CurrentTime = 0.0f;
		SetSpeedTo (1.0f);
		clearTheGameObjects();

		if (VillageSounds.instance != null) VillageSounds.instance.StopVillageAmbient();
		Village.instance.setMode (Mode.View);
		Village.instance.ShowMyCastle();
		ContentHolder.gameObject.SetActive(false);
	}

#endregion

	/// <summary>
	/// Clears the game objects
	/// </summary>
	private void clearTheGameObjects() {
		// Children are copied to a list first because detaching them while iterating ContentHolder
		// would change the collection being walked. Each is detached before Destroy because Unity
		// destroys objects only at the end of the frame, so this keeps them out of ContentHolder
		// while OnBattleReady adds new objects in the same frame.
		List<GameObject> l = new List<GameObject>();
		foreach (Transform t in ContentHolder) {
			l.Add (t.gameObject);
		}
		foreach (GameObject o in l) {
			o.transform.SetParent(null);
			Destroy (o);
		}
		l = null;
	}
}
