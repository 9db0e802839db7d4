/*
 * Exercises tool and world components in a booted GameFixture. It covers mesh combining with
 * clustering and LOD objects, the scene loader's queue and post-load calls, and data feeders fed
 * from player data. It also covers stat and animation-event wiring, light oscillation,
 * spawn-location lookup, point gravity and the frame-rate sentinel. Most tests build objects
 * inactive, set their fields, activate them and advance frames before asserting, and destroy their
 * objects at the end with no finally block. Player0 makes sure player 0 exists for the tests that
 * read or write its data.
 */
using System.Collections.Generic;
using Discord;
using UnityEngine;
using Xunit;

public class ToolTests
{
	/// <summary>
	/// Adds a value of its own to the material block, so the test can see that blocks written for
	/// combined meshes also carry what other adders on the object contribute.
	/// </summary>
	class BlockAdder : MonoBehaviour, IMaterialBlockAdder
	{
		public void UpdateMaterial(MaterialPropertyBlock block) { block.SetFloat("_Added", 1f); }
	}

	[Fact]
	public void AutoCombinerClustersKeepsSkippedPartsAndRecoloursTheCombinedMeshes()
	{
		GameFixture.Boot();
		GameObject root = new GameObject("Marker");
		root.SetActive(false);
		ClaimableObjectColourChanger changer = root.AddComponent<ClaimableObjectColourChanger>();
		root.AddComponent<BlockAdder>();
		// Children tagged Keep are left out of the combine.
		root.AddComponent<ClusteringMeshCombiner>().m_ObjectTagsToIgnore.Set("Keep");
		MeshAutoCombiner auto = root.AddComponent<MeshAutoCombiner>();
		auto.m_UseClustering = true;
		Material material = new Material((Shader)null);
		// Children sit at x = 0, 3 and 500: the first two share a cluster, and the last forms its
		// own.
		GameObject a = MeshChild(root, material, Vector3.zero);
		MeshChild(root, material, new Vector3(3, 0, 0));
		MeshChild(root, material, new Vector3(500, 0, 0));
		GameObject tagged = MeshChild(root, material, Vector3.zero, "Tagged");
		tagged.tag = "Keep";
		// A child with no material is not combined and stays active.
		GameObject bare = MeshChild(root, null, Vector3.zero, "Bare");
		root.SetActive(true);
		GameFixture.Frames(2);

		Transform combined = root.transform.Find("Combined");
		Assert.Equal(2, combined.childCount); // two clusters: the near pair and the far one
		// Each child mesh has 3 vertices, so the near pair combines to 6 and the lone far child to
		// 3.
		Assert.Equal(new[] { 6, 3 }, new[] { combined.GetChild(0).GetComponent<MeshFilter>().sharedMesh.vertexCount, combined.GetChild(1).GetComponent<MeshFilter>().sharedMesh.vertexCount });
		Assert.NotNull(combined.GetChild(0).GetComponent<MeshCollider>());
		Assert.False(a.activeSelf);
		// Parts left out of the combine stay as they were.
		Assert.True(tagged.activeSelf && bare.activeSelf);
		// The colour changer hears of the combine and colours the combined meshes too.
		MaterialPropertyBlock block = new MaterialPropertyBlock();
		combined.GetChild(1).GetComponent<MeshRenderer>().GetPropertyBlock(block);
		Color c = changer.m_UnclaimedColour;
		// The emission colour is the unclaimed colour, written as a Vector4.
		Assert.Equal(new Vector4(c.r, c.g, c.b, c.a), block.GetVector("_EmissionColor"));
		Assert.Equal(1f, block.GetFloat("_Added"));
		root.GetComponent<ClusteringMeshCombiner>().DismantleCombined();
		Assert.True(a.activeSelf); // shown again
		Object.DestroyImmediate(root);
	}

