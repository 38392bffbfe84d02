// The level's prefabs, built in code as the prefab files would hold them: terrain tiles with their
// placeholder atlas, the enemy plane, the ground gun, the bomb, the bullets and the FX.
using UnityEngine;
using C = TileBehavior.ConnectionType;
using T = TileBehavior.GlobalType;

public static class LevelPrefabs
{
	/// <summary>Side of a terrain tile: five columns of it cover the 90 wide visible area.</summary>
	public const float TileSize = 30;

	private const float Cell = 0.25f;

	private static Mesh sQuad;
	private static Material sTerrainMaterial;
	private static Material sBulletMaterial;

	/// <summary>Blank meshes and materials the prefabs share; the terrain's shows a 16x16 atlas of 4x4 cells.</summary>
	public static void MakeAssets()
	{
		sQuad = new Mesh();
		sQuad.name = "Quad";
		// The order AtlasUV writes its UVs in: south-west, north-east, south-east, north-west.
		sQuad.vertices = new Vector3[] { new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 0, 0.5f), new Vector3(0.5f, 0, -0.5f), new Vector3(-0.5f, 0, 0.5f) };
		sQuad.uv = new Vector2[4];

		Color forest = new Color(0.1f, 0.5f, 0.15f);
		Color clearing = new Color(0.45f, 0.7f, 0.3f);
		Color sea = new Color(0.1f, 0.3f, 0.8f);
		Color runway = new Color(0.5f, 0.5f, 0.5f);
		Color tower = new Color(0.6f, 0.5f, 0.4f);
		Texture2D atlas = new Texture2D(16, 16);
		paint(atlas, 0, 0, forest, forest);
		paint(atlas, 1, 0, forest, sea);
		paint(atlas, 2, 0, sea, forest);
		paint(atlas, 3, 0, clearing, clearing);
		paint(atlas, 0, 1, sea, sea);
		paint(atlas, 1, 1, runway, runway);
		paint(atlas, 2, 1, sea, runway);
		paint(atlas, 3, 1, runway, sea);
		paint(atlas, 0, 2, tower, tower);
		sTerrainMaterial = new Material();
		sTerrainMaterial.name = "Terrain";
		sTerrainMaterial.mainTexture = atlas;

