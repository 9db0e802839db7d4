/*
 * Runs bubble-related game scripts through short simulated stretches and checks their visible
 * effects. The scripts covered are gobbling and growth, sinks and tallies, pickups, splitting,
 * shaken spawners, mines and blast debris. Each test first calls World, which boots the fixture
 * and builds a root holding a ThreadManager and a BubbleManager. Its objects then go under that
 * root through Child, so Dispose can remove them with one DestroyImmediate. Bubbles come from a
 * shared, lazily built prefab through the object pool. Scripts see them through Touch, which
 * forces trigger contact, steps frames and separates again.
 */
using System.Collections.Generic;
using Discord;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Gobblers, bubble sinks and counters, level pickups and props that act on bubbles.</summary>
public class BubbleScriptTests : System.IDisposable
{
	/// <summary>
	/// Built once and shared by every test in the class; Spawn passes it to ObjectPoolManager.Pop,
	/// so its collider, body and Bubble settings hold for every bubble these tests create.
	/// </summary>
	static GameObject s_Bubble;
	/// <summary>
	/// Root of the current test's objects, set by World and destroyed by Dispose; Child falls back
	/// to it when no parent is given, so World must run before any Child call.
	/// </summary>
	GameObject world;

	static GameObject BubblePrefab()
	{
		// Unity's overloaded == also reports a destroyed object as null, so a prefab destroyed
		// elsewhere is rebuilt here instead of being handed to the pool.
		if (s_Bubble == null)
		{
			s_Bubble = Program.Prefab("ScriptTestBubble");
			s_Bubble.AddComponent<SphereCollider>().radius = 0.5f;
			s_Bubble.AddComponent<Rigidbody>().useGravity = false;
			s_Bubble.AddComponent<Bubble>().m_SizeVariation = 0f;
		}
		return s_Bubble;
	}

	/// <summary>A bubble world (ThreadManager + BubbleManager) the test's objects go under.</summary>
	GameObject World()
	{
		GameFixture.Boot();
		world = new GameObject("ScriptWorld");
		// Worker threads are switched off so the bubble work is not handed to ThreadManager's
		// background threads while the test steps frames and reads the results.
		world.AddComponent<ThreadManager>().m_RunOnThread = false;
		world.AddComponent<BubbleManager>();
		return world;
	}

	public void Dispose()
	{
		// Spawn never parents bubbles to the world, so destroying the world leaves them alive;
		// those above a height of 40, where these tests place theirs, are killed here and lower
		// bubbles are left alone.
		foreach (Bubble b in Object.FindObjectsOfType<Bubble>())
			if (b.transform.position.y > 40f)
				b.KillNow();
		// Destroys every object built through Child in one call, including the Triggers and
		// components added to them.
		Object.DestroyImmediate(world);
	}

	GameObject Child(string name, Vector3 at, GameObject parent = null)
	{
		GameObject go = new GameObject(name);
		// worldPositionStays is false and the world position is set afterwards, so the at argument
		// is a world position whatever transform the parent has.
		go.transform.SetParent((parent ?? world).transform, false);
		go.transform.position = at;
		return go;
	}

	static SphereCollider Trigger(GameObject go)
	{
		SphereCollider c = go.AddComponent<SphereCollider>();
		c.isTrigger = true;
		return c;
	}

	static Bubble Spawn(Vector3 at, int genus = 0)
	{
		Bubble bubble = ObjectPoolManager.Pop(BubblePrefab(), at, Quaternion.identity).GetComponent<Bubble>();
		// A popped bubble is reset to no velocity and no gravity, so any motion seen later comes
		// from the scripts under test.
		bubble.Body.velocity = Vector3.zero;
		bubble.m_Gravity = Vector3.zero;
		bubble.m_Genus = genus;
		return bubble;
	}

	/// <summary>Touches, steps until the messages came through (a fixed step), separates.</summary>
	static void Touch(Collider a, Collider b)
	{
		Physics.Touch(a, b);
		GameFixture.Frames(2);
		// Separating after the frames lets the exit side reach the scripts, so a later Touch
		// between the same pair starts again from no contact.
		Physics.Separate(a, b);
		GameFixture.Frames(2);
	}