	[Fact]
	public void MeshCombinerWithALodObjectGivesItColliders()
	{
		GameFixture.Boot();
		GameObject group = new GameObject("Group");
		MeshCombiner combiner = group.AddComponent<MeshCombiner>();
		Material material = new Material((Shader)null);
		GameObject part = MeshChild(group, material, Vector3.zero);
		GameObject lod = MeshChild(group, material, Vector3.zero, "LOD");
		// The LOD object starts hidden. Setting m_LODRoot is what the test expects to select
		// UsingLODObject.
		lod.SetActive(false);
		combiner.m_LODRoot = lod;
		combiner.m_CreateColliders = true;
		combiner.StartCombining();
		Assert.Equal(MeshCombiner.CombineType.UsingLODObject, combiner.m_CombineType);
		// Combining shows the LOD object, disables the renderers of the parts it replaces, and
		// gives the collider the LOD mesh itself.
		Assert.True(lod.activeSelf);
		Assert.False(part.GetComponent<MeshRenderer>().enabled);
		Assert.Same(lod.GetComponent<MeshFilter>().sharedMesh, lod.GetComponent<MeshCollider>().sharedMesh);
		Object.DestroyImmediate(group);
	}

	/// <summary>
	/// Counts OnPostLoad calls so the test can check that each behaviour is told exactly once.
	/// </summary>
	class PostLoadProbe : PostLoadMonoBehaviour
	{
		public int m_Calls;
		public override void OnPostLoad() { ++m_Calls; }
	}

	[Fact]
	public void SceneLoaderBuildsCombinersAndTellsPostLoadBehavioursInQueueOrder()
	{
		GameFixture.Boot();
		PostLoadProbe probe = null, hidden = null;
		// Scene A holds a probe on its root, a second probe on an inactive child, and an auto
		// combiner over two meshes.
		EngineLoop.RegisterScene("ToolSceneA", () =>
		{
			GameObject root = new GameObject("ToolRootA");
			probe = root.AddComponent<PostLoadProbe>();
			GameObject off = new GameObject("Off");
			off.transform.SetParent(root.transform, false);
			off.SetActive(false);
			hidden = off.AddComponent<PostLoadProbe>();
			root.AddComponent<MeshAutoCombiner>();
			Material material = new Material((Shader)null);
			MeshChild(root, material, Vector3.zero);
			MeshChild(root, material, new Vector3(1, 1, 1));
		});
		EngineLoop.RegisterScene("ToolSceneB", () => new GameObject("ToolRootB"));
		EngineLoop.RegisterScene("ToolSceneC", () => new GameObject("ToolRootC"));
		List<string> done = new List<string>();
		// The callbacks record the order in which loads finish.
		SceneLoader.Load("ToolSceneA", true, () => done.Add("A"));
		SceneLoader.Load("ToolSceneB", true, () => done.Add("B"));
		// A load asked for by a batch-end callback runs in the same batch.
		SceneLoader.CallOnSceneLoaded(() => SceneLoader.Load("ToolSceneC", true, () => done.Add("C")));
		// The game is paused as soon as loads are queued and is expected to be resumed when
		// loading ends.
		Assert.True(PauseManager.IsGamePaused);
		GameFixture.Run(() => !SceneLoader.Instance.IsLoading);
		Assert.Equal(new[] { "A", "B", "C" }, done.ToArray());
		// The probe on the inactive child is told too, exactly once like the one on the root.
		Assert.Equal(1, probe.m_Calls);
		Assert.Equal(1, hidden.m_Calls);
		Assert.Equal(MeshCombiner.CombineType.MultiMaterialBig, probe.GetComponent<MeshCombiner>().m_CombineType);
		Assert.False(PauseManager.IsGamePaused);
		SceneLoader.Unload("ToolSceneA");
		SceneLoader.Unload("ToolSceneB");
		SceneLoader.Unload("ToolSceneC");
		// Unloading is not immediate, so the test waits for the roots to go and for the screen
		// overlay to clear.
		GameFixture.Run(() => GameObject.Find("ToolRootB") == null, 10);
		GameFixture.Run(() => !ScreenOverlayManager.Instance.IsScreenPartiallyCovered);
	}

