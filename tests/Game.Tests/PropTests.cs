/*
 * Drives prop and helper components through game objects built in code. It covers trigger
 * contacts, shared claiming and spawning, component state switching, hit counting, drag bands,
 * pooled respawns, a spatial spawner registry, material fades through property blocks and a
 * rotational joint switch. Most tests build objects inactive, set fields, then activate them, so
 * components start with the test's settings. Contacts begin with Physics.Touch and end with
 * Physics.Separate, with frames stepped between. Everything created is destroyed in finally blocks
 * or at the end.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PropTests
{
	/// <summary>
	/// Adds a collider of the given type as a trigger. The radius applies only to spheres; other
	/// shapes keep their defaults.
	/// </summary>
	static T Trigger<T>(GameObject go, float radius = 1f) where T : Collider
	{
		T col = go.AddComponent<T>();
		col.isTrigger = true;
		if (col is SphereCollider sphere)
			sphere.radius = radius;
		return col;
	}

	/// <summary>
	/// One full hit: the contact is held for two frames, then ended, and two more frames are
	/// stepped. Each call gives one enter and one exit.
	/// </summary>
	static void Hit(Collider a, Collider b)
	{
		Physics.Touch(a, b);
		GameFixture.Frames(2);
		Physics.Separate(a, b);
		GameFixture.Frames(2);
	}

	[Fact]
	public void LightActivatorHoldsABubbleAndLetsGoWhenItLeaves()
	{
		GameFixture.Boot();
		var root = new GameObject("LightRoot");
		var lightObj = new GameObject("Light");
		lightObj.transform.SetParent(root.transform, false);
		// The flash frequency is read back from this oscillator under the light.
		var oscillator = new GameObject("Oscillator").AddComponent<LightOscillator>();
		oscillator.transform.SetParent(lightObj.transform, false);
		var light = lightObj.AddComponent<LightActivator>();
		// Rising m_Time order: the last 0.2 s of the 0.5 s grace flash faster.
		light.m_FlashSetups.Add(new LightActivator.FlashSetup { m_Time = 0.2f, m_Frequency = BeatQuantisation.Quarter });
		light.m_FlashSetups.Add(new LightActivator.FlashSetup { m_Time = 0.5f, m_Frequency = BeatQuantisation.Beat });
		var lightCol = Trigger<SphereCollider>(lightObj);
		var bubbleObj = new GameObject("Bubble") { tag = "Bubble" };
		var bubbleCol = bubbleObj.AddComponent<SphereCollider>();
		var bubble = bubbleObj.AddComponent<Bubble>();
		try
		{
			// Three frames of contact let the light take the bubble. It turns on and stamps a
			// non-zero genus on the bubble.
			Physics.Touch(lightCol, bubbleCol);
			GameFixture.Frames(3);
			Assert.True(light.IsOn);
			Assert.NotEqual(0, bubble.m_Genus);

			// The held bubble leaves carrying the light's genus: it must still be counted out.
			Physics.Separate(lightCol, bubbleCol);
			// Within 60 frames the final 0.2 s of the grace period is reached. The oscillator then
			// flashes at the quarter setting while the light stays on.
			Assert.True(GameFixture.Run(() => oscillator.m_Frequency == BeatQuantisation.Quarter, 60));
			Assert.True(light.IsOn);
			// Up to 120 frames are allowed for the rest of the grace period to run out. The light
			// then goes off and the bubble's genus is back to 0.
			Assert.True(GameFixture.Run(() => !light.IsOn, 120));
			Assert.Equal(0, bubble.m_Genus);
		}
		finally
		{
			Object.DestroyImmediate(root);
			Object.DestroyImmediate(bubbleObj);
		}
	}

	[Fact]
	public void TwoClaimersShareOneSpawnedPropUntilTheLastLetsGo()
	{
		GameFixture.Boot();
		// Both claimers stand on the spot itself, well inside their 5-unit claim radius.
		var at = new Vector3(500f, 0f, 500f);
		var spot = new GameObject("ClaimSpot");
		spot.transform.position = at;
		spot.AddComponent<SphereCollider>();
		var spawner = spot.AddComponent<ClaimableObjectSpawner>();
		spawner.m_TypeName = "PropTestClaim";
		spawner.m_Prefab = Program.Prefab("PropTestClaimed");
		var a = NewClaimer(at);
		var b = NewClaimer(at);
		try
		{
			// Both claim, and 40 frames let the spawn finish. The shared claim must give one
			// spawned object, not one per claimer.
			a.ToggleClaimed();
			b.ToggleClaimed();
			GameFixture.Frames(40);
			Assert.Single(spot.GetComponentsInChildren<ClaimedSpawnedObject>());

			a.ToggleClaimed(); // forced unclaim by the first owner: the second still holds it
			Assert.True(spawner.IsClaimed);
			Assert.True(spawner.IsSpawned);

			// The last owner letting go unclaims the spawner, and its spawned object is gone two
			// frames later.
			b.ToggleClaimed();
			GameFixture.Frames(2);
			Assert.False(spawner.IsClaimed);
			Assert.Empty(spot.GetComponentsInChildren<ClaimedSpawnedObject>());
		}
		finally
		{
			Object.DestroyImmediate(spot);
			Object.DestroyImmediate(a.gameObject);
			Object.DestroyImmediate(b.gameObject);
		}
	}

	static ObjectClaimer NewClaimer(Vector3 at)
	{
		var go = new GameObject("Claimer");
		go.transform.position = at;
		var claimer = go.AddComponent<ObjectClaimer>();
		// ~0 sets every bit, so the claimer searches all layers.
		claimer.m_LayerMask = ~0;
		claimer.m_MaximumRadius = 5f;
		claimer.m_TypesToClaim.Add("PropTestClaim");
		return claimer;
	}

	[Fact]
	public void ComponentActiveStateSwitchesAnyBehaviour()
	{
		GameFixture.Boot();
		var go = new GameObject("States");
		// Components are added while inactive, so their states are set before the object enables.
		go.SetActive(false);
		var lamp = go.AddComponent<Light>();
		var anim = go.AddComponent<Animator>();
		var col = go.AddComponent<BoxCollider>();
		var state = go.AddComponent<ComponentActiveState>();
		state.m_Values = new[]
		{
			new ComponentActiveState.ActiveState { m_Component = lamp, m_TargetType = ComponentActiveState.StateTargetType.T_Behaviour },
			new ComponentActiveState.ActiveState { m_Component = anim, m_TargetType = ComponentActiveState.StateTargetType.T_Behaviour },
			new ComponentActiveState.ActiveState { m_Component = col, m_TargetType = ComponentActiveState.StateTargetType.T_Collider },
		};
		// On activation each entry is disabled. Light and Animator go through the Behaviour path;
		// the BoxCollider goes through the collider path, since a Collider is not a Behaviour.
		go.SetActive(true);
		Assert.False(lamp.enabled);
		Assert.False(anim.enabled);
		Assert.False(col.enabled);
		Object.DestroyImmediate(go);
	}

	[Fact]
	public void MoleculeDestroyerShowsOnlyTheRewardOnceItsHitPointsAreUsed()
	{
		GameFixture.Boot();
		var go = new GameObject("Molecule");
		go.SetActive(false);
		var col = Trigger<SphereCollider>(go);
		var md = go.AddComponent<MoleculeDestroyer>();
		// Four hit points over three visual stages; the reward object shows once they are used up.
		md.hitPoints = 4;
		md.ThreeStages = true;
		md.GiveBubblesOnDeath = true;
		md.FullHealth = Child(go, "Full");
		md.HalfHealth = Child(go, "Half");
		md.QuaterHealth = Child(go, "Quarter");
		md.BubbleReward = Child(go, "Reward");
		var bubble = new GameObject("Hit") { tag = "Bubble" };
		var bubbleCol = bubble.AddComponent<SphereCollider>();
		var other = new GameObject("NotABubble");
		var otherCol = other.AddComponent<SphereCollider>();
		go.SetActive(true);
		try
		{
			GameFixture.Frames(1);
			Assert.False(md.BubbleReward.activeSelf);
			Hit(col, otherCol); // only bubbles count
			// Three bubble hits leave one point, so the reward stays hidden. Had the non-bubble
			// hit counted, it would already show.
			for (int i = 0; i < 3; ++i)
				Hit(col, bubbleCol);
			Assert.False(md.BubbleReward.activeSelf);
			// The fourth bubble hit uses the last point: only the reward is active, and every
			// health stage is hidden.
			Hit(col, bubbleCol);
			Assert.True(md.BubbleReward.activeSelf);
			Assert.False(md.FullHealth.activeSelf);
			Assert.False(md.HalfHealth.activeSelf);
			Assert.False(md.QuaterHealth.activeSelf);
		}
		finally
		{
			Object.DestroyImmediate(go);
			Object.DestroyImmediate(bubble);
			Object.DestroyImmediate(other);
		}
	}

	[Fact]
	public void MassModifierDragFollowsTheBubbleCountBands()
	{
		GameFixture.Boot();
		var man = new GameObject("AttractorMan");
		var scaler = man.AddComponent<Scaler>();
		scaler.enabled = false; // the count is set by hand below
		var body = new GameObject("Body");
		var rb = body.AddComponent<Rigidbody>();
		var mm = body.AddComponent<MassModifier>();
		mm.m_AttractorMan = man;
		mm.m_Multiplier = 2f;
		try
		{
			// Each bubble count is paired with the drag expected at m_Multiplier 2. A count of 500
			// still gives 1 while 501 gives 0, so 500 is the last count inside the bands.
			var expected = new Dictionary<int, float> { { 3, 40f }, { 120, 10f }, { 400, 2f }, { 420, 1f }, { 500, 1f }, { 501, 0f } };
			foreach (var pair in expected)
			{
				scaler.m_BubbleCount = pair.Key;
				// One frame lets the modifier read the new count before drag is checked.
				GameFixture.Frames(1);
				Assert.Equal(pair.Value, rb.drag);
			}
		}
		finally
		{
			Object.DestroyImmediate(body);
			Object.DestroyImmediate(man);
		}
	}

	[Fact]
	public void InstantiateAfterTimeReturnsTheOldestInstanceToThePool()
	{
		GameFixture.Boot();
		var go = new GameObject("Respawner");
		go.SetActive(false);
		var iat = go.AddComponent<InstantiateAfterTime>();
		iat.m_PrefabToInstantiate = Program.Prefab("PropTestRespawned");
		// Instances appear as children of the respawner, which the assertions count.
		iat.m_InstaniatePosition = go;
		iat.m_RespawnTime = 0.1f;
		// At most one live instance, so a second spawn must return the older one to the pool.
		iat.m_MaxInstances = 1;
		go.SetActive(true);
		try
		{
			iat.StartCountdown();
			Assert.True(GameFixture.Run(() => go.transform.childCount == 1, 60));
			GameObject first = go.transform.GetChild(0).gameObject;
			// After the second countdown the pooled first instance stays a child, so the count
			// reaches 2.
			iat.StartCountdown();
			Assert.True(GameFixture.Run(() => go.transform.childCount == 2, 60));
			GameFixture.Frames(1);
			// Unity's null check: the first instance still exists but is inactive, while the newer
			// one is active.
			Assert.True(first != null);
			Assert.False(first.activeSelf);
			Assert.True(go.transform.GetChild(1).gameObject.activeSelf);
		}
		finally
		{
			Object.DestroyImmediate(go);
		}
	}

	[Fact]
	public void TriggerMinionSpawnerLeavesTheSpawnerGridWhenDisabled()
	{
		GameFixture.Boot();
		// This position differs from the claim test's spot; a query of radius 5 around it must
		// find this spawner.
		var at = new Vector3(-700f, 0f, 700f);
		var go = new GameObject("TriggerMinion");
		go.SetActive(false);
		go.transform.position = at;
		Trigger<SphereCollider>(go);
		var spawner = go.AddComponent<TriggerMinionSpawner>();
		var found = new List<CoinMinionSpawner>();
		try
		{
			// Enabling registers the spawner in the shared grid; disabling must take it out again.
			go.SetActive(true);
			CoinMinionSpawner.s_AllMinionSpawners.Query(at, 5f, found);
			Assert.Contains(spawner, found);
			go.SetActive(false);
			// found is cleared so the second query starts empty.
			found.Clear();
			CoinMinionSpawner.s_AllMinionSpawners.Query(at, 5f, found);
			Assert.DoesNotContain(spawner, found);
		}
		finally
		{
			Object.DestroyImmediate(go);
		}
	}

	[Fact]
	public void MaterialChangerFadesEveryTargetAndRevertsEveryTarget()
	{
		GameFixture.Boot();
		// One material is shared by both targets, and its emission starts blue.
		var mat = new Material((Shader)null);
		mat.SetVector("_EmissionColor", new Vector4(0f, 0f, 1f, 1f));
		var targets = new List<GameObject>();
		for (int i = 0; i < 2; ++i)
		{
			var t = new GameObject("Target" + i);
			t.AddComponent<MeshRenderer>().sharedMaterial = mat;
			targets.Add(t);
		}
		var go = new GameObject("Changer");
		go.SetActive(false);
		var changer = go.AddComponent<MaterialChanger>();
		// Caching lets SetTargets(null) put each target back to its cached values. Speed 1000
		// reaches the target colour within a few frames.
		changer.m_CacheAndRevert = true;
		changer.m_LerpSpeed = 1000f;
		changer.m_Colours.Add(new MaterialChanger.SetupColour { m_Colour = Color.red });
		// Metallic starts at 1 on the material, and the value setup fades it toward 0.5.
		mat.SetFloat("_Metallic", 1f);
		changer.m_Values.Add(new MaterialChanger.SetupValue { m_Value = 0.5f });
		go.SetActive(true);
		try
		{
			changer.SetTargets(targets);
			GameFixture.Frames(3);
			foreach (var t in targets)
				Assert.Equal(new Vector4(1f, 0f, 0f, 1f), Emission(t));
			// Clearing the targets reverts both to the original blue at once, with no frames
			// stepped.
			changer.SetTargets(null);
			foreach (var t in targets)
				Assert.Equal(new Vector4(0f, 0f, 1f, 1f), Emission(t));
			// The shared block steps once a frame however many renderers it feeds.
			changer.m_LerpSpeed = 6f;
			// With speed 6 and, say, a 0.02 s frame, the first step is Lerp(1, 0.5, 0.12) = 0.94.
			// Every renderer shows that one step, not one step per renderer.
			changer.SetTargets(targets); // the first step runs at once
			foreach (var t in targets)
				Assert.Equal(Mathf.Lerp(1f, 0.5f, 6f * Time.deltaTime), Metallic(t), 4);
			// A fade to zero, shared over two renderers, stays at zero once reached.
			changer.m_Values[0].m_Value = 0f;
			changer.m_Colours[0].m_Colour = new Color(0f, 0f, 0f, 0f);
			changer.m_LerpSpeed = 30f;
			changer.SetTargets(targets);
			// Twenty frames at speed 30 bring both fades to zero. The next four frames check that
			// they stay there.
			GameFixture.Frames(20);
			// Frames(1) runs after each check, so four consecutive frames are checked.
			for (int f = 0; f < 4; ++f, GameFixture.Frames(1))
				foreach (var t in targets)
				{
					Assert.Equal(0f, Metallic(t));
					Assert.Equal(Vector4.zero, Emission(t));
				}
		}
		finally
		{
			Object.DestroyImmediate(go);
			foreach (var t in targets)
				Object.DestroyImmediate(t);
		}
	}

	/// <summary>
	/// Reads the renderer's property block rather than the material, so it returns what the changer
	/// wrote for that renderer.
	/// </summary>
	static Vector4 Emission(GameObject target)
	{
		var block = new MaterialPropertyBlock();
		target.GetComponent<MeshRenderer>().GetPropertyBlock(block);
		return block.GetVector("_EmissionColor");
	}

	/// <summary>
	/// Same as Emission, for the metallic float.
	/// </summary>
	static float Metallic(GameObject target)
	{
		var block = new MaterialPropertyBlock();
		target.GetComponent<MeshRenderer>().GetPropertyBlock(block);
		return block.GetFloat("_Metallic");
	}

	[Fact]
	public void RotationalSwitchCountsTurnsAboutItsOwnAxis()
	{
		GameFixture.Boot();
		var parent = new GameObject("SwitchParent");
		parent.transform.rotation = Quaternion.Euler(0f, 0f, 90f); // local up points along world -x
		var go = new GameObject("Switch");
		go.transform.SetParent(parent.transform, false);
		go.AddComponent<Rigidbody>().isKinematic = true;
		var sw = go.AddComponent<RotationalPhysicalSwitch>();
		// Limits of 30 degrees each way become the joint's X limits of -30 and +30 once the switch
		// has run a frame.
		sw.m_ClockwiseLimit = 30f;
		sw.m_AntiClockwiseLimit = 30f;
		try
		{
			GameFixture.Frames(1);
			var joint = go.GetComponent<ConfigurableJoint>();
			Assert.Equal(-30f, joint.lowAngularXLimit.limit);
			Assert.Equal(30f, joint.highAngularXLimit.limit);
			// A 90-degree turn about local y reads as a quarter turn, negative in this direction:
			// -0.25.
			go.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
			Assert.Equal(-0.25f, sw.GetAnimationValue(), 3);
			go.transform.localRotation = Quaternion.identity;
			Assert.Equal(0f, sw.GetAnimationValue(), 3);
			// The same pose with its quaternion negated, and a small turn from it, stay small.
			go.transform.localRotation = new Quaternion(0f, 0f, 0f, -1f);
			Assert.Equal(0f, sw.GetAnimationValue(), 3);
			go.transform.localRotation = Quaternion.Euler(0f, 10f, 0f);
			// Ten degrees reads as -10/360 of a turn, about -0.028.
			Assert.Equal(-10f / 360f, sw.GetAnimationValue(), 3);
		}
		finally
		{
			// Destroying the parent removes the switch with it.
			Object.DestroyImmediate(parent);
		}
	}
}