		sBulletMaterial = new Material();
		sBulletMaterial.name = "Bullets";
		sBulletMaterial.mainTexture = new Texture2D(16, 16);
	}

	/// <summary>Paints one cell of the atlas, its south half and its north half.</summary>
	private static void paint(Texture2D atlas, int cellX, int cellY, Color south, Color north)
	{
		for (int x = 0; x < 4; x++)
		{
			for (int y = 0; y < 4; y++)
				atlas.SetPixel(cellX * 4 + x, cellY * 4 + y, y < 2 ? south : north);
		}
	}

	private static Vector2 cell(int x, int y)
	{
		return new Vector2(x * Cell, y * Cell);
	}

	private static GameObject atlasQuad(string name, Transform parent, Material material, Vector2 corner)
	{
		GameObject quad = SceneKit.Make(name, parent);
		quad.AddComponent<MeshFilter>().sharedMesh = sQuad;
		quad.AddComponent<MeshRenderer>().material = material;
		AtlasUV atlas = quad.AddComponent<AtlasUV>();
		atlas.corner = corner;
		atlas.size = new Vector2(Cell, Cell);
		return quad;
	}

	// ---------------------------------------------------------------- terrain

	/// <summary>A tile: connections read north, east, south, west; child 0 "Geometry" scaled to the tile size.</summary>
	private static GameObject tile(string name, T type, C north, C east, C south, C west, Vector2 corner)
	{
		GameObject tile = SceneKit.Prefab(name);
		TileBehavior behavior = tile.AddComponent<TileBehavior>();
		behavior.TileType = type;
		behavior.NorthConnection = north;
		behavior.EastConnection = east;
		behavior.SouthConnection = south;
		behavior.WestConnection = west;
		behavior.SeaBlockerAxis = TileBehavior.SeaBlockerType.NONE;
		GameObject geometry = atlasQuad("Geometry", tile.transform, sTerrainMaterial, corner);
		geometry.transform.localScale = new Vector3(TileSize, 1, TileSize);
		return tile;
	}

	/// <summary>
	/// The terrain library. Coasts run east-west: a beach is land to the south and sea to the north
	/// (or the other way), so rows go forest, beach, sea, beach, forest. The airport set has a
	/// runway start and a runway end for each neighbour the generation can leave them (inland or
	/// on a coast), so that no step of the airport falls back to a forest tile.
	/// </summary>
	public static TerrainLibrary Terrain()
	{
		TerrainLibrary library = new TerrainLibrary();
		library.TilePrefabList = new GameObject[] {
			tile("Forest", T.FOREST, C.FOREST, C.FOREST, C.FOREST, C.FOREST, cell(0, 0)),
			tile("BeachSeaNorth", T.BEACH, C.SEA, C.SEA_FOREST, C.FOREST, C.SEA_FOREST, cell(1, 0)),
			tile("BeachSeaSouth", T.BEACH, C.FOREST, C.FOREST_SEA, C.SEA, C.FOREST_SEA, cell(2, 0)),
			tile("Clearing", T.CLEARING, C.FOREST, C.FOREST, C.FOREST, C.FOREST, cell(3, 0)),
			tile("Sea", T.SEA, C.SEA, C.SEA, C.SEA, C.SEA, cell(0, 1)),
		};
		library.AirportTilePrefabList = new GameObject[] {
			tile("RunwayStart", T.AIRPORT, C.AIRPORT, C.FOREST, C.FOREST, C.FOREST, cell(1, 1)),
			tile("RunwayStartShore", T.AIRPORT, C.AIRPORT, C.FOREST, C.SEA, C.FOREST_SEA, cell(2, 1)),
			tile("RunwayStartBesideShore", T.AIRPORT, C.AIRPORT, C.FOREST, C.FOREST, C.FOREST_SEA, cell(1, 1)),
			tile("RunwayStartOnShore", T.AIRPORT, C.AIRPORT, C.FOREST, C.SEA, C.FOREST, cell(2, 1)),
			tile("Runway", T.AIRPORT, C.AIRPORT, C.FOREST, C.AIRPORT, C.FOREST, cell(1, 1)),
			tile("RunwayBesideTower", T.AIRPORT, C.AIRPORT, C.AIRPORT, C.AIRPORT, C.FOREST, cell(1, 1)),
			tile("RunwayEnd", T.AIRPORT, C.FOREST, C.FOREST, C.AIRPORT, C.FOREST, cell(1, 1)),
			tile("RunwayEndShore", T.AIRPORT, C.SEA, C.SEA_FOREST, C.AIRPORT, C.SEA_FOREST, cell(3, 1)),
			tile("Tower", T.AIRPORT, C.FOREST, C.FOREST, C.FOREST, C.AIRPORT, cell(0, 2)),
		};
		return library;
	}

	// ---------------------------------------------------------------- FX

	/// <summary>An FX: particles that emit once (or loop), and a sound played at a random pitch when given.</summary>
	public static GameObject FX(string name, float lifetime, bool loop, AudioClip sound)
	{
		GameObject fx = SceneKit.Prefab(name);
		fx.AddComponent<VFXLifeController>();
		ParticleSystem particles = fx.AddComponent<ParticleSystem>();
		particles.startLifetime = lifetime;
		particles.duration = loop ? 1 : lifetime * 0.5f;
		particles.loop = loop;
		particles.emissionRate = 10;
		if (sound != null)
		{
			fx.AddComponent<AudioSource>().clip = sound;
			fx.AddComponent<RandomSoundPitcher>();
		}
		return fx;
	}

	/// <summary>Explosions in TileBehavior.GlobalType's order: in the air (NONE), sea, forest, beach, airport, clearing.</summary>
	public static GameObject[] Explosions(string owner)
	{
		string[] kinds = { "Air", "Sea", "Forest", "Beach", "Airport", "Clearing" };
		GameObject[] explosions = new GameObject[kinds.Length];
		for (int i = 0; i < kinds.Length; i++)
			explosions[i] = FX(owner + "Explosion" + kinds[i], 1.0f, false, SceneKit.Sound("Explosion" + kinds[i], 1.2f));
		return explosions;
	}

	/// <summary>Heavy smoke first: DammageController shows smokeFXPrefab[level], level 0 the most damaged.</summary>
	public static GameObject[] Smokes(string owner)
	{
		return new GameObject[] { FX(owner + "HeavySmoke", 1.0f, true, null), FX(owner + "LightSmoke", 0.6f, true, null) };
	}

	// ---------------------------------------------------------------- bullets

	private static GameObject bullet(string name, string tag, Bullet.BulletType type, int damage, bool altitudeLook)
	{
		GameObject bullet = SceneKit.Prefab(name);
		bullet.tag = tag;
		Bullet script = altitudeLook ? bullet.AddComponent<AltitudeBullet>() : bullet.AddComponent<Bullet>();
		script.bulletType = type;
		script.bulletDamage = damage;
		bullet.AddComponent<Rigidbody>().useGravity = false;
		SphereCollider sphere = bullet.AddComponent<SphereCollider>();
		sphere.isTrigger = true;
		sphere.radius = 0.5f;
		atlasQuad("Quad", bullet.transform, sBulletMaterial, cell(0, 3));
		return bullet;
	}

	public static BulletPool BulletPool(string name, string tag, Bullet.BulletType type, int damage, bool altitudeLook, int size)
	{
		BulletPool pool = new BulletPool();
		pool.bulletPrefab = bullet(name, tag, type, damage, altitudeLook);
		pool.poolSize = size;
		return pool;
	}

	// ---------------------------------------------------------------- planes, gun and bomb

	/// <summary>Body along z; a main wing (radius above 1) and a tail wing (radius below 1) along x.</summary>
	public static void PlaneColliders(GameObject plane)
	{
		CapsuleCollider body = plane.AddComponent<CapsuleCollider>();
		body.isTrigger = true;
		body.direction = 2;
		body.radius = 0.8f;
		body.height = 6;
		CapsuleCollider wing = plane.AddComponent<CapsuleCollider>();
		wing.isTrigger = true;
		wing.direction = 0;
		wing.radius = 1.2f;
		wing.height = 9;
		wing.center = new Vector3(0, 0, 0.5f);
		CapsuleCollider tail = plane.AddComponent<CapsuleCollider>();
		tail.isTrigger = true;
		tail.direction = 0;
		tail.radius = 0.6f;
		tail.height = 3.5f;
		tail.center = new Vector3(0, 0, -2.5f);
	}

	/// <summary>The nozzle children a Weapon fires from, ahead of the wings.</summary>
	public static GameObject[] Nozzles(Transform plane)
	{
		return new GameObject[] {
			SceneKit.Make("NozzleLeft", plane, new Vector3(-1.5f, 0, 3.5f)),
			SceneKit.Make("NozzleRight", plane, new Vector3(1.5f, 0, 3.5f)),
		};
	}

	/// <summary>"Model" with its engine (where smoke comes out) and its propeller.</summary>
	public static void Model(Transform plane)
	{
		GameObject model = SceneKit.Make("Model", plane);
		model.AddComponent<MeshRenderer>();
		SceneKit.Make("Engine", model.transform, new Vector3(0, 0, 2.5f));
		GameObject propeller = SceneKit.Make("Propeller", model.transform, new Vector3(0, 0, 3.2f));
		propeller.AddComponent<MeshRenderer>();
		propeller.AddComponent<PropellerAnimator>().rotationSpeed = 720;
	}

	public static GameObject Zero()
	{
		GameObject zero = SceneKit.Prefab("Zero");
		zero.tag = "Ennemy";
		zero.AddComponent<Rigidbody>().useGravity = false;
		zero.AddComponent<AudioSource>().clip = SceneKit.Sound("ZeroCrash", 2.0f);
		Model(zero.transform);

		ZeroBehavior ai = zero.AddComponent<ZeroBehavior>();
		ai.moveParameters = new PlaneMoveParameters { Speed = new Vector3(14, 6, 22), rollSpeed = 4, maxRollAngle = 60, pitchSpeedDown = 2, pitchSpeedUp = 2, inputYawChangeSpeed = 120, inputTranslationChangeSpeed = 2 };
		ai.evadeAndChaseParameters = new PlaneEvadeChaseParameters();
		ai.halfTurnParamters = new PlaneHalfTurnParameters();
		ai.fireParameters = new PlaneFireParameters();
		ai.formationParameters = new PlaneFormationParameters[] {
			formation(new Vector3(0, 0, 0), new Vector3(-8, 0, -8)),
			formation(new Vector3(0, 0, 0), new Vector3(-8, 0, -8), new Vector3(8, 0, -8)),
			formation(new Vector3(0, 0, 0), new Vector3(-10, 0, 0), new Vector3(10, 0, 0)),
			formation(new Vector3(0, 0, 0), new Vector3(-8, 0, -8), new Vector3(8, 0, -8), new Vector3(0, 0, -16)),
		};

		FlyingObject flying = zero.AddComponent<FlyingObject>();
		flying.ManoeuvreList = new GameObject[] {
			SceneKit.Manoeuvre("AnimHalfTurnDown",
				(new Vector3(0, -1.5f, 6), new Vector3(40, 0, 0), 0.4f),
				(new Vector3(0, -4, 8), new Vector3(90, 90, 0), 0.4f),
				(new Vector3(0, -5, 4), new Vector3(0, 180, 0), 0.4f)),
			SceneKit.Manoeuvre("AnimHalfTurnUp",
				(new Vector3(0, 1.5f, 6), new Vector3(-40, 0, 0), 0.4f),
				(new Vector3(0, 4, 8), new Vector3(-90, 90, 0), 0.4f),
				(new Vector3(0, 5, 4), new Vector3(0, 180, 0), 0.4f)),
			SceneKit.Manoeuvre("AnimCrash",
				(new Vector3(0, -4, 6), new Vector3(20, 0, 60), 0.5f),
				(new Vector3(1, -12, 11), new Vector3(40, 0, 180), 0.5f),
				(new Vector3(0, -30, 14), new Vector3(60, 0, 300), 0.6f)),
		};

		Weapon weapon = zero.AddComponent<Weapon>();
		weapon.bulletType = Bullet.BulletType.ZERO;
		weapon.fireRateDelay = 0.5f;
		weapon.bulletSpeed = 45;
		weapon.weaponNozzleList = Nozzles(zero.transform);
		weapon.weaponAudioSource = SceneKit.Make("Guns", zero.transform).AddComponent<AudioSource>();
		weapon.GunLoop = SceneKit.Sound("ZeroGunLoop", 0.5f);
		weapon.GunStop = SceneKit.Sound("ZeroGunStop", 0.3f);

		DammageController damage = zero.AddComponent<DammageController>();
		damage.healthPoints = 20;
		damage.scorePointsForDestroying = 25;
		damage.damageForBodyCollision = 100;
		damage.damageForMainWingCollision = 50;
		damage.damageForBackWingCollision = 25;
		damage.sparkFXPrefab = FX("ZeroSparks", 0.3f, false, null);
		damage.explosionFXPrefab = Explosions("Zero");
		damage.smokeFXPrefab = Smokes("Zero");

		PlaneColliders(zero);
		return zero;
	}

	private static PlaneFormationParameters formation(params Vector3[] slots)
	{
		return new PlaneFormationParameters { DistanceToLeader = slots };
	}

	public static GameObject AAGun()
	{
		GameObject gun = SceneKit.Prefab("AAGun");
		gun.tag = "Ennemy";
		GameObject support = SceneKit.Make("Support", gun.transform, new Vector3(0, 0.5f, 0));
		support.AddComponent<MeshRenderer>();
		GameObject cannon = SceneKit.Make("Cannon", support.transform, new Vector3(0, 0.8f, 0));
		cannon.AddComponent<MeshRenderer>();

		AAGunBehavior behavior = gun.AddComponent<AAGunBehavior>();
		behavior.rotatingSupport = support;
		behavior.weaponNozzle = cannon;

		Weapon weapon = gun.AddComponent<Weapon>();
		weapon.bulletType = Bullet.BulletType.AAGUN;
		weapon.fireRateDelay = 3.0f;
		weapon.bulletSpeed = 30;
		weapon.DoesFireHorizontal = false;
		weapon.weaponNozzleList = new GameObject[] { cannon };

		DammageController damage = gun.AddComponent<DammageController>();
		damage.healthPoints = 30;
		damage.scorePointsForDestroying = 50;
		damage.explosionFXPrefab = new GameObject[] { FX("AAGunExplosion", 1.0f, false, SceneKit.Sound("AAGunExplosion", 1.2f)) };
		damage.smokeFXPrefab = new GameObject[0];

		BoxCollider box = gun.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(3, 2, 3);
		box.center = new Vector3(0, 1, 0);
		return gun;
	}

	public static GameObject Bomb()
	{
		GameObject bomb = SceneKit.Prefab("Bomb");
		bomb.AddComponent<MeshRenderer>();
		Bomb script = bomb.AddComponent<Bomb>();
		script.explosionFXPrefab = FX("BombExplosion", 1.0f, false, SceneKit.Sound("BombExplosion", 1.5f));
		script.damagePoints = 50;
		script.initialVelocity = new Vector3(0, -4, 0);
		bomb.AddComponent<Rigidbody>().useGravity = true;
		SphereCollider blast = bomb.AddComponent<SphereCollider>();
		blast.isTrigger = true;
		blast.radius = 4;
		return bomb;
	}
}