	[Fact]
	public void GobblerChasesEatsGrowsSpeedsUpAndSpillsItsBubblesWhenKilled()
	{
		World();
		GameObject gobbler = Child("Gobbler", new Vector3(0f, 100f, 0f));
		gobbler.tag = "Gobbler";
		SphereCollider mouth = Trigger(gobbler);
		gobbler.AddComponent<BubbleSink>();
		Stomach stomach = gobbler.AddComponent<Stomach>();
		stomach.m_BubblePrefab = BubblePrefab();
		gobbler.AddComponent<AIExtBigByEating>().m_ScaleByFoodCount = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 3f));
		CameraFocus focus = gobbler.AddComponent<CameraFocus>();
		AIStateChaseAndEatBubbles chase = gobbler.AddComponent<AIStateChaseAndEatBubbles>();
		gobbler.AddComponent<AIExtSpeedUpOnEatBubbles>();
		AISplatterOnDeath splatter = gobbler.AddComponent<AISplatterOnDeath>();
		GameObject remains = splatter.m_MoveIntoSceneOnDeath = Child("Remains", gobbler.transform.position, gobbler);
		GameObject splat = splatter.m_SplatterTrigger = Child("Splat", gobbler.transform.position, remains);
		splat.SetActive(false);
		Bubble food = Spawn(new Vector3(10f, 100f, 0f));

		// The food sits 10 units along x, so the gobbler's travel over these frames, expected
		// between 1.2 and 1.6, bounds its chase speed before it has eaten anything.
		GameFixture.Frames(10);
		Assert.InRange(gobbler.transform.position.x, 1.2f, 1.6f);
		Touch(mouth, food.GetComponent<Collider>());
		// Eating returns the food's object to an inactive state and puts one entry in the stomach.
		Assert.False(food.gameObject.activeSelf);
		Assert.Equal(1, stomach.Count);
		GameFixture.Frames(30);
		// 1 bubble eaten: 5 + 10/120, plus a boost that has fallen from 4 to about 2.
		Assert.InRange(chase.m_Speed, 6.5f, 7.5f);
		float scale = gobbler.transform.localScale.x;
		Assert.InRange(scale, 1.5f, 2.9f);
		// The camera focus radius is expected to track half the grown scale; a scale of 2 gives a
		// radius of 1, to three decimal places.
		Assert.Equal(0.5f * scale, focus.m_radius, 3);

		GameObject zone = Child("KillZone", new Vector3(0f, 100f, 0f));
		zone.AddComponent<GobblerKillZone>();
		Touch(Trigger(zone), mouth);
		// Unity's overloaded == makes a destroyed gobbler compare equal to null; the stomach
		// component can still be read afterwards as a plain C# object.
		Assert.True(gobbler == null);
		Assert.Null(remains.transform.parent);
		Assert.True(splat.activeSelf);
		Assert.Equal(0, stomach.Count);
		// The spilled bubble is found by position: it has no m_SpawnedBy and lies within one unit
		// of the remains, which stay where the gobbler died.
		Assert.Contains(Object.FindObjectsOfType<Bubble>(), b => b.m_SpawnedBy == null && (b.transform.position - remains.transform.position).magnitude < 1f);
	}

	[Fact]
	public void ChaserSpeedsUpWithAge()
	{
		World();
		AIStateChaseAndEatBubbles eater = Child("Eater", new Vector3(0f, 300f, 0f)).AddComponent<AIStateChaseAndEatBubbles>();
		eater.gameObject.AddComponent<AIExtSpeedUpOverTime>().m_SpeedOverChaseTime = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 11f));
		// Thirty frames is half a second at the fixture's 60 Hz, and the curve runs from 1 to 11,
		// so the speed is expected between 5.5 and 6.1 at that age.
		GameFixture.Frames(30);
		Assert.InRange(eater.m_Speed, 5.5f, 6.1f);
	}

	[Fact]
	public void AttractionChangesReachTheirGenusByOwnership()
	{
		World();
		Bubble owned = Spawn(new Vector3(0f, 100f, 0f), 1), free = Spawn(new Vector3(3f, 100f, 0f), 1), other = Spawn(new Vector3(6f, 100f, 0f));
		// Two frames let the new bubbles start before their ownership is set; no frame runs after
		// that, so the values read come only from the disable and enable below.
		GameFixture.Frames(2);
		owned.m_Owned = true;
		free.m_Owned = other.m_Owned = false;
		ModifyBubbleAttraction modify = world.AddComponent<ModifyBubbleAttraction>();
		modify.m_OnEnabled = new ModifyBubbleAttraction.Config { m_Attraction = 3f, m_AffectsOwned = true };
		modify.m_OnDisabled = new ModifyBubbleAttraction.Config { m_Attraction = 0.5f, m_AffectsDisowned = true };
		// Disabling applies the OnDisabled config to disowned genus-1 bubbles, giving free 0.5;
		// enabling then applies OnEnabled to owned ones, giving owned 3; the genus-0 bubble keeps
		// 1.
		modify.enabled = false;
		modify.enabled = true;
		Assert.Equal(3f, owned.m_Attraction);
		Assert.Equal(0.5f, free.m_Attraction);
		Assert.Equal(1f, other.m_Attraction);
	}

	[Fact]
	public void HolderTakesOnlyItsGenusFromWhatItCollects()
	{
		World();
		GameObject holderGo = Child("Holder", new Vector3(0f, 100f, 0f));
		SphereCollider area = Trigger(holderGo);
		BubbleHolder holder = holderGo.AddComponent<BubbleHolder>();
		holderGo.AddComponent<BubbleHolderAttractor>().m_Genus = 1;
		holderGo.AddComponent<OnTriggerCollector>();
		Bubble wrong = Spawn(new Vector3(0.5f, 100f, 0f)), right = Spawn(new Vector3(-0.5f, 100f, 0f), 1);
		GameFixture.Frames(1);
		// The genus-0 bubble is touched first and must be refused, which proves the genus-1 bubble
		// is not taken just because it arrives second.
		Touch(area, wrong.GetComponent<Collider>());
		Assert.Null(holder.HeldBubble);
		Touch(area, right.GetComponent<Collider>());
		Assert.Same(right, holder.HeldBubble);
		Assert.False(right.enabled);
	}

	[Fact]
	public void CounterSinksBubblesIntoTheSceneTally()
	{
		World();
		GameObject tallyGo = Child("Tally", Vector3.zero);
		Text text = tallyGo.AddComponent<Text>();
		// The tally starts at 10, so one bubble drained by the counter should print 9.
		tallyGo.AddComponent<BubblesInScene>().BubblesInSceneNow = 10;
		GameObject counterGo = Child("Counter", new Vector3(0f, 100f, 0f));
		SphereCollider drain = Trigger(counterGo);
		counterGo.AddComponent<BubbleCounter>().m_BubblesInSceneObject = tallyGo;
		Bubble bubble = Spawn(new Vector3(0f, 100f, 0f));
		GameFixture.Frames(1);
		Touch(drain, bubble.GetComponent<Collider>());
		Assert.False(bubble.gameObject.activeSelf);
		Assert.Equal("Bubbles In Scene: 9", text.text);
	}

	[Fact]
	public void CountDisplayShowsNoBubblesForACountBelowOne()
	{
		World();
		GameObject ui = Child("CountUI", Vector3.zero);
		Text text = ui.AddComponent<Text>();
		ui.AddComponent<TutorialText>();
		GameObject man = Child("AttractorMan", Vector3.zero);
		Scaler scaler = man.AddComponent<Scaler>();
		// The Scaler is disabled and its m_BubbleCount is written directly by the test, which
		// drives the display.
		scaler.enabled = false;
		BubbleCountManager display = world.AddComponent<BubbleCountManager>();
		display.BubbleCountUI = ui;
		display.AttractorMan = man;
		scaler.m_BubbleCount = 7;
		GameFixture.Frames(2);
		Assert.Equal("BUBBLES: 7", text.text);
		// Any count below one is expected to show the no-bubbles message instead of a number; here
		// -2 stands for such a count.
		scaler.m_BubbleCount = -2;
		GameFixture.Frames(1);
		Assert.Equal("YOU'VE GOT NO BUBBLES!", text.text);
	}

	[Fact]
	public void PlayerPicksUpGoldenBubbleAndSplitterDoublesTheBubbles()
	{
		World();
		GameObject player = Child("ScriptPlayer", new Vector3(0f, 100f, 0f));
		SphereCollider body = player.AddComponent<SphereCollider>();
		SphereCollider stranger = Child("Stranger", Vector3.zero).AddComponent<SphereCollider>();
		GameObject container = Child("Container", new Vector3(0f, 100f, 0f));
		SphereCollider gold = Trigger(Child("Golden", new Vector3(0f, 100f, 0f), container));
		gold.gameObject.AddComponent<GoldenBubble>().container = container;
		GameFixture.Frames(1);
		// The untagged collider touches the pickup first and leaves the container active, so the
		// later pickup comes from the Player tag alone.
		Touch(gold, stranger);
		Assert.True(container.activeSelf);
		player.tag = "Player";
		Touch(gold, body);
		Assert.False(container.activeSelf);

		Scaler scaler = Child("AttractorMan", Vector3.zero).AddComponent<Scaler>();
		scaler.enabled = false;
		GameObject spawnerGo = Child("SplitSpawner", new Vector3(0f, 120f, 0f));
		BubbleSpawner spawner = spawnerGo.AddComponent<BubbleSpawner>();
		spawner.m_BubblePrefab = BubblePrefab();
		GameObject splitterGo = Child("Splitter", new Vector3(0f, 100f, 0f));
		SphereCollider split = Trigger(splitterGo);
		Splitter splitter = splitterGo.AddComponent<Splitter>();
		splitter.m_AttractorMan = scaler.gameObject;
		splitter.m_SplitterSpawner = spawnerGo;
		GameObject shell = splitter.m_Body = Child("Shell", Vector3.zero, splitterGo);
		GameFixture.Frames(1);
		// One frame after start the split spawner is expected to be inactive until a split asks
		// for it.
		Assert.False(spawnerGo.activeSelf);
		scaler.m_BubbleCount = 3;
		// With 3 bubbles held, a split doubles the cap to 6, turns the spawner on, hides the shell
		// and disables the splitter's own trigger so it fires only once.
		Touch(split, body);
		Assert.Equal(6, spawner.m_MaxSpawnCount);
		Assert.True(spawnerGo.activeSelf);
		Assert.False(shell.activeSelf);
		Assert.False(split.enabled);
		// Once the count reaches the doubled cap of 6, the spawner is expected to switch itself
		// off again.
		scaler.m_BubbleCount = 6;
		GameFixture.Frames(1);
		Assert.False(spawnerGo.activeSelf);
	}

	[Fact]
	public void ShakenTreeDropsItsFruitOnce()
	{
		World();
		GameObject tree = Child("Tree", new Vector3(0f, 100f, 0f));
		Rigidbody rb = tree.AddComponent<Rigidbody>();
		rb.useGravity = false;
		BubbleSpawner spawner = tree.AddComponent<BubbleSpawner>();
		spawner.m_BubblePrefab = BubblePrefab();
		spawner.m_ContinuousSpawn = false;
		SpawnBubbleWhenMoving shake = tree.AddComponent<SpawnBubbleWhenMoving>();
		shake.m_rb = rb;
		shake.m_MaxFruit = 3;
		shake.m_FakeFruit = Child("Fake", Vector3.zero, tree);
		shake.m_MoreFakeFruit = Child("MoreFake", Vector3.zero, tree);
		GameFixture.Frames(1);
		Assert.False(spawner.enabled);
		// Pure vertical motion at 5 units per second is expected to shake nothing loose.
		rb.velocity = new Vector3(0f, 5f, 0f);
		GameFixture.Frames(3);
		Assert.Equal(0, spawner.CurrentSpawnCount);
		// Sideways motion of (1.5, 0, 1.5), about 2.1 units per second, is expected to drop all
		// three fruit at once, hide the fake fruit and turn the shaker off.
		rb.velocity = new Vector3(1.5f, 0f, 1.5f);
		GameFixture.Frames(3);
		Assert.Equal(3, spawner.CurrentSpawnCount);
		Assert.False(shake.m_FakeFruit.activeSelf || shake.enabled);
		rb.velocity = Vector3.zero;
	}

	[Fact]
	public void MineBlinksBlastsTheBubblesAwayAndHides()
	{
		World();
		// Both mine tests need an object tagged Player, and one is made only if no earlier test
		// left one behind.
		if (GameObject.FindWithTag("Player") == null)
			Child("MinePlayer", Vector3.zero).tag = "Player";
		GameObject mineGo = Child("Mine", new Vector3(0f, 100f, 0f));
		SphereCollider fuse = Trigger(mineGo);
		MeshRenderer look = mineGo.AddComponent<MeshRenderer>();
		Mine mine = mineGo.AddComponent<Mine>();
		mine.m_Delay = 5;
		mine.m_ExplosionStrength = 50f;
		Material dark = new Material((Shader)null), lit = new Material((Shader)null);
		mine.m_ExplodeMaterials = new[] { dark, lit };
		Bubble bubble = Spawn(new Vector3(1.5f, 100f, 0f));
		// Contact is held through the blinking and only then released, so the mine keeps its fuse
		// lit until it blows.
		Physics.Touch(fuse, bubble.GetComponent<Collider>());
		GameFixture.Run(() => look.sharedMaterial == lit, 3);
		Physics.Separate(fuse, bubble.GetComponent<Collider>());
		Assert.Same(lit, look.sharedMaterial);
		GameFixture.Run(() => !fuse.enabled, 10);
		Assert.False(fuse.enabled);
		GameFixture.Frames(3);
		// The bubble sits 1.5 units along +x from the mine, so the blast is expected to push it in
		// +x.
		Assert.True(bubble.Body.velocity.x > 0.5f, "velocity " + bubble.Body.velocity);
		GameFixture.Frames(12);
		Assert.True(mineGo.transform.localScale.x < 0.01f);
		float moved = (mineGo.transform.position - new Vector3(0f, 100f, 0f)).magnitude;
		// After the blast the mine is expected to shrink to almost nothing and drift between 4 and
		// 10 units from where it was placed.
		Assert.InRange(moved, 4f, 10f);
	}

	[Fact]
	public void StunsOfTwoMinesEndWithThePlayersOwnAcceleration()
	{
		World();
		if (GameObject.FindWithTag("Player") == null)
			Child("MinePlayer", Vector3.zero).tag = "Player";
		Mine[] mines = new Mine[2];
		for (int i = 0; i < 2; i++)
		{
			GameObject go = Child("StunMine", new Vector3(20f * i, 200f, 0f));
			Trigger(go);
			mines[i] = go.AddComponent<Mine>();
			mines[i].StunOnHit = true;
			mines[i].StunnedAccelleration = 1f;
			// Mine 0 goes off at once and mine 1 thirty frames later, so the second stun begins
			// while the first still holds the player's acceleration at 1.
			mines[i].m_Delay = 30 * i;
		}
		// mines[0].m_Player is read straight after AddComponent and the test adds the
		// ControllerBehaviour when that object has none.
		ControllerBehaviour body = mines[0].m_Player.GetComponent<ControllerBehaviour>() ?? mines[0].m_Player.AddComponent<ControllerBehaviour>();
		float own = body.m_MaxAcceleration;
		foreach (Mine mine in mines)
			mine.SendMessage("OnTriggerEnter");
		// The second blast comes half a second into the first stun.
		Assert.True(GameFixture.Run(() => body.m_MaxAcceleration == 1f, 20));
		GameFixture.Frames(300);
		// After both stuns have run out, the acceleration must be back at the value read before
		// any blast, not at the stunned value of 1.
		Assert.Equal(own, body.m_MaxAcceleration);
	}

	[Fact]
	public void BlastFlingsItsPiecesThatStickToTheGround()
	{
		World();
		GameObject ground = Child("Ground", new Vector3(0f, 50f, 0f));
		ground.layer = LayerMask.NameToLayer("Terrain");
		// The ground box is centred at y 50 and is 1 unit tall, so its top face is at 50.5, the
		// height the piece is expected to settle on.
		ground.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
		GameObject blast = Child("Blast", new Vector3(0f, 54f, 0f));
		blast.SetActive(false);
		GameObject piece = Child("Piece", new Vector3(1f, 53f, 0f));
		MeshRenderer look = piece.AddComponent<MeshRenderer>();
		BoxCollider pieceCollider = piece.AddComponent<BoxCollider>();
		ObjectBlastSplatter splatter = blast.AddComponent<ObjectBlastSplatter>();
		splatter.m_Objects = new List<GameObject> { piece };
		Material splash = splatter.m_MaterialChange = new Material((Shader)null);
		blast.SetActive(true);
		// Activating the blast is expected to turn the piece's collider off straight away.
		Assert.False(pieceCollider.enabled);
		Assert.True(GameFixture.Run(() => piece.transform.parent == ground.transform, 300));
		Assert.Same(splash, look.sharedMaterial);
		Assert.InRange(piece.transform.position.y, 50.4f, 50.6f);
		Vector3 landed = piece.transform.position;
		GameFixture.Frames(5);
		// Five more frames with no change show that the piece stays stuck where it landed.
		Assert.Equal(landed, piece.transform.position);
	}
}
