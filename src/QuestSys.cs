/*
 * Shows an animated on-screen guide for certain quests: a particle glides along a chain of
 * screen-space steps, circles each step's target, and waits for the player to tap it.
 * StartForQuest builds the step array for a quest, Update moves the particle and switches it to
 * orbiting once it is close enough, and OnTapOrClick moves on to the next step or dismisses the
 * guide. The status, event_id and event_time fields are shared by all three and must be reset
 * together. When a step needs a scene change, the quest and step are saved in StaticData so that
 * Start can resume them after the reload.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestSystem : MonoBehaviour {
	/// <summary>
	/// Only the first instance to run Awake is stored; later ones leave it unchanged.
	/// </summary>
	public static QuestSystem instance;
	public Camera particleCamera;
	public RawImage rawImge;
	public GameObject questCanvas;
	public RectTransform PartTransform;
	public RectTransform ColiderTransform;
	public ParticleSystem PartSystem;
	/// <summary>
	/// Slot 0 is the same opening step for every quest and is filled after the switch; slots from 1
	/// onward are specific to each quest.
	/// </summary>
	private QuestParticleEvent[] MoveEvents;
	private int event_id;
	private float event_time;
	/// <summary>
	/// 0 means no path is loaded, 1 means the particle is travelling, and 2 means it is orbiting
	/// its target and waiting for a tap.
	/// </summary>
	private int status;
	/// <summary>
	/// Kept so that a step with changeScene can save which quest to resume.
	/// </summary>
	private int current_quest;
		
	void Awake() {
		if(instance == null) instance = this;
		
		// Half the screen height makes one world unit equal one pixel, so the pixel coordinates
		// built in StartForQuest can be used directly as positions.
		particleCamera.orthographicSize = Screen.height / 2f;
		
		RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 0);
		rt.anisoLevel = 0;
		rt.filterMode = FilterMode.Point;
		rt.wrapMode = TextureWrapMode.Clamp;
		rt.antiAliasing = 1;
		rt.name = "RuntimeQuestsRenderTexture";
		
		// The camera's existing target is released before being replaced by a texture that matches
		// the current screen size.
		particleCamera.targetTexture.Release();
		particleCamera.targetTexture = rt;
		rawImge.texture = rt;
		Color color = rawImge.color;
		color.a = 255;
		rawImge.color = color;
	} 
	
	public void Start() {
		if(StaticData.Quests_ShowMe_id != 0) {
			StartForQuest(StaticData.Quests_ShowMe_id);
			// The saved step is restored after StartForQuest, because StartForQuest resets
			// event_id to 0.
			event_id = StaticData.Quests_ShowMe_event;
			StaticData.Quests_ShowMe_id = 0;
		}else{
			questCanvas.SetActive(false);
		}
	}
	
	/// <summary>
	/// Returns true for exactly the quest ids that StartForQuest has a path for, so it can be
	/// checked before calling it.
	/// </summary>
	public bool CheckForShowMe(int quest_id) {
		switch(quest_id) {
			case 14:
			case 15:
			case 16:
			case 17:
			case 18:
			case 19:
			case 20:
			case 21:
			case 22:
			case 23:
			case 32:
			case 37:
			case 38:
			case 47:
			case 57:
			case 58:
			case 62:
			case 64:
			case 65:
				return true;
			default:
				return false;
		}
	}
		
	public void StartForQuest(int quest_id, int objective = 0) {
		// Coordinates are written for a 1024x768 layout and scaled per axis; on a 2048x1536
		// screen, 986*koefx gives 1972.
		float koefx=(Screen.width/1024f);
		float koefy=(Screen.height/768f);
		
		Debug.Log("Quest: "+quest_id+" / "+objective);
		switch(quest_id) {
			case 14:
				// For quests 14 and 19 the objective picks the path; any other objective value
				// leaves only the shared opening step.
				if(objective==0) {
					MoveEvents = new QuestParticleEvent[3];
					MoveEvents[1] = new QuestParticleEvent {startCoords = new Vector3(986*koefx, 732*koefy, 0), endCoords = new Vector3(195*koefx, 56*koefy, 0)};
					MoveEvents[2] = new QuestParticleEvent {startCoords = new Vector3(195*koefx, 56*koefy, 0), endCoords = new Vector3(146*koefx, 510*koefy, 0), radius = 100};
				}else if(objective==1)
				{
					MoveEvents = new QuestParticleEvent[3];
					MoveEvents[1] = new QuestParticleEvent {startCoords = new Vector3(986*koefx, 732*koefy, 0), endCoords = new Vector3(195*koefx, 56*koefy, 0)};
					MoveEvents[2] = new QuestParticleEvent {startCoords = new Vector3(195*koefx, 56*koefy, 0), endCoords = new Vector3(635f*koefx, 248*koefy, 0), radius = 100};

				}else if(objective==2)
				{
					MoveEvents = new QuestParticleEvent[2];
					MoveEvents[1] = new QuestParticleEvent {startCoords = new Vector3(986*koefx, 732*koefy, 0), endCoords = new Vector3(622*koefx, 164*koefy, 0),specialAction= "houseRadial"};
				}else
				{
					MoveEvents = new QuestParticleEvent[1];
				}
			break;
			case 15:
				MoveEvents = new QuestParticleEvent[3];
				MoveEvents[1] = new QuestParticleEvent {startCoords = new Vector3(986*koefx, 732*koefy, 0), endCoords = new Vector3(195*koefx, 56*koefy, 0)};
				MoveEvents[2] = new QuestParticleEvent {startCoords = new Vector3(195*koefx, 56*koefy, 0), endCoords = new Vector3(392*koefx, 510*koefy, 0), radius = 100};
				break;
			case 16:
				MoveEvents = new QuestParticleEvent[5];
				MoveEvents[1] = new QuestParticleEvent {startCoords = new Vector3(986*koefx, 732*koefy, 0), endCoords = new Vector3(291*koefx, 56*koefy, 0)};
				MoveEvents[2] = new QuestParticleEvent {startCoords = new Vector3(291*koefx, 56*koefy, 0), endCoords = new Vector3(150*koefx, 383*koefy, 0), radius = 100};
				MoveEvents[3] = new QuestParticleEvent {startCoords = new Vector3(150*koefx, 383*koefy, 0), endCoords = new Vector3(513*koefx, 476*koefy, 0), radius = 50};
				MoveEvents[4] = new QuestParticleEvent {startCoords = new Vector3(513*koefx, 476*koefy, 0), endCoords = new Vector3(513*koefx, 304*koefy, 0), radius = 50, travelTime = 4};
				break;
			case 17:
				MoveEvents = new QuestParticleEvent[3];
				MoveEvents[1] = new QuestParticleEvent {startCoords = new Vector3(986*koefx, 732*koefy, 0), endCoords = new Vector3(195*koefx, 56*koefy, 0)};
				MoveEvents[2] = new QuestParticleEvent {startCoords = new Vector3(195*koefx, 56*koefy, 0), endCoords = new Vector3(638*koefx, 510*koefy, 0), radius = 100};
				break;
			case 18:
				MoveEvents = new QuestParticleEvent[5];
				MoveEvents[1] = new QuestParticleEvent {startCoords = new Vector3(986*koefx, 732*koefy, 0), endCoords = new Vector3(291*koefx, 56*koefy, 0)};
				MoveEvents[2] = new QuestParticleEvent {startCoords = new Vector3(291*koefx, 56*koefy, 0), endCoords = new Vector3(452*koefx, 452*koefy, 0), radius = 100};
				MoveEvents[3] = new QuestParticleEvent {startCoords = new Vector3(452*koefx, 452*koefy, 0), endCoords = new Vector3(513*koefx, 476*koefy, 0), radius = 50};
				MoveEvents[4] = new QuestParticleEvent {startCoords = new Vector3(513*koefx, 476*koefy, 0), endCoords = new Vector3(513*koefx, 304*koefy, 0), radius = 50, travelTime = 4};
				break;
			case 19:
					if(objective==0)
					{
						MoveEvents = new QuestParticleEvent[3];
						MoveEvents[1] = new QuestParticleEvent {startCoords = new Vector3(986*koefx, 732*koefy, 0), endCoords = new Vector3(195*koefx, 56*koefy, 0)};
						MoveEvents[2] = new QuestParticleEvent {startCoords = new Vector3(195*koefx, 56*koefy, 0), endCoords = new Vector3(146*koefx, 235*koefy, 0), radius = 100};
					}else  if(objective==1)
					{
						 MoveEvents = new QuestParticleEvent[2];
						MoveEvents[1] = new QuestParticleEvent {startCoords = new Vector3(146*koefx, 146*koefy, 0), endCoords = new Vector3(146*koefx, 146*koefy, 0),specialAction= "militaryRadial"};
					}else
					{
						MoveEvents = new QuestParticleEvent[1];
					}
				break;
			case 20:
				MoveEvents = new QuestParticleEvent[2];
				MoveEvents[1] = new QuestParticleEvent {startCoords = new Vector3(986*koefx, 732*koefy, 0), endCoords = new Vector3(400*koefx, 56*koefy, 0)};
				break;
			case 21:
				MoveEvents = new QuestParticleEvent[2];
				MoveEvents[1] = new QuestParticleEvent {startCoords = new Vector3(986*koefx, 732*koefy, 0), endCoords = new Vector3(400*koefx, 56*koefy, 0)};
				break;
			case 22:
				MoveEvents = new QuestParticleEvent[2];
				MoveEvents[1] = new QuestParticleEvent {startCoords = new Vector3(986*koefx, 732*koefy, 0), endCoords = new Vector3(400*koefx, 56*koefy, 0)};
				break;
			case 23:
				MoveEvents = new QuestParticleEvent[4];
				MoveEvents[1] = new QuestParticleEvent {startCoords = new Vector3(986*koefx, 732*koefy, 0), endCoords = new Vector3(626*koefx, 56*koefy, 0)};
				MoveEvents[2] = new QuestParticleEvent {startCoords = new Vector3(626*koefx, 56*koefy, 0), endCoords = new Vector3(512*koefx, 384*koefy, 0), radius = 100};
				MoveEvents[3] = new QuestParticleEvent {startCoords = new Vector3(512*koefx, 384*koefy, 0), endCoords = new Vector3(245*koefx, 502*koefy, 0), radius = 100};
				break;
				
			case 32:
			case 47:
				MoveEvents = new QuestParticleEvent[2];
				MoveEvents[1] = new QuestParticleEvent {startCoords = new Vector3(986*koefx, 732*koefy, 0), endCoords = new Vector3(400*koefx, 56*koefy, 0)};
			break;
			case 37:
				MoveEvents = new QuestParticleEvent[3];
				MoveEvents[1] = new QuestParticleEvent {startCoords = new Vector3(986*koefx, 732*koefy, 0), endCoords = new Vector3(855*koefx, 56*koefy, 0)};
				MoveEvents[2] = new QuestParticleEvent {startCoords = new Vector3(855*koefx, 56*koefy, 0), endCoords = new Vector3(362*koefx, 214*koefy, 0), radius = 100};
				break;
			case 38:
				MoveEvents = new QuestParticleEvent[2];
				MoveEvents[1] = new QuestParticleEvent {startCoords = new Vector3(986*koefx, 732*koefy, 0), endCoords = new Vector3(736*koefx, 56*koefy, 0)};
				break;
			case 57:
				MoveEvents = new QuestParticleEvent[2];
				MoveEvents[1] = new QuestParticleEvent {startCoords = new Vector3(986*koefx, 732*koefy, 0), endCoords = new Vector3(626*koefx, 56*koefy, 0)};
				break;
			case 58:
				MoveEvents = new QuestParticleEvent[2];
				MoveEvents[1] = new QuestParticleEvent {startCoords = new Vector3(986*koefx, 732*koefy, 0), endCoords = new Vector3(175*koefx, 738*koefy, 0)};
				break;
			case 62:
				MoveEvents = new QuestParticleEvent[3];
				MoveEvents[1] = new QuestParticleEvent {startCoords = new Vector3(986*koefx, 732*koefy, 0), endCoords = new Vector3(195*koefx, 56*koefy, 0)};
				MoveEvents[2] = new QuestParticleEvent {startCoords = new Vector3(195*koefx, 56*koefy, 0), endCoords = new Vector3(884*koefx, 248*koefy, 0), radius = 100};
				break;
			case 64:
				MoveEvents = new QuestParticleEvent[3];
				MoveEvents[1] = new QuestParticleEvent {startCoords = new Vector3(986*koefx, 732*koefy, 0), endCoords = new Vector3(513*koefx, 56*koefy, 0)};
				MoveEvents[2] = new QuestParticleEvent {startCoords = new Vector3(513*koefx, 56*koefy, 0), endCoords = new Vector3(970*koefx, 558*koefy, 0)};
				break;
			case 65:
				MoveEvents = new QuestParticleEvent[2];
				MoveEvents[1] = new QuestParticleEvent {startCoords = new Vector3(986*koefx, 732*koefy, 0), endCoords = new Vector3(644*koefx, 738*koefy, 0)};
				break;

			// Unknown quests return before any state changes, so a guide that is already running
			// keeps going.
			default:
				Debug.Log("Nothing to show");	
				return;
		}
		MoveEvents[0] = new QuestParticleEvent {startCoords = new Vector3(310*koefx, 460*koefy, 0), endCoords = new Vector3(955*koefx, 707*koefy, 0), radius = 50};

		current_quest = quest_id;
		event_id = 0;
		event_time = 0f;
		status = 1;
		// Clears any rotation left over from orbiting in an earlier run before the new path
		// starts.
		PartTransform.transform.eulerAngles = Vector3.zero;
		Show();
	}

	public void Show() {
		questCanvas.SetActive(true);
	}

	public void Hide() {
		questCanvas.SetActive(false);
		event_id = 0;
		event_time = 0f;
		// With a path loaded, the status goes back to 1 at step 0, so calling Show again replays
		// the path from the start; without one, status 0 keeps Update from indexing a null array.
		status = MoveEvents == null ? 0 : 1;
	}

	void Update() {
		if(status == 1) {
			event_time += Time.deltaTime;
			ColiderTransform.position = MoveEvents[event_id].endCoords;
			// Vector3.Lerp clamps t to the range 0 to 1, so once travelTime has passed the
			// particle sits exactly on endCoords.
			PartTransform.position = Vector3.Lerp(MoveEvents[event_id].startCoords, MoveEvents[event_id].endCoords, event_time / MoveEvents[event_id].travelTime);

			// Squared lengths avoid a square root. With radius 100 the move ends once the particle
			// is within 100 pixels of the target; a radius of 0 is met only when t reaches 1.
			if((PartTransform.position - MoveEvents[event_id].endCoords).sqrMagnitude <= MoveEvents[event_id].radius * MoveEvents[event_id].radius) {
				status = 2;
			}

		}else if(status == 2) {
			// Orbits the particle system around the step target at 250 degrees per second, after
			// converting the target from screen to world coordinates.
			PartSystem.gameObject.transform.RotateAround(particleCamera.ScreenToWorldPoint(MoveEvents[event_id].endCoords), Vector3.forward, 250 * Time.deltaTime);
		}

		// Only a lone touch counts, and only when the finger lifts.
		if (Input.touchCount == 1) {
		    Touch touch = Input.GetTouch(0);
			//Tap
		    if (touch.phase == TouchPhase.Ended) {
				OnTapOrClick((Vector3)touch.position);
			}
		}
	}
	
	void OnTapOrClick(Vector3 screenCoords) {
		
		// A zero direction turns the raycast into a point test for colliders under the tap.
		RaycastHit2D hit = Physics2D.Raycast(screenCoords, Vector2.zero);
		
		if (hit.collider != null && hit.collider.gameObject.layer == LayerMask.NameToLayer ("Particles")) {
			// Taps on the particle while it is still travelling are ignored; only an orbiting
			// particle advances the guide.
			if(status == 2) {
				status = 1;
				event_id++;
				event_time = 0f;
				// After the last step the guide closes and the saved resume state is cleared.
				if(event_id > MoveEvents.Length - 1) {
					Hide();
					StaticData.Quests_ShowMe_event = 0; StaticData.Quests_ShowMe_id = 0;
				}else{
					// A null action also reaches SpecialActions, which ignores any string it does
					// not match.
					if(MoveEvents[event_id].specialAction != string.Empty) 
					SpecialActions(MoveEvents[event_id].specialAction);
					// Because Hide resets event_id to 0, an action that calls Hide makes this
					// check read step 0.
					if(MoveEvents[event_id].changeScene) {
						StaticData.Quests_ShowMe_event = event_id;
						StaticData.Quests_ShowMe_id = current_quest;
						Hide();
					}
				}
			}
		}else{
			// A tap anywhere off the particle dismisses the guide and rewinds it to step 0.
			Hide();
		}
	}
	
	private void SpecialActions(string action) {
		// Switches the village to view mode and sends a tap to the first building the enumeration
		// returns with id 1 and status 1.
		if(action == "houseRadial") {
			Village.instance.setMode(Mode.View);
			foreach(CastleBuilding castleBuildingList in StaticData.MyCastleBuildings.Values) {
				if(castleBuildingList.status == 1 && castleBuildingList.building_id == 1) {
					Village.instance.OnTapOrClick(castleBuildingList.BuildingOnScreenScript.transform.position);
					break;
				}
			}
		}else if(action == "militaryRadial") {
			// Hides the guide first, then taps the first building with id 7, whatever its status.
			Hide();
			Village.instance.setMode(Mode.View);
			foreach(CastleBuilding castleBuildingList in StaticData.MyCastleBuildings.Values) {
				if(castleBuildingList.building_id == 7) {
					Village.instance.OnTapOrClick(castleBuildingList.BuildingOnScreenScript.transform.position);
					break;
				}
			}
		}
	}

}

/// <summary>
/// A plain data holder with no behaviour of its own; nothing here reads or writes its fields.
/// </summary>
public class QuestsCategories {
	public int total_quests;
	public bool new_quests;
	public bool collect_quests;
}
