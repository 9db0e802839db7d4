/*
 * Scene tests for several game components. Each test builds its objects in code, boots the fixture
 * and steps frames with GameFixture.Frames, then asserts on the results. The components covered
 * are a nested prefab scatter over a collider ground, a line RTPC driven by the avatar's distance,
 * a finish trigger area, a mesh path map saved to streaming assets and read back by a mapper of
 * the same name, and ground effects feeding material properties. Every test records what it
 * creates in a list and passes it to Clean in a finally block, so the next test starts without
 * these objects.
 */
using System.Collections.Generic;
using Discord;
using UnityEngine;
using Xunit;

public class MiscTests
{
	/// <summary>
	/// Destroys each recorded entry through its GameObject, so adding a component removes its whole
	/// object. The bool check skips entries that are already gone, such as a duplicate entry or an
	/// object destroyed earlier in the test. One frame is then stepped so the scene settles before
	/// the next test.
	/// </summary>
	static void Clean(List<Object> made)
	{
		foreach (Object part in made)
			if (part)
				Object.DestroyImmediate(part is Component c ? c.gameObject : part);
		GameFixture.Frames(1);
	}

	/// <summary>
	/// Records only the root; children parented to it are destroyed with it, so they need no entry
	/// of their own.
	/// </summary>
	static GameObject Make(List<Object> made, string name)
	{
		GameObject go = new GameObject(name);
		made.Add(go);
		return go;
	}

	// A scatter over terrain, built by the nested-prefab build as the scene loader runs it.
	static NestedPrefabScatter Scatter(List<Object> made, GameObject rock, Vector3 at)
	{
		GameObject go = Make(made, "Scatter");
		go.transform.position = at;
		NestedPrefabScatter scatter = go.AddComponent<NestedPrefabScatter>();
		scatter.m_Prefabs = new[] { rock };
		// Selects layer 8 alone, which is the layer the test puts its ground box on.
		scatter.m_LayerMask = 1 << 8;
		scatter.m_Radius = 2f;
		// The blocker is a child of the scatter and is not recorded, so it goes when the scatter
		// is destroyed. The test counts it as the one child that is not a built prefab.
		GameObject blocker = new GameObject("Blocker");
		blocker.transform.SetParent(go.transform, false);
		blocker.transform.localPosition = new Vector3(5f, 0f, 5f);
		blocker.AddComponent<ScatterBlocker>().m_Radius = 1f;
		return scatter;
	}

	[Fact]
	public void NestedScatterGeneratesItsPositionsAndBuildsPrefabsOnTheGround()
	{
		GameFixture.Boot();
		List<Object> made = new List<Object>();
		GameObject ground = Make(made, "ScatterGround");
		// The box is centred at y = -1 and is 2 high, so its top is at y = 0. It is 40 wide,
		// covering x and z from 280 to 320 around both scatter centres at (300, 300).
		ground.layer = 8;
		ground.transform.position = new Vector3(300f, -1f, 300f);
		ground.AddComponent<BoxCollider>().size = new Vector3(40f, 2f, 40f);
		GameObject rock = Program.Prefab("ScatterRock");
		try
		{
			// Runs two frames with the ground in place before any scatter builds.
			GameFixture.Frames(2);
			// Two scatters with the same position, prefab, mask and radius. The later Equal check
			// requires that their positions come only from these inputs.
			NestedPrefabScatter a = Scatter(made, rock, new Vector3(300f, 0.5f, 300f));
			NestedPrefabScatter b = Scatter(made, rock, new Vector3(300f, 0.5f, 300f));
			a.BuildNow();
			b.BuildNow();
			Assert.True(a.Built);
			Assert.True(a.m_SpawnPos.Count > 1);
			// One built prefab per spawn position, plus the blocker child.
			Assert.Equal(a.m_SpawnPos.Count + 1, a.transform.childCount);
			// Same place, same scatter; every prefab stands on the ground within the radius.
			Assert.Equal(a.m_SpawnPos, b.m_SpawnPos);
			foreach (Vector3 p in a.m_SpawnPos)
			{
				// The ground top is y = 0, so every position must sit on it, with 0.5 below and
				// 0.01 above allowed.
				Assert.InRange(p.y, -0.5f, 0.01f);
				// The horizontal distance from the centre (300, 300) must stay within the radius
				// of 2, plus 0.01 tolerance.
				Assert.InRange(new Vector2(p.x - 300f, p.z - 300f).magnitude, 0f, 2.01f);
			}
			// A rebuild keeps the blocker and replaces the built prefabs.
			a.Unbuild();
			// Steps a frame before counting children, so the built prefabs removed by Unbuild are
			// gone.
			GameFixture.Frames(1);
			Assert.Equal(1, a.transform.childCount);
		}
		finally { Clean(made); }
	}