	/// <summary>Player 0, joined by keyboard if nobody has joined yet.</summary>
	static PlayerSession Player0()
	{
		GameFixture.Boot();
		// Joining only when the slot is empty lets every test reuse the same player 0.
		if (PlayerSessionManager.GetPlayer(0) == null)
			KeyPlayer();
		return PlayerSessionManager.GetPlayer(0);
	}

	[Fact]
	public void DataFeedersTakeTheNearestPlayersValues()
	{
		PlayerSession player = Player0();
		Vector3 at = player.FocusFollow.CompletePosition; // nearest to the feeders
		player.Data.Set("toolSpeed", 2.5f);
		player.Data.Set("toolCharge", 7);
		GameObject go = new GameObject("Fed");
		go.transform.position = at;
		go.SetActive(false);
		Animator animator = go.AddComponent<Animator>();
		// The parameters are declared before the feeder starts, so it has them to write. Setting
		// fed to false lets the test see that the feed finished.
		animator.SetFloat("toolSpeed", 0f);
		animator.SetBool("fed", false);
		go.AddComponent<AnimatorDataFeeder>();
		ParticleSystem particles = go.AddComponent<ParticleSystem>();
		ParticlesDataFeeder pfeeder = go.AddComponent<ParticlesDataFeeder>();
		pfeeder.m_DataFeeder = "toolCharge";
		// A setup is picked by value: 7 is at least 5 but below 10, so the middle setup applies,
		// giving bursts of 3 to 4 and gravity 2.
		pfeeder.m_Setups = new[]
		{
			new ParticlesDataFeeder.ParticleSetup { m_MinimumValue = 0, m_GravityModifier = 1, m_EmissionBurstsMin = 1, m_EmissionBurstsMax = 1 },
			new ParticlesDataFeeder.ParticleSetup { m_MinimumValue = 5, m_GravityModifier = 2, m_EmissionBurstsMin = 3, m_EmissionBurstsMax = 4 },
			new ParticlesDataFeeder.ParticleSetup { m_MinimumValue = 10, m_GravityModifier = 3, m_EmissionBurstsMin = 5, m_EmissionBurstsMax = 6 },
		};
		go.SetActive(true);
		GameFixture.Frames(3);
		Assert.Equal(2.5f, animator.GetFloat("toolSpeed"));
		Assert.True(animator.GetBool("fed"));
		ParticleSystem.Burst[] bursts = new ParticleSystem.Burst[1];
		particles.emission.GetBursts(bursts);
		Assert.Equal(new short[] { 3, 4 }, new[] { bursts[0].minCount, bursts[0].maxCount });
		Assert.Equal(2f, particles.main.gravityModifier);
		Assert.True(particles.isPlaying);

		// A parameter declared after the first feed: the next feed still runs to its end.
		animator.SetFloat("toolLate", 0f);
		animator.SetBool("fed", false);
		player.Data.Set("toolSpeed", 4f);
		// Toggling the object off and on starts a new feed with the updated value.
		go.SetActive(false);
		go.SetActive(true);
		GameFixture.Frames(1);
		Assert.Equal(4f, animator.GetFloat("toolSpeed"));
		Assert.True(animator.GetBool("fed"));
		Object.DestroyImmediate(go);
	}

	class Popper : MonoBehaviour
	{
		public GameEvent m_Popped;
	}

	[Fact]
	public void StatOnGameEventAddsToPlayerZeroOnceWhenSingle()
	{
		PlayerSession player = Player0();
		float before = player.Data.GetFloat("toolPops");
		GameObject go = new GameObject("Stat");
		go.SetActive(false);
		Popper popper = go.AddComponent<Popper>();
		StatOnGameEvent stat = go.AddComponent<StatOnGameEvent>();
		// The event name matches the Popper's m_Popped field.
		stat.m_Event = "Popped";
		stat.m_Stat = "toolPops";
		stat.m_Delta = 2f;
		go.AddComponent<GameEventMonitor>();
		go.SetActive(true);
		// The event is signalled twice, yet the stat rises by 2 only once, and the component
		// disables itself.
		popper.m_Popped.Signal();
		popper.m_Popped.Signal();
		Assert.Equal(before + 2f, player.Data.GetFloat("toolPops"));
		Assert.False(stat.enabled);
		Object.DestroyImmediate(go);
	}

