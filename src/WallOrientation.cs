using UnityEngine;

/// <summary>
/// Picks one wall piece to show from which of the four grid neighbours are also walls, so that
/// adjacent walls join up visually.
/// </summary>
public class WallOrientation : MonoBehaviour {

	public GameObject wall_end_bl, wall_end_br, wall_end_fl, wall_end_fr;
	public GameObject wall_corner_bl, wall_corner_br, wall_corner_tl,wall_corner_tr;
	public GameObject wall_cross, wall_segment_h, wall_segment_v, wall_tri1, wall_tri2, wall_tri3, wall_tri4;

	/// <summary>
	/// In the own city, walls come from StaticData.WallBuildingDbIds. In the neighbourhood, any
	/// neighbour building whose type name is "defense_1" counts as a wall. The piece's own id is
	/// skipped, so it never counts itself as a neighbour.
	/// </summary>
	public void Populate(int myDbId, int myX, int myY, bool neighborhood=false){
		// Neighbour flags: a is left (x - 1), b is below (y - 1), c is right (x + 1), g is above
		// (y + 1).
		bool a = false, b = false, c = false, g = false;

		//Ako ne e susedstvo
		if(!neighborhood){
			//zavivame vsichki stenki v grada
			foreach(int wallDbId in StaticData.WallBuildingDbIds){
				//Ne sravnqvame s sebe si
				if(wallDbId != myDbId){
					//Ako nashata stenka e do edna druga ot lqvo
					if(myX - 1 == StaticData.MyCastleBuildings[wallDbId].x && myY == StaticData.MyCastleBuildings[wallDbId].y){
						// The checks form an else-if chain, so one building sets at most one flag.
						// A wall at the same x and y as this one sets none.
						a = true;

					//Ako nashata e do druga ot dolu
					} else if(myX == StaticData.MyCastleBuildings[wallDbId].x && myY - 1 == StaticData.MyCastleBuildings[wallDbId].y){
						b = true;

					//Ako nashata e do druga ot dqsno
					} else if(myX + 1 == StaticData.MyCastleBuildings[wallDbId].x && myY == StaticData.MyCastleBuildings[wallDbId].y){
						c = true;

					//Ako nashata e do druga ot otgore
					}else if(myX == StaticData.MyCastleBuildings[wallDbId].x && myY + 1 == StaticData.MyCastleBuildings[wallDbId].y){
						g = true;
					}
				}
			}
		//IF e susedstvoooo
		} else {
			//zavivame vsichki stenki v susedstvoto
			foreach(int wallDbId in StaticData.NeighborBuildings.Keys){
				//Sravnqvame samo stenite
				if(wallDbId != myDbId && StaticData.BuildingsInfo[StaticData.NeighborBuildings[wallDbId].building_id].name == "defense_1"){

					//Ako nashata stenka e do edna druga ot lqvo
					if(myX - 1 == StaticData.NeighborBuildings[wallDbId].x && myY == StaticData.NeighborBuildings[wallDbId].y){
						a = true;

						//Ako nashata e do druga ot dolu
					} else if(myX == StaticData.NeighborBuildings[wallDbId].x && myY - 1 == StaticData.NeighborBuildings[wallDbId].y){
						b = true;

						//Ako nashata e do druga ot dqsno
					} else if(myX + 1 == StaticData.NeighborBuildings[wallDbId].x && myY == StaticData.NeighborBuildings[wallDbId].y){
						c = true;

						//Ako nashata e do druga ot otgore
					}else if(myX == StaticData.NeighborBuildings[wallDbId].x && myY + 1 == StaticData.NeighborBuildings[wallDbId].y){
						g = true;
					}
				}
			}

		}
		//All cases between 16 options
		HideAll ();
		// The four flags give 16 combinations, and each maps to exactly one piece. Both the
		// isolated wall and the wall with all four neighbours use the cross.
		if( a && b && g && c){
			wall_cross.SetActive(true);
		}else if(!a && !b && !g && !c){
			wall_cross.SetActive(true);
		}else if( a && !b && !g && !c){
			wall_end_bl.SetActive(true);
		} else if(!a && b && !g && !c){
			wall_end_br.SetActive(true);
		} else if(!a && !b && g && !c){
			wall_end_fl.SetActive(true);
		} else if(!a && !b && !g && c){
			wall_end_fr.SetActive(true);
		} else if(a && !b && !g && c){
			// Left plus right produces the v segment and below plus above produces the h segment,
			// so the letter refers to the art rather than the grid axis.
			wall_segment_v.SetActive(true);
		} else if(!a && b && g && !c){
			wall_segment_h.SetActive(true);
		} else if(a && !b && g && !c){
			wall_corner_bl.SetActive(true);
		} else if(!a && b && !g && c){
			wall_corner_br.SetActive(true);
		} else if(!a && !b && g && c){
			wall_corner_tl.SetActive(true);
		} else if(a && b && !g && !c){
			wall_corner_tr.SetActive(true);
		} else if(a && b && g && !c){
			wall_tri1.SetActive(true);
		} else if(a && b && !g && c){
			wall_tri2.SetActive(true);
		} else if(!a && b && g && c){
			wall_tri3.SetActive(true);
		} else if(a && !b && g && c){
			wall_tri4.SetActive(true);
		}else{
			wall_cross.SetActive(true);
		}
	}

	/// <summary>
	/// Must run before a piece is enabled, so a wall that is repopulated after a neighbour changes
	/// never shows two pieces at once.
	/// </summary>
	private void HideAll(){
		wall_end_bl.SetActive (false);
		wall_end_fl.SetActive (false);
		wall_end_br.SetActive (false);
		wall_end_fr.SetActive (false);

		wall_corner_bl.SetActive (false);
		wall_corner_br.SetActive (false);
		wall_corner_tl.SetActive (false);
		wall_corner_tr.SetActive (false);

		wall_cross.SetActive (false);
		wall_segment_h.SetActive (false);
		wall_segment_v.SetActive (false);

		wall_tri1.SetActive (false);
		wall_tri2.SetActive (false);
		wall_tri3.SetActive (false);
		wall_tri4.SetActive (false);
	}
}
