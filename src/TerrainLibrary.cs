/*
 * Stores two editor-filled arrays of tile prefabs and filters one of them for tiles whose edges
 * match the tiles already placed around a new spot. Both public methods send their array to one
 * shared filter. The filter reads TileBehavior data from the west, south and south-west tiles,
 * checks each candidate against caller-supplied north and east masks, and returns a new array on
 * every call.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class TerrainLibrary {

	// Sea and forest territories.
	public GameObject[] TilePrefabList;
	
	// Sea and forest territories, with airport access.
	public GameObject[] AirportTilePrefabList;

	// Return a list of tileDescription that fit with the provided context.
	private GameObject[] getCompatibleTileAmong(GameObject[] tileList, GameObject tileInTheWest, GameObject tileInTheSouth, GameObject tileInTheSouthWest, TileBehavior.ConnectionType northConstraint, TileBehavior.ConnectionType eastConstraint) {
		// Initialize the compatibiliy list.
		ArrayList compatibleTileList = new ArrayList(tileList.Length);
		// Holds candidates that would put forest against a sea corner. They are returned only when
		// no other candidate passes.
		ArrayList moreConstrainedCompatibleTileList = new ArrayList(tileList.Length);
		
		// Initialize neighbour constrainsts
		TileBehavior.ConnectionType westConstraint = TileBehavior.ConnectionType.NONE;
		bool seaCornerNW = false;
		bool seaCornerSE = false;
		TileBehavior.ConnectionType southConstraint = TileBehavior.ConnectionType.NONE;
		bool seaCornerSW = false;
		bool seaCornerNE = false;
		
		// Evaluate West constraints
		if (tileInTheWest != null) {
			TileBehavior tileInTheWestBehavior = tileInTheWest.GetComponent<TileBehavior>();
			westConstraint = tileInTheWestBehavior.EastConnection;
			// Set when the west tile runs from forest on its west edge to sea on its east edge. A
			// candidate with forest on its east edge is then moved to the fallback list.
			seaCornerNW = (tileInTheWestBehavior.EastConnection == TileBehavior.ConnectionType.SEA) && (tileInTheWestBehavior.WestConnection == TileBehavior.ConnectionType.FOREST);
			seaCornerSE = tileInTheWestBehavior.SeaBlockerAxis == TileBehavior.SeaBlockerType.NW_SE_AXIS;
		}
		
		// Evaluate South constraints
		if (tileInTheSouth != null) {
			TileBehavior tileInTheSouthBehavior = tileInTheSouth.GetComponent<TileBehavior>();
			southConstraint = tileInTheSouthBehavior.NorthConnection;
			// Same test in the vertical direction: sea on the south tile's north edge and forest
			// on its south edge penalise a candidate with forest to the north.
			seaCornerSW = (tileInTheSouthBehavior.NorthConnection == TileBehavior.ConnectionType.SEA) && (tileInTheSouthBehavior.SouthConnection == TileBehavior.ConnectionType.FOREST);
			// Because of short-circuit evaluation, the south-west tile is read only when both the
			// west and south tiles have an NW_SE blocker. It may therefore be null whenever either
			// of those tiles is missing.
			seaCornerNE = tileInTheSouthBehavior.SeaBlockerAxis == TileBehavior.SeaBlockerType.NW_SE_AXIS;
		}
		
		// Evaluate Sea Blocker constrainsts
		bool seaCornerConstraint = seaCornerSE && seaCornerNE && tileInTheSouthWest.GetComponent<TileBehavior>().SeaBlockerAxis == TileBehavior.SeaBlockerType.SW_NE_AXIS;
		
		// Filter tileList by testing constraints.
		foreach (GameObject tile in tileList) {
			// West and south must match exactly, with NONE meaning there is no neighbour. North
			// and east are bit tests: ALL accepts any connection, and SEA | FOREST (3) accepts SEA
			// (1) or FOREST (2) but rejects SEA_FOREST (4). A candidate whose own connection is
			// NONE never passes a bit test.
			TileBehavior tileBehavior = tile.GetComponent<TileBehavior>();
			
			// Test constraint meeting inside the 2*2 grids of terrain.
			if ((westConstraint == TileBehavior.ConnectionType.NONE || westConstraint == tileBehavior.WestConnection) && (southConstraint == TileBehavior.ConnectionType.NONE || southConstraint == tileBehavior.SouthConnection)) {
				
				// Test constraints with neighbours grids of terrain.
				if (((tileBehavior.NorthConnection & northConstraint) != 0) && ((tileBehavior.EastConnection & eastConstraint) != 0)) {
					
					// Priviledge Sea Corner.
					if ((seaCornerNW && (tileBehavior.EastConnection == TileBehavior.ConnectionType.FOREST)) || 
						(seaCornerSW && (tileBehavior.NorthConnection == TileBehavior.ConnectionType.FOREST)) || 
						(seaCornerConstraint && tileBehavior.SeaBlockerAxis == TileBehavior.SeaBlockerType.SW_NE_AXIS)) {
						moreConstrainedCompatibleTileList.Add(tile);
					} else {
						compatibleTileList.Add(tile);
					}
				}
			}
		}

		// Return the result.
		GameObject[] result = null;
		// The fallback list is used only when the preferred list is empty. If both are empty, the
		// caller gets a zero-length array, not null.
		if (compatibleTileList.Count > 0) {
			result = new GameObject[compatibleTileList.Count];
			compatibleTileList.CopyTo(result);
		} else {
			result = new GameObject[moreConstrainedCompatibleTileList.Count];
			moreConstrainedCompatibleTileList.CopyTo(result);
		}
		return result;
	}
	
	
	public GameObject[] getCompatibleAirportTile(GameObject tileInTheWest, GameObject tileInTheSouth, GameObject tileInTheSouthWest, TileBehavior.ConnectionType northConstraint, TileBehavior.ConnectionType eastConstraint) {
		// Same filter over the airport prefabs.
		return getCompatibleTileAmong(AirportTilePrefabList, tileInTheWest, tileInTheSouth, tileInTheSouthWest, northConstraint, eastConstraint);
	}
	
	public GameObject[] getCompatibleTile(GameObject tileInTheWest, GameObject tileInTheSouth, GameObject tileInTheSouthWest, TileBehavior.ConnectionType northConstraint, TileBehavior.ConnectionType eastConstraint) {
		// Same filter over the ordinary sea and forest prefabs.
		return getCompatibleTileAmong(TilePrefabList, tileInTheWest, tileInTheSouth, tileInTheSouthWest, northConstraint, eastConstraint);
	}
}