	[Fact]
	public void StatsUpdaterWritesItsPlayersPositionAndIdleTime()
	{
		GameFixture.Boot();
		PlayerSession session = new GameObject("ToolSession").AddComponent<PlayerSession>();
		// ID 6 keeps this session apart from player 0, which other tests use.
		session.m_PlayerID = 6;
		session.Init();
		GameObject root = new GameObject("Body");
		root.SetActive(false);
		root.transform.position = new Vector3(1, 2, 3);
		InputMap map = root.AddComponent<InputMap>();
		// The map is disabled, with no definitions and a Move axis that nothing drives, so move
		// input stays idle.
		map.enabled = false;
		map.m_Definitions = new List<InputMapDefinition>();
		map.AddInputView(new InputAxis2D { m_Name = "Move" });
		root.AddComponent<StatsUpdater>();
		root.SetActive(true);
		session.AssignGameObject(root);
		// Thirty frames of about 1/60 s give an idle time near 0.5, hence the range 0.4 to 0.6.
		// PlayerZ takes the body's z of 3.
		GameFixture.Frames(30);
		Assert.Equal(3f, session.Data.GetFloat("PlayerZ"));
		Assert.InRange(session.Data.GetFloat("MoveInputIdleTime"), 0.4f, 0.6f);
		Object.DestroyImmediate(root);
		Object.DestroyImmediate(session.gameObject);
	}

	class Pinged : MonoBehaviour
	{
		public int m_Pings;
		void Ping() { ++m_Pings; }
	}

	[Fact]
	public void AnimationEventsBecomeGameEventsThatSetAnimatorParameters()
	{
		GameFixture.Boot();
		GameObject go = new GameObject("Dancer");
		go.SetActive(false);
		Animator animator = go.AddComponent<Animator>();
		AnimationClip clip = new AnimationClip();
		// Only the OnAnimationEvent entry carries a game event name; Footstep is a different
		// function.
		clip.events = new[]
		{
			new AnimationEvent { functionName = "OnAnimationEvent", stringParameter = "Step" },
			new AnimationEvent { functionName = "Footstep", stringParameter = "Other" },
		};
		animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { clip } };
		go.AddComponent<AnimationEventTrigger>();
		AnimationEventGenerator generator = go.AddComponent<AnimationEventGenerator>();
		generator.SetEventGenFromInfo(new List<AnimationEventGenInfo>
		{
			new AnimationEventGenInfo { m_Parameter = "hop", m_GameEvent = "Step" },
			new AnimationEventGenInfo { m_Parameter = "beat", m_GameEvent = "Step", m_Type = AnimatorControllerParameterType.Int, m_Value = 2.9f },
			new AnimationEventGenInfo { m_Parameter = "", m_GameEvent = "Step" },
		});
		GameEventMonitor monitor = go.AddComponent<GameEventMonitor>();
		go.AddComponent<AnimationMessage>();
		Pinged child = new GameObject("Child").AddComponent<Pinged>();
		child.transform.SetParent(go.transform, false);
		go.SetActive(true);
		Assert.Equal(new[] { "Step" }, monitor.EventNames.ToArray());

		go.SendMessage("OnAnimationEvent", "Step");
		Assert.True(animator.GetBool("hop"));
		// The Int row's value of 2.9 comes out as 2, truncated rather than rounded to 3.
		Assert.Equal(2, animator.GetInteger("beat"));
		List<AnimationEventGenInfo> infos = new List<AnimationEventGenInfo>();
		generator.GetEventGenInfo(infos);
		// The row with no parameter name is not kept, so only two of the three rows come back.
		Assert.Equal(2, infos.Count);

