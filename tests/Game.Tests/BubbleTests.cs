/*
 * Tests the bubble simulation core: bubble counting and ownership with and without worker threads,
 * spawner caps, ground pulses and attractor volumes. They also cover the one-axis broadphase,
 * ThreadManager itself, the avatar's charge abilities, its attractor-set stack, and a direction
 * interpolator. Most tests build a world through World, which adds a unit box attractor of genus
 * 0. They tear it down in a finally block through Clean, so a failing assert still kills the
 * pooled bubbles and destroys the world. Avatar tests use Rig, which hangs the avatar under such a
 * world; destroying the avatar's parent therefore removes everything the test made.
 */
using System.Collections.Generic;
using Discord;
using UnityEngine;
using Xunit;

public class BubbleTests
{
	/// <summary>
	/// Shared by every test in the class and built once; being a separate prefab from the one in
	/// the script tests, it gives these bubbles their own pool.
	/// </summary>
	static GameObject s_BubblePrefab;

	static GameObject BubblePrefab()
	{
		if (s_BubblePrefab == null)
		{
			s_BubblePrefab = Program.Prefab("TestBubble");
			s_BubblePrefab.AddComponent<SphereCollider>().radius = 0.5f;
			s_BubblePrefab.AddComponent<Rigidbody>().useGravity = false;
			s_BubblePrefab.AddComponent<Bubble>().m_SizeVariation = 0f;
		}
		return s_BubblePrefab;
	}

