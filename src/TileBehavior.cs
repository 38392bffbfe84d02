using UnityEngine;

public class TileBehavior : MonoBehaviour {

	// Types common to every tiles.
	public enum ConnectionType {
		NONE = 0,
		SEA = 1,
		FOREST = 2,
		SEA_FOREST = SEA * 4,	// SEA to North, FOREST to South.
		FOREST_SEA = FOREST * 4, // FOREST to North, SEA to South.
		AIRPORT = 16,
		ALL = int.MaxValue
	}
	
	public enum GlobalType {
		NONE,
		SEA,
		FOREST,
		BEACH,
		AIRPORT,
		CLEARING
	}
	
	public enum SeaBlockerType {
		NONE,
		// Top or Right blocker
		NW_SE_AXIS,
		// Bot or Left blocker
		SW_NE_AXIS
	}
	
	// Description of touching points, referencing the model in 3DSMax.
	// The description of connections is defined this way:
	// For West and East, the connection is marked from West to East.
	// For North and South, the connection is marked from South to North.
	public GlobalType TileType;
	public ConnectionType NorthConnection;
	public ConnectionType EastConnection;
	public ConnectionType SouthConnection;
	public ConnectionType WestConnection;
	public SeaBlockerType SeaBlockerAxis;
	
	AtlasUV mAtlas;
	
	public void Awake() {
		mAtlas = transform.GetComponentInChildren<AtlasUV>();
	}
	
	public Color GetPixelAt(float x, float z, float halfTileSize) {
		float scale = 0.5f / halfTileSize;
		float u = (x - transform.position.x + halfTileSize) * scale;
		float v = (z - transform.position.z + halfTileSize) * scale;
		return mAtlas.GetPixel(u, v);
	}
	
	public void copyFrom(TileBehavior source) {
		TileType = source.TileType;
		NorthConnection = source.NorthConnection;
		EastConnection = source.EastConnection;
		SouthConnection = source.SouthConnection;
		WestConnection = source.WestConnection;
		SeaBlockerAxis = source.SeaBlockerAxis;
		mAtlas.Corner = source.transform.GetChild(0).GetComponent<AtlasUV>().corner;
	}
}