		// Exactly one of the two messages is expected to reach the child's Ping.
		go.SendMessage("AnimationBroadcastMessage", "Ping");
		go.SendMessage("AnimationSendMessage", "Ping");
		Assert.Equal(1, child.m_Pings);
		Object.DestroyImmediate(go);
	}

	[Fact]
	public void LightOscillatorEasesItsLightsAndBlockAsCamerasDraw()
	{
		GameFixture.Boot();
		// A camera exists because the oscillator updates as cameras draw.
		Camera cam = new GameObject("ToolCam").AddComponent<Camera>();
		GameObject go = new GameObject("Lamp");
		go.SetActive(false);
		MeshRenderer renderer = go.AddComponent<MeshRenderer>();
		Light light = go.AddComponent<Light>();
		LightOscillator osc = go.AddComponent<LightOscillator>();
		osc.m_DefaultAmplitude = 1f;
		osc.m_Colours.Add(new LightOscillator.SetupColour { m_Color0 = Color.black, m_Color1 = Color.red });
		go.SetActive(true);
		GameFixture.Frames(120);
		// After 120 frames, the light should sit near the top of its range, between 4.9 and 5.
		Assert.InRange(light.intensity, 4.9f, 5f);
		MaterialPropertyBlock block = new MaterialPropertyBlock();
		renderer.GetPropertyBlock(block);
		// An emission red near 1 means the colour has eased most of the way from black to red.
		Assert.True(block.GetVector("_EmissionColor").x > 0.98f);
		Assert.False(osc.m_IsDirty);
		Object.DestroyImmediate(go);
		Object.DestroyImmediate(cam.gameObject);
	}

	[Fact]
	public void OnlyActiveEnabledSpawnLocationsAreChosen()
	{
		GameFixture.Boot();
		GameObject go = new GameObject("Spawns");
		// One enabled location, one disabled location on the same object, and one on an inactive
		// child.
		SpawnLocation open = go.AddComponent<SpawnLocation>();
		go.AddComponent<SpawnLocation>().enabled = false;
		GameObject off = new GameObject("Off");
		off.transform.SetParent(go.transform, false);
		off.AddComponent<SpawnLocation>();
		off.SetActive(false);
		Assert.Equal(new[] { open }, SpawnLocation.FindAllSpawnLocations().ToArray());
		Assert.Same(open, SpawnLocation.GetRandomSpawnLocation());
		Object.DestroyImmediate(go);
		// With the object gone, no location remains, so the random pick is null.
		Assert.Null(SpawnLocation.GetRandomSpawnLocation());
	}

	[Fact]
	public void GravitySourceKeepsThePlaceItHadWhenEnabled()
	{
		GameFixture.Boot();
		Vector3 probe = new Vector3(-7000, 0, 0);
		// Without any source Get falls back to the engine's gravity, which a first source replaces.
		Vector3 baseline = GravitySource.s_AllSources.Count > 0 ? GravitySource.Get(probe) : Vector3.zero;
		PointGravitySource source = new GameObject("Well").AddComponent<PointGravitySource>();
		source.enabled = false;
		source.m_Range = 10f;
		source.m_Intensity = 2f;
		// The source is enabled 3 to the left of the probe, then moved 3 to the right while still
		// enabled.
		source.transform.position = new Vector3(-7003, 0, 0);
		source.enabled = true;
		source.transform.position = new Vector3(-6997, 0, 0);
		// A pull of 2 toward x = −7003 shows that the position taken at enable time is kept after
		// the move.
		Assert.Equal(new Vector3(-2, 0, 0), GravitySource.Get(probe) - baseline);
		source.enabled = false;
		// Re-enabling takes the new position, so the pull flips to +2, toward −6997.
		source.enabled = true;
		Assert.Equal(new Vector3(2, 0, 0), GravitySource.Get(probe) - baseline);
		Object.DestroyImmediate(source.gameObject);
	}

	[Fact]
	public void BootKeepsOneEnabledFrameRateSentinel()
	{
		GameFixture.Boot();
		FrameRateSentinel sentinel = GameFixture.Loader.GetComponent<FrameRateSentinel>();
		Assert.True(sentinel.enabled);
		sentinel.enabled = false;
		// The check re-enables the disabled sentinel instead of adding a second one.
		FrameRateSentinel.CheckSentinelExists(GameFixture.Loader);
		Assert.True(sentinel.enabled);
		Assert.Single(GameFixture.Loader.GetComponents<FrameRateSentinel>());
	}
}