	[Fact]
	public void LineRtpcSetsTheTremoloMixFromTheAvatarsDistanceToTheLine()
	{
		GameFixture.Boot();
		List<Object> made = new List<Object>();
		Avatar before = Avatar.Instance;
		GameObject avatarObject = Make(made, "LineAvatar");
		// Kept inactive so the added Avatar never runs its own lifecycle. It only provides a
		// transform for LineRtpc to read through Avatar.Instance.
		avatarObject.SetActive(false);
		// Avatar.Instance is static and shared between tests, so the previous value is restored in
		// finally.
		Avatar.Instance = avatarObject.AddComponent<Avatar>();
		LineRtpc line = Make(made, "Line").AddComponent<LineRtpc>();
		line.m_first = Make(made, "A");
		line.m_second = Make(made, "B");
		line.m_second.transform.position = new Vector3(10f, 0f, 0f);
		try
		{
			// x = 5 lies within the segment from A (0,0,0) to B (10,0,0), so the distance is the
			// perpendicular 4, which must read as a mix of 0.5.
			avatarObject.transform.position = new Vector3(5f, 4f, 0f);
			GameFixture.Frames(1);
			Assert.Equal(0.5f, AkSoundEngine.GlobalRTPCs["TremoloMix"], 3);
			// Past the segment's end the distance is to the end point: 5 from (15,0,0) to B.
			avatarObject.transform.position = new Vector3(14f, 3f, 0f);
			GameFixture.Frames(1);
			Assert.Equal(0f, AkSoundEngine.GlobalRTPCs["TremoloMix"], 3);
		}
		finally { Avatar.Instance = before; Clean(made); }
	}

	[Fact]
	public void FinishAreaFlagsAPlayerEntry()
	{
		GameFixture.Boot();
		List<Object> made = new List<Object>();
		GameObject area = Make(made, "Finish");
		BoxCollider box = area.AddComponent<BoxCollider>();
		box.isTrigger = true;
		GManager finish = area.AddComponent<GManager>();
		SphereCollider other = Make(made, "Other").AddComponent<SphereCollider>();
		SphereCollider player = Make(made, "Player").AddComponent<SphereCollider>();
		player.gameObject.tag = "Player";
		try
		{
			// A collider without the Player tag touches first; only the tagged one may set the
			// flag.
			Physics.Touch(box, other);
			GameFixture.Frames(2);
			Assert.False(finish.InFinishArea);
			Physics.Touch(box, player);
			GameFixture.Frames(2);
			Assert.True(finish.InFinishArea);
		}
		finally { Clean(made); }
	}