	/// <summary>A bubble world: ThreadManager + BubbleManager, and a genus-0 attractor box under a parent.</summary>
	static GameObject World(bool threaded, out BubbleAttractor attractor, Vector3 at)
	{
		GameFixture.Boot();
		GameObject world = new GameObject("BubbleWorld");
		// The threaded flag lets one test body run once with worker threads and once without.
		world.AddComponent<ThreadManager>().m_RunOnThread = threaded;
		world.AddComponent<BubbleManager>();
		GameObject box = new GameObject("Attractor");
		box.transform.SetParent(world.transform, false);
		box.transform.position = at;
		box.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 1f);
		attractor = box.AddComponent<BubbleAttractor>();
		return world;
	}

	static Bubble Spawn(Vector3 at)
	{
		GameObject go = ObjectPoolManager.Pop(BubblePrefab(), at, Quaternion.identity);
		Bubble bubble = go.GetComponent<Bubble>();
		bubble.Body.velocity = Vector3.zero;
		bubble.m_Gravity = Vector3.zero;
		return bubble;
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void BubblesAreDrawnToTheirAttractorAndCounted(bool threaded)
	{
		GameObject world = World(threaded, out BubbleAttractor attractor, new Vector3(0f, 1f, 0f));
		List<Bubble> bubbles = new List<Bubble>();
		try
		{
			for (int i = 0; i < 4; ++i)
				bubbles.Add(Spawn(new Vector3(i < 2 ? 6f * i - 3f : 0f, 1f, i < 2 ? 0f : 6f * i - 15f)));
			// Two seconds at 60 Hz; both threading modes are expected to end the same: all four
			// bubbles counted and owned by the attractor, and bubble 0 pulled in past x -1.
			GameFixture.Frames(120);
			Assert.Equal(4, BubbleManager.BubbleCount());
			Assert.True(bubbles[0].transform.position.x > -1f, "moved " + bubbles[0].transform.position);
			Assert.Equal(4, attractor.BubbleCount());
			Assert.True(bubbles[0].m_Owned);
		}
		finally
		{
			Clean(world, bubbles);
		}
	}

	static void Clean(GameObject world, List<Bubble> bubbles)
	{
		// KillNow is called on each listed bubble so it leaves the scene before the world that
		// manages it is destroyed.
		foreach (Bubble b in bubbles)
			b.KillNow();
		Object.DestroyImmediate(world);
	}

	[Fact]
	public void SpawnerKeepsItsCapAndRefillsAsBubblesExpire()
	{
		GameObject world = World(false, out BubbleAttractor att, new Vector3(0f, 50f, 0f));
		try
		{
			BubbleSpawner spawner = world.AddComponent<BubbleSpawner>();
			spawner.m_BubblePrefab = BubblePrefab();
			spawner.m_MaxSpawnCount = 2;
			spawner.m_SpawnDelay = 0.1f;
			int limits = 0, destroyed = 0;
			spawner.onLimitReached = s => ++limits;
			spawner.onBubbleDestroyed = s => ++destroyed;
			// With a 0.1 second delay, 15 frames give time for both bubbles of the cap of 2 and a
			// single limit callback.
			GameFixture.Frames(15);
			Assert.Equal(2, spawner.CurrentSpawnCount);
			Assert.Equal(1, limits);
			GameFixture.Frames(30);
			// Thirty more frames must see at least one bubble expire and the cap be reached again,
			// while the live count never goes over 2.
			Assert.True(destroyed >= 1 && limits >= 2, destroyed + " destroyed, " + limits + " limits");
			Assert.True(spawner.CurrentSpawnCount <= 2);
		}
		finally
		{
			// The spawner's bubbles are not tracked by the test, so all live bubbles are gathered
			// for cleanup.
			Clean(world, new List<Bubble>(Object.FindObjectsOfType<Bubble>()));
		}
	}

	[Fact]
	public void GroundPulseLiftsTheBubblesItsRingSweepsAndExistsSeesTheManager()
	{
		GameFixture.Boot();
		GameObject world = new GameObject("PulseWorld");
		world.AddComponent<ThreadManager>();
		world.AddComponent<BubbleManager>();
		List<Bubble> bubbles = new List<Bubble>();
		try
		{
			Assert.True(BubbleManager.Exists);
			// AddPulse is expected to return a non-null result for a pulse centred at (0,5,0).
			Assert.NotNull(BubbleManager.AddPulse(new Vector3(0f, 5f, 0f), 10f, 0.5f, 5f));
			bubbles.Add(Spawn(new Vector3(2.1f, 5f, 0f)));
			bubbles.Add(Spawn(new Vector3(20f, 5f, 0f)));
			GameFixture.Frames(30);
			// The bubble 2.1 units from the centre must end at least 0.05 higher than the one 20
			// units away.
			Assert.True(bubbles[0].transform.position.y > bubbles[1].transform.position.y + 0.05f,
				bubbles[0].transform.position + " vs " + bubbles[1].transform.position);
		}
		finally
		{
			Clean(world, bubbles);
		}
	}

	[Fact]
	public void AttractorVolumesPassUpAndDownTheHierarchy()
	{
		GameObject world = World(false, out BubbleAttractor parent, new Vector3(0f, 10f, 0f));
		try
		{
			parent.GetComponent<BoxCollider>().size = new Vector3(2f, 1f, 1f);
			GameObject box = new GameObject("Child");
			box.transform.SetParent(parent.transform, false);
			box.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 1f);
			BubbleAttractor child = box.AddComponent<BubbleAttractor>();
			// The child attractor is added after the parent was enabled; toggling the parent makes
			// its enable run again with the child in place.
			parent.enabled = false;
			parent.enabled = true;
			GameFixture.Frames(3);
			// The parent box is 2 by 1 by 1, giving a volume of 2, and the child is 1 cubed,
			// giving 1; the parent's volume also has to reach the child's thread data.
			Assert.Equal(2f, parent.Volume(), 3);
			Assert.Equal(1f, parent.ChildVolume(), 3);
			Assert.Equal(1f, parent.ChildVolume(0), 3);
			Assert.Equal(2f, child.ParentVolume(), 3);
			Assert.Equal(2f, BubbleManager.GetThreadData(child).m_ParentVolume, 3);
			Assert.True(parent.ChildBubbleVolume() > 0f);
		}
		finally
		{
			Clean(world, new List<Bubble>());
		}
	}

	[Fact]
	public void BroadphasePairsOnlyOverlappingExtents()
	{
		SingleAxisBroadphase bp = new SingleAxisBroadphase(8);
		bp.Clear();
		bp.AddElement(0f, 10f, 0);
		bp.AddElement(1f, 5f, 1);
		bp.AddElement(2f, 3f, 2);
		bp.AddElement(6f, 7f, 3);
		// Terminate is called after the last AddElement and before any GetPair.
		bp.Terminate();
		List<string> pairs = new List<string>();
		SingleAxisBroadphase.BPpair pair = new SingleAxisBroadphase.BPpair();
		while (bp.GetPair(ref pair))
			pairs.Add(pair.m_Object1ID + "-" + pair.m_Object2ID);
		// The extents are 0 [0,10], 1 [1,5], 2 [2,3] and 3 [6,7]; 3 starts after 1 and 2 have
		// ended, so it pairs only with 0. Each pair puts the later element first, and 2 meets 1
		// before 0.
		Assert.Equal(new[] { "1-0", "2-1", "2-0", "3-0" }, pairs);
	}

	[Fact]
	public void ThreadManagerRunsEveryIndexOnItsWorkersAndStopsThemOnDisable()
	{
		GameObject go = new GameObject("Threads");
		ThreadManager tm = go.AddComponent<ThreadManager>();
		tm.m_RunOnThread = true;
		int[] hits = new int[50];
		bool finalized = false;
		// Workers run concurrently, so each hit is counted with Interlocked; the asserts right
		// after the call expect Process to return only once all 50 indices and the finalizer have
		// run.
		tm.Process((i, t) => System.Threading.Interlocked.Increment(ref hits[i]), hits.Length, () => finalized = true);
		Assert.All(hits, h => Assert.Equal(1, h));
		Assert.True(finalized);
		// The worker threads are private and are read by reflection so the test can check them
		// after the component is gone.
		System.Threading.Thread[] threads = (System.Threading.Thread[])typeof(ThreadManager)
			.GetField("m_Threads", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(tm);
		Assert.All(threads, th => Assert.True(th.IsBackground));
		Object.DestroyImmediate(go);
		// Destroying the component must stop every worker; each thread has one second to end.
		Assert.All(threads, th => Assert.True(th.Join(1000)));
	}

	/// <summary>
	/// An avatar (its own messages off) with one form active on it, under a bubble world.
	/// </summary>
	static Avatar Rig(out TransformDefinition form, GameObject baseSet = null)
	{
		GameObject world = World(false, out BubbleAttractor att, new Vector3(0f, 50f, 0f));
		GameObject root = new GameObject("TestAvatar");
		root.transform.SetParent(world.transform, false);
		Avatar avatar = root.AddComponent<Avatar>();
		// The form's base set is set before ActiveTransform, so it is in place when the avatar
		// switches to the form.
		avatar.enabled = false;
		GameObject f = new GameObject("Form");
		f.transform.SetParent(root.transform, false);
		form = f.AddComponent<TransformDefinition>();
		form.m_BaseAttractorSetPrefab = baseSet;
		avatar.ActiveTransform = form;
		return avatar;
	}

	static GameObject SetPrefab(string name, float focus)
	{
		GameObject set = Program.Prefab(name);
		// Each set carries a distinct focus radius, so the tests tell which set is active by
		// reading m_FocusRadius.
		set.AddComponent<AttractorSet>().m_FocusRadius = focus;
		return set;
	}

	[Fact]
	public void ExplodeReleasesItsChargeIntoTheBubbles()
	{
		Avatar avatar = Rig(out TransformDefinition form);
		GameObject set = new GameObject("Set");
		set.transform.SetParent(form.transform, false);
		set.AddComponent<AttractorSet>();
		Explode explode = form.gameObject.AddComponent<Explode>();
		explode.m_MaxStrength = 500f;
		List<Bubble> bubbles = new List<Bubble> { Spawn(new Vector3(1.5f, 0f, 0f)) };
		try
		{
			GameFixture.Frames(2);
			for (int i = 0; i < 10; ++i)
			{
				// Ten frames with the button held keep the ability charging and set the avatar's
				// Charging flag; releasing clears both in the same call.
				explode.UpdateAbility(true);
				GameFixture.Frames(1);
			}
			Assert.True(explode.IsCharging);
			Assert.True(avatar.State.Check(AvatarStateFlag.Charging));
			explode.UpdateAbility(false);
			Assert.False(explode.IsCharging);
			Assert.False(avatar.State.Check(AvatarStateFlag.Charging));
			// The next physics step takes the explosion in and works the push out, the one after
			// applies it; a 60 Hz frame holds at most one 50 Hz step, so count steps, not frames.
			float released = Time.fixedTime;
			GameFixture.Run(() => Time.fixedTime > released + 1.5f * Time.fixedDeltaTime, 4);
			// The bubble sits 1.5 units along +x from the avatar, so the released charge is
			// expected to push it in +x faster than 1.
			Assert.True(bubbles[0].Body.velocity.x > 1f, "velocity " + bubbles[0].Body.velocity);
		}
		finally
		{
			Clean(avatar.transform.parent.gameObject, bubbles);
		}
	}

	[Fact]
	public void DisablingRushOrSplitCancelsTheirCharge()
	{
		Avatar avatar = Rig(out TransformDefinition form);
		try
		{
			Charge[] charges = { form.gameObject.AddComponent<Rush>(), form.gameObject.AddComponent<Split>() };
			GameFixture.Frames(1);
			foreach (Charge charge in charges)
			{
				// Two held updates start the charge, and disabling the component is expected to
				// cancel it and clear the avatar's Charging flag.
				charge.UpdateAbility(true);
				charge.UpdateAbility(true);
				Assert.True(charge.IsCharging);
				charge.enabled = false;
				Assert.False(charge.IsCharging);
				Assert.False(avatar.State.Check(AvatarStateFlag.Charging));
			}
		}
		finally
		{
			Object.DestroyImmediate(avatar.transform.parent.gameObject);
		}
	}

	[Fact]
	public void RushSpeedScalesWithTheChargeReachedAtRelease()
	{
		Avatar avatar = Rig(out TransformDefinition form, SetPrefab("RushSet", 1f));
		Rush rush = form.gameObject.AddComponent<Rush>();
		rush.m_MaxStrength = 4f;
		try
		{
			GameFixture.Frames(1);
			float speed = avatar.ActiveAttractors.GetCurrentMaxSpeed();
			for (int i = 0; i < 4; ++i)
				rush.UpdateAbility(true);
			float ratio = rush.ChargeRatio;
			// Four held updates must leave the charge partial, with a ratio strictly between the
			// ends.
			Assert.InRange(ratio, 0.1f, 0.9f);
			rush.UpdateAbility(false);
			// Release scales the max speed by a factor lerped from 2 to 4: with a ratio of 0.5 and
			// a speed of 10, the factor is 3 and the new max speed 30.
			Assert.Equal(speed * Mathf.Lerp(2f, 4f, ratio), avatar.ActiveAttractors.GetCurrentMaxSpeed(), 3);
		}
		finally
		{
			Object.DestroyImmediate(avatar.transform.parent.gameObject);
		}
	}

	[Fact]
	public void ClearedFormStillPopsBackToItsBaseSet()
	{
		Avatar avatar = Rig(out TransformDefinition form, SetPrefab("BaseSet", 7f));
		try
		{
			GameFixture.Frames(1);
			Assert.Equal(7f, avatar.ActiveAttractors.m_FocusRadius);
			form.PushAttractorSet(SetPrefab("OtherSet", 2f));
			// Clearing the stack after a push must still leave the base set underneath, so the
			// later pop lands on radius 7 and not on the cleared set's 2.
			form.ClearAttractorSets();
			GameObject bubbleSet = SetPrefab("BubbleSet", 3f);
			form.PushAttractorSet(bubbleSet);
			Assert.Equal(3f, avatar.ActiveAttractors.m_FocusRadius);
			Assert.True(form.PopAttractorSet(bubbleSet));
			Assert.Equal(7f, avatar.ActiveAttractors.m_FocusRadius);
		}
		finally
		{
			Object.DestroyImmediate(avatar.transform.parent.gameObject);
		}
	}

	[Fact]
	public void DanceSwitchesSetWhenSeveralBeatsPassInOneFrame()
	{
		Avatar avatar = Rig(out TransformDefinition form);
		try
		{
			Dance dance = form.gameObject.AddComponent<Dance>();
			dance.m_AttractorSets = new List<GameObject> { SetPrefab("DanceSet", 5f) };
			dance.m_SetTimings = new List<int> { 4 };
			dance.m_DefaultSetTiming = 1;
			GameFixture.Frames(1);
			System.Reflection.MethodInfo onBeat = typeof(Dance).GetMethod("OnBeat", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			// OnBeat is private, so two beats are invoked by reflection before the one update that
			// has to act on both.
			onBeat.Invoke(dance, null);
			onBeat.Invoke(dance, null);
			dance.UpdateAbility(false);
			Assert.Equal(5f, avatar.ActiveAttractors.m_FocusRadius);
		}
		finally
		{
			Object.DestroyImmediate(avatar.transform.parent.gameObject);
		}
	}

	[Fact]
	public void ForwardInterpolatorGivesItsTurnRateInRadiansPerSecond()
	{
		interpolator forward = new interpolator();
		forward.SetValue(new Vector3(0f, 0f, 1f));
		forward.SetTarget(new Vector3(1f, 0f, 0f));
		forward.Update(0.02f);
		// Acos gives the angle turned in radians between the old forward and the new one; the
		// reported angular velocity must match it over the 0.02 second step, so 0.1 radians would
		// give 5.
		float angle = Mathf.Acos(Vector3.Dot(new Vector3(0f, 0f, 1f), forward.Value));
		Assert.Equal(angle / 0.02f, forward.AngularVelocity.magnitude, 2);
	}
}