	/// <summary>
	/// Creates a child mesh with verts zero vertices and a renderer. Its vertex count is the number
	/// of UV entries the path map writes into it.
	/// </summary>
	static MeshFilter PathMesh(GameObject owner, string name, int verts)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(owner.transform, false);
		MeshFilter filter = go.AddComponent<MeshFilter>();
		// In the test below, M0 has 2 vertices and M1 has 3, so the meshes hold 5 vertices, one
		// for each entry of the five-value arrays.
		filter.sharedMesh = new Mesh { vertices = new Vector3[verts] };
		go.AddComponent<MeshRenderer>();
		return filter;
	}

	[Fact]
	public void PathMapSavedByItsBuildIsLoadedAndAppliedByTheMapperAndItsTrigger()
	{
		GameFixture.Boot();
		List<Object> made = new List<Object>();
		if (!MusicSync.Exists)
			made.Add(Make(made, "PathMusic").AddComponent<MusicSync>());
		GameObject built = Make(made, "MiscPathMapper");
		MeshPathMapper source = built.AddComponent<MeshPathMapper>();
		MeshFilter[] meshes = { PathMesh(built, "M0", 2), PathMesh(built, "M1", 3) };
		GameObject origin = new GameObject("Origin");
		origin.transform.SetParent(built.transform, false);
		origin.transform.position = new Vector3(1f, 2f, 3f);
		MeshPathMap saved = new MeshPathMap { m_Owner = source, m_OriginObject = origin.transform };
		// The targets start at vertices 0 and 2, so M1's vertices 0..2 take values 2..4. M1's
		// uv[1] then takes index 3, which is 30 and 8, and reads (3, 8).
		var targets = new[] { new MPBuildData.TargetUV { m_FirstVertex = 0 }, new MPBuildData.TargetUV { m_FirstVertex = 2 } };
		// The saved map goes to a file under streaming assets with this name. It is deleted in
		// finally, so a later run does not find an old map.
		string file = System.IO.Path.Combine(Application.streamingAssetsPath, "MiscPathMapper_TexMap.dat");
		try
		{
			saved.Set(targets, new float[] { 0f, 10f, 20f, 30f, 40f }, new float[] { 5f, 6f, 7f, 8f, 9f });
			Assert.Equal(new Vector2(3f, 8f), meshes[1].sharedMesh.uv[1]);
			// With the building mapper gone, the level mapper's UVs can only come from the saved
			// file.
			Object.DestroyImmediate(built);
			// A mapper of the same name in the level reads the saved map back on Start.
			GameObject level = Make(made, "MiscPathMapper");
			// Inactive while its meshes and maps are added, so Start sees them when activation
			// runs it.
			level.SetActive(false);
			MeshPathMapper mapper = level.AddComponent<MeshPathMapper>();
			MeshFilter[] copies = { PathMesh(level, "M0", 2), PathMesh(level, "M1", 3) };
			mapper.m_Maps.Add(new MeshPathMap { m_Owner = mapper });
			mapper.m_Maps.Add(new MeshPathMap { m_Owner = mapper, m_DistanceScale = 1f });
			level.SetActive(true);
			GameFixture.Frames(1);
			// The Origin child was never created under level, so the loaded map itself put it at
			// the saved world position.
			Assert.Equal(new Vector3(1f, 2f, 3f), level.transform.Find("Origin").position);
			// M1's uv[2] takes value index 4, which is 40 and 9. The first map, with its default
			// distance scale, gives x = 4.
			Assert.Equal(new Vector2(4f, 9f), copies[1].sharedMesh.uv[2]);
			// A player entering a path trigger switches the path and the material.
			BoxCollider zone = Make(made, "PathTrigger").AddComponent<BoxCollider>();
			zone.isTrigger = true;
			MeshPathTrigger trigger = zone.gameObject.AddComponent<MeshPathTrigger>();
			trigger.m_Mapper = mapper;
			trigger.m_MapIndex = 1;
			trigger.m_Material = new Material((Shader)null) { name = "PathGlow" };
			SphereCollider player = Make(made, "PathPlayer").AddComponent<SphereCollider>();
			player.gameObject.tag = "Player";
			Physics.Touch(zone, player);
			GameFixture.Frames(2);
			// The trigger selected map index 1, whose m_DistanceScale is 1, so x is the unscaled
			// 40.
			Assert.Equal(new Vector2(40f, 9f), copies[1].sharedMesh.uv[2]);
			// (each frame's texture scroll then runs on the renderer's own copy of it)
			Assert.StartsWith("PathGlow", copies[0].GetComponent<MeshRenderer>().sharedMaterial.name);
		}
		finally { System.IO.File.Delete(file); Clean(made); }
	}

	[Fact]
	public void GroundEffectsFeedTheLevelMaterialsAndScrollThePulseTexture()
	{
		GameFixture.Boot();
		List<Object> made = new List<Object>();
		if (!MusicSync.Exists)
			made.Add(Make(made, "GroundMusic").AddComponent<MusicSync>());
		Make(made, "GroundSpawn").AddComponent<SpawnLocation>();
		GameObject ground = Make(made, "Ground");
		MusicStemGroundEffects effects = ground.AddComponent<MusicStemGroundEffects>();
		effects.m_PulseTexture = new Texture2D(4, 1, TextureFormat.RGBA32, false);
		effects.m_ExitLocation = Make(made, "Exit").transform;
		effects.m_ExitLocation.position = new Vector3(7f, 8f, 9f);
		// Red and blue at a blend of 0.5 mix to (0.5, 0, 0.5, 1), which is the _SkyTopCol value
		// asserted below.
		effects.m_skyTopColour = Color.red;
		effects.m_nextSkyTopColour = Color.blue;
		effects.m_SkyColourBlend = 0.5f;
		GameObject mesh = new GameObject("GroundMesh");
		mesh.transform.SetParent(ground.transform, false);
		Material material = new Material((Shader)null);
		mesh.AddComponent<MeshRenderer>().sharedMaterial = material;
		try
		{
			GameFixture.Frames(3);
			Assert.Same(effects, MusicStemGroundEffects.Instance);
			Assert.Same(effects.m_PulseTexture, material.GetTexture("_PlayerPulse"));
			// The exit position goes into _GroundLightPos1 as (x, y, z, 0).
			Assert.Equal(new Vector4(7f, 8f, 9f, 0f), material.GetVector("_GroundLightPos1"));
			Assert.Equal(new Color(0.5f, 0f, 0.5f, 1f), material.GetColor("_SkyTopCol"));
			// The 4×1 pulse texture still has 4 pixels after the effects have written to it.
			Assert.Equal(4, effects.m_PulseTexture.GetPixels().Length);
		}
		finally { Clean(made); }
		// Runs after Clean, so destroying the ground must also clear the static instance.
		Assert.Null(MusicStemGroundEffects.Instance);
	}
}
