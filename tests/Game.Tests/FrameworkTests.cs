/*
 * Exercises single framework pieces one at a time: input filter blocking and exclusive filters,
 * counted string sets copied by Instantiate, trigger collection, returning pooled objects at level
 * cleanup, worker-thread jobs, token reading, building nested prefabs, section lookup and typed
 * console commands. Most tests boot the shared fixture, build throwaway objects, assert, and
 * destroy those objects at the end or in a finally block. Global state the tests touch, such as
 * filters, console output and the current language, is restored afterwards so other tests are not
 * affected.
 */
using System.Collections.Generic;
using Discord;
using UnityEngine;
using Xunit;

public class FrameworkTests
{
	/// <summary>
	/// Records whether the input system currently has this map enabled, by overriding the enable
	/// and disable hooks while still calling the base versions.
	/// </summary>
	class FilterMap : InputMap
	{
		public bool m_Active;
		public override void OnInputEnable() { base.OnInputEnable(); m_Active = true; }
		public override void OnInputDisable() { base.OnInputDisable(); m_Active = false; }
	}

	/// <summary>
	/// The map is built inactive so its filter and global flag are set before it activates; its
	/// definition list is empty, so only enabling is observed.
	/// </summary>
	static FilterMap GlobalMap(string filter)
	{
		GameObject go = new GameObject("Map " + filter);
		go.SetActive(false);
		FilterMap map = go.AddComponent<FilterMap>();
		map.m_Definitions = new List<InputMapDefinition>();
		map.m_GlobalInput = true;
		map.m_ActivationFilter = filter;
		go.SetActive(true);
		return map;
	}

	[Fact]
	public void InputFilterBlocksAsASetAndAnExclusiveFilterOverridesTheBlocks()
	{
		GameFixture.Boot();
		FilterMap move = GlobalMap("fwMove"), anim = GlobalMap("fwAnim");
		try
		{
			// One frame lets both maps become active before any filter changes.
			GameFixture.Frames(1);
			Assert.True(move.m_Active && anim.m_Active);
			// Two holders block the same name: it is held once, and one unblock frees it.
			InputSystem.Filter.BlockFilter("fwMove");
			// The second block of the same name is held once, as the single unblock below shows.
			InputSystem.Filter.BlockFilter("fwMove");
			Assert.False(move.m_Active);
			Assert.True(anim.m_Active);
			InputSystem.Filter.UnblockFilter("fwMove");
			Assert.True(move.m_Active);
			// As the radial menu does: only the listed group stays live, blocks or not.
			InputSystem.Filter.BlockFilter("fwAnim");
			InputSystem.Filter.AddExclusiveFilter("fwAnim");
			Assert.Equal((false, true), (move.m_Active, anim.m_Active));
			// While the exclusive filter is on, the empty filter does not count as active.
			Assert.False(InputSystem.Filter.IsActiveFilter(""));
			// A set passes if any of its names is the exclusive one; the space after the comma
			// does not matter.
			Assert.True(InputSystem.Filter.IsActiveFilter(new StringSet("x, fwAnim")));
			InputSystem.Filter.RemoveExclusiveFilter("fwAnim");
			// Removing the exclusive filter frees fwMove, but the fwAnim block from earlier still
			// holds, so the two flags swap.
			Assert.Equal((true, false), (move.m_Active, anim.m_Active));
			Assert.False(InputSystem.Filter.IsActiveFilter(new StringSet("x,fwAnim")));
		}
		finally
		{
			// Removes the exclusive filter and both blocks whatever point the test reached, then
			// destroys the maps.
			InputSystem.Filter.RemoveExclusiveFilter("fwAnim");
			InputSystem.Filter.UnblockFilter(new StringSet("fwMove,fwAnim"));
			Object.DestroyImmediate(move.gameObject);
			Object.DestroyImmediate(anim.gameObject);
		}
	}

	[Fact]
	public void IndexedSetCountsSurviveInstantiate()
	{
		GameFixture.Boot();
		GameObject go = new GameObject("Focus");
		// The object stays inactive and Instantiate copies that, so neither CameraFocus is enabled
		// during the test.
		go.SetActive(false);
		CameraFocus focus = go.AddComponent<CameraFocus>();
		// Adding "low" twice counts it twice; the list keeps both in the order they were added.
		focus.AddStateFlag("low");
		focus.AddStateFlag("low");
		focus.AddStateFlag("wide");
		GameObject copy = Object.Instantiate(go);
		StringIndexedSet flags = copy.GetComponent<CameraFocus>().m_StateFlags;
		Assert.Equal(new[] { "low", "low", "wide" }, flags.List.ToArray());
		Assert.True(flags.Contains("wide"));
		Assert.Equal(2, flags.ObjectCount("low"));
		// Remove takes away one "low" and leaves the other; RemoveAll then takes away the rest, so
		// only "wide" is left.
		Assert.True(flags.Remove("low") && flags.Contains("low"));
		Assert.True(flags.RemoveAll("low"));
		Assert.False(flags.Contains("low"));
		Assert.Equal(new[] { "wide" }, flags.List.ToArray());
		Object.DestroyImmediate(go);
		Object.DestroyImmediate(copy);
	}

	/// <summary>
	/// Sits on the collector's object and records each notification in the order it arrives.
	/// </summary>
	class CollectLog : MonoBehaviour
	{
		public List<string> m_Log = new List<string>();
		void OnCollectionChanged() { m_Log.Add("changed"); }
		void OnCollect(GameObject obj) { m_Log.Add("collect " + obj.name); }
		void OnSquander(GameObject obj) { m_Log.Add("squander " + obj.name); }
	}

	/// <summary>
	/// Builds a trigger sphere at the given position; every body in the test shares one point.
	/// </summary>
	static GameObject Body(string name, Vector3 at)
	{
		GameObject go = new GameObject(name);
		go.transform.position = at;
		go.AddComponent<SphereCollider>().isTrigger = true;
		return go;
	}

	[Fact]
	public void TriggerCollectorCollectsByComponentAndLetsGoOfADisabledObject()
	{
		GameFixture.Boot();
		GameObject zone = Body("Zone", new Vector3(0, -400, 0));
		// Makes the zone a kinematic rigidbody.
		zone.AddComponent<Rigidbody>().isKinematic = true;
		OnTriggerCollector collector = zone.AddComponent<OnTriggerCollector>();
		// Only objects that have a BoxCollider are collected, so Plain is touched but never
		// collected.
		collector.m_ComponentsToCollect.Add("BoxCollider");
		CollectLog log = zone.AddComponent<CollectLog>();
		GameObject box = Body("Box", new Vector3(0, -400, 0));
		box.AddComponent<BoxCollider>();
		GameObject plain = Body("Plain", new Vector3(0, -400, 0));
		try
		{
			Physics.Touch(zone.GetComponent<SphereCollider>(), box.GetComponent<SphereCollider>());
			Physics.Touch(zone.GetComponent<SphereCollider>(), plain.GetComponent<SphereCollider>());
			GameFixture.Frames(3);
			// "changed" is logged before "collect Box", and Plain produces no entry.
			Assert.Equal(new[] { "changed", "collect Box" }, log.m_Log.ToArray());
			Assert.Equal(1, collector.Collection.Count);
			// The collected object is given an OnTriggerCollected component.
			Assert.NotNull(box.GetComponent<OnTriggerCollected>());
			// A collected object that goes away is squandered by every collector holding it.
			box.SetActive(false);
			Assert.Equal(new[] { "changed", "collect Box", "changed", "squander Box" }, log.m_Log.ToArray());
			Assert.Equal(0, collector.Collection.Count);
			// With a null tag list the check passes; a Player list fails for the untagged Plain.
			Assert.True(ObjectUtils.CompareTags(plain, null, true));
			Assert.False(ObjectUtils.CompareTags(plain, new[] { "Player" }, true));
		}
		finally
		{
			Object.DestroyImmediate(zone);
			Object.DestroyImmediate(box);
			Object.DestroyImmediate(plain);
		}
	}

	[Fact]
	public void LevelCleanupReturnsPoppedObjectsToTheirPool()
	{
		GameFixture.Boot();
		GameObject prefab = Program.Prefab("FwPooled");
		GameObject a = ObjectPoolManager.Pop(prefab, Vector3.zero, Quaternion.identity);
		GameObject b = ObjectPoolManager.Pop(prefab, new Vector3(1, 1, 1), Quaternion.identity);
		// Both pops of the same prefab are marked with the same pool.
		Assert.Same(a.GetComponent<ObjectPoolMarker>().m_ObjectPool, b.GetComponent<ObjectPoolMarker>().m_ObjectPool);
		// Level cleanup deactivates every popped object, and the next Pop reuses one of them
		// rather than making a new one.
		BubblesGame.BubblesInstance.CleanupLevel();
		Assert.False(a.activeSelf || b.activeSelf);
		GameObject again = ObjectPoolManager.Pop(prefab, Vector3.zero, Quaternion.identity);
		Assert.True(again == a || again == b);
		Assert.True(again.activeSelf);
		// A single object can also go back to its pool on its own, and is deactivated when it
		// does.
		again.GetComponent<ObjectPoolMarker>().ReturnToPool();
		Assert.False(again.activeSelf);
	}

	class JobOwner : MonoBehaviour { }

	[Fact]
	public void RepeatingThreadJobsRunUntilCompleteOrTheirOwnerIsRemoved()
	{
		GameFixture.Boot();
		GameObject go = new GameObject("JobOwner");
		JobOwner owner = go.AddComponent<JobOwner>(), other = new GameObject("Other").AddComponent<JobOwner>();
		// One frame passes before any jobs are queued.
		GameFixture.Frames(1);
		int ticks = 0, finite = 0, mainCalls = 0;
		Object seen = null;
		// A job that never completes runs again and again; it stores its context (go) and counts
		// its runs with Interlocked because it runs on worker threads.
		ThreadHandler.CallOnThread(job =>
		{
			seen = job.Context;
			System.Threading.Interlocked.Increment(ref ticks);
		}, owner, go);
		ThreadHandler.CallOnThread(job =>
		{
			// On its third run this job queues one call for the main thread and completes, so
			// finite stops at 3 and mainCalls at 1.
			job.Sleep(1f); // waits in the handler's queue between runs
			if (++finite == 3)
			{
				job.CallOnMainThread(() => ++mainCalls);
				job.Complete();
			}
		}, other);
		// Each poll sleeps 1 ms to give the workers time; ticks reaching 5 shows the job ran many
		// times.
		System.Func<bool> wait = () => { System.Threading.Thread.Sleep(1); return ticks >= 5 && finite >= 3 && mainCalls == 1; };
		Assert.True(GameFixture.Run(wait, 3000));
		Assert.Same(go, seen);
		// The first Run lets any run already in progress finish before the snapshot; the second
		// Run then shows the count no longer changes.
		ThreadHandler.RemoveThreadCalls(owner);
		GameFixture.Run(() => { System.Threading.Thread.Sleep(5); return false; }, 20);
		int stopped = ticks;
		GameFixture.Run(() => { System.Threading.Thread.Sleep(5); return false; }, 20);
		Assert.Equal(stopped, ticks);
		// The completed job ran exactly three times and made exactly one main-thread call.
		Assert.Equal((3, 1), (finite, mainCalls));
		Object.DestroyImmediate(go);
		Object.DestroyImmediate(other.gameObject);
	}

	[Fact]
	public void AThrowingThreadJobLeavesTheJobsAfterItRunning()
	{
		GameFixture.Boot();
		JobOwner owner = new GameObject("Thrower").AddComponent<JobOwner>();
		GameFixture.Frames(1);
		int done = 0;
		// Two throwers a worker, so the next job lands behind one whichever worker takes it.
		for (int i = 0; i < 2 * Singleton<ThreadHandler>.Instance.m_WorkerCount; i++)
			ThreadHandler.CallOnThread(job => throw new System.InvalidOperationException("thrower"), owner);
		// One single-run job queued behind all the throwers; done reaching 1 within 500 shows a
		// throwing job does not stop the jobs queued after it.
		ThreadHandler.CallOnceOnThread(job => System.Threading.Interlocked.Increment(ref done), owner);
		Assert.True(GameFixture.Run(() => { System.Threading.Thread.Sleep(1); return done == 1; }, 500));
		Object.DestroyImmediate(owner.gameObject);
	}

	[Fact]
	public void TokenReaderReadsAWordListAndTheConnectAnswer()
	{
		TokenReader words = new TokenReader();
		// Line comments and block comments are skipped, so only the four words remain.
		Assert.True(words.Load("apple banana\n// a comment\ncherry /* more */ date"));
		List<string> list = new List<string>();
		while (words.TokenRemaining())
			list.Add(words.Identifier());
		Assert.Equal(new[] { "apple", "banana", "cherry", "date" }, list.ToArray());
		// A list that holds a non-word stops at it, with an error.
		TokenReader broken = new TokenReader();
		// The 2 cannot be read as an identifier: Identifier returns an empty string, no more
		// tokens are reported, and the error is recorded.
		broken.Load("one 2 three");
		list.Clear();
		while (broken.TokenRemaining())
			list.Add(broken.Identifier());
		Assert.Equal(new[] { "one", "" }, list.ToArray());
		Assert.True(broken.HasErrors);
		// An array left open at the end stops there, with an error.
		TokenReader open = new TokenReader();
		open.Load("list : [ 1, 2");
		// The array is never closed, so reading its items runs out of input and sets HasErrors.
		open.ArrayParam("list", r => { r.Int(); r.OptionalSymbol(","); });
		Assert.True(open.HasErrors);
		// The tracking server's connect answer: one (quoted) string.
		TokenReader nonce = new TokenReader();
		// The literal's escapes inside the quotes are resolved, giving ab"c 12 with its space
		// kept.
		nonce.Load("\"ab\\\"c 12\"");
		Assert.Equal("ab\"c 12", nonce.String());
		Assert.True(nonce.HasNoErrors);
		// Loading empty text returns false.
		Assert.False(new TokenReader().Load(""));
	}

	/// <summary>
	/// Adds the part twice: once named P0 and enabled, once with no name given and disabled,
	/// through AddChildOfType&lt;Transform&gt;.
	/// </summary>
	class Procedural : MonoBehaviour, IProceduralPrefabBuilder
	{
		public GameObject m_Part;
		public void BuildProceduralPrefab(IJobInterface buildJob, NestedProceduralPrefab target)
		{
			target.AddChild(m_Part, "P0", true);
			target.AddChildOfType<Transform>(m_Part, null, false);
		}
	}

	[Fact]
	public void NestedPrefabVariantsBuildRenamedAndEnabledChildren()
	{
		GameFixture.Boot();
		GameObject leaf = Program.Prefab("FwLeaf");
		GameObject outer = Program.Prefab("FwOuter");
		GameObject multiGo = new GameObject("Multi");
		multiGo.transform.SetParent(outer.transform, false);
		NestedMultiPrefab multi = multiGo.AddComponent<NestedMultiPrefab>();
		// The first slot renames its copy to A and keeps it enabled; the second sets
		// m_EnableWhenSpawned to false, so its copy starts disabled.
		multi.m_Prefabs.Add(new NestedMultiPrefab.PrefabSlot { m_Prefab = leaf, m_Rename = "A" });
		multi.m_Prefabs.Add(new NestedMultiPrefab.PrefabSlot { m_Prefab = leaf, m_EnableWhenSpawned = false });
		GameObject renameGo = new GameObject("Rename");
		renameGo.transform.SetParent(outer.transform, false);
		NestedPrefabWithRename rename = renameGo.AddComponent<NestedPrefabWithRename>();
		rename.m_Prefab = leaf;
		rename.m_Rename = "Renamed";
		GameObject uiGo = new GameObject("UI");
		uiGo.transform.SetParent(outer.transform, false);
		NestedUIPrefab ui = uiGo.AddComponent<NestedUIPrefab>();
		ui.m_Prefab = leaf;
		// The UI variant puts its renamed copy, Sibling, at the copy's root rather than under UI,
		// and leaves it disabled.
		ui.m_Rename = "Sibling";
		ui.m_EnabledWhenSpawned = false;
		GameObject procGo = new GameObject("Proc");
		procGo.transform.SetParent(outer.transform, false);
		procGo.AddComponent<NestedProceduralPrefab>();
		outer.AddComponent<Procedural>().m_Part = leaf;

		// One InstantiateNested call under a new holder builds every nested holder in the copy.
		GameObject copy = new GameObject("FwHolder").transform.InstantiateNested(outer);
		try
		{
			Transform m = copy.transform.Find("Multi");
			Assert.Equal(2, m.childCount);
			Assert.Equal("A", m.GetChild(0).name);
			Assert.True(m.GetChild(0).gameObject.activeSelf);
			Assert.False(m.GetChild(1).gameObject.activeSelf);
			Assert.True(m.GetComponent<NestedMultiPrefab>().Built);
			Assert.NotNull(copy.transform.Find("Rename/Renamed"));
			Transform sibling = copy.transform.Find("Sibling");
			Assert.NotNull(sibling);
			Assert.False(sibling.gameObject.activeSelf);
			// Unbuild on the UI holder returns true after the build.
			Assert.True(copy.transform.Find("UI").GetComponent<NestedUIPrefab>().Unbuild());
			Transform proc = copy.transform.Find("Proc");
			Assert.Equal(2, proc.childCount);
			Assert.Equal("P0", proc.GetChild(0).name);
			Assert.False(proc.GetChild(1).gameObject.activeSelf);
		}
		finally
		{
			// Destroys the holder, and with it the copy and everything built inside it.
			Object.DestroyImmediate(copy.transform.parent.gameObject);
		}
	}

	class SectionState : GameState { }

	[Fact]
	public void GameStateTakesItsSectionFromTheParentHelper()
	{
		GameFixture.Boot();
		GameObject section = new GameObject("[Section] Menu");
		// The state's section comes from the GameSectionHelper on its parent, here named Menu.
		section.AddComponent<GameSectionHelper>().m_SectionName = "Menu";
		GameObject child = new GameObject("State");
		child.transform.SetParent(section.transform, false);
		SectionState state = child.AddComponent<SectionState>();
		Assert.True(state.IsInSection("Menu"));
		// A section name other than Menu gives false.
		Assert.False(state.IsInSection("start"));
		Object.DestroyImmediate(section);
	}

	// A typed line runs the [CommandLine] member of its name with the words converted; a wrong line only logs its help.
	[Fact]
	public void TypedConsoleLinesRunTheirCommandLineMembers()
	{
		// A MusicSync is created only when none exists, so a shared one is not replaced; made
		// stays null when one already existed.
		MusicSync made = MusicSync.Exists ? null : Obj("ConsoleMusic").AddComponent<MusicSync>();
		// The camera root stays inactive until its input map, Look view and camera are added, and
		// is then given to player session 23.
		GameObject root = Obj("ConsoleCam", active: false);
		InputMap map = root.AddComponent<InputMap>();
		map.m_Definitions = new List<InputMapDefinition>();
		map.AddInputView(new InputAxis2D { m_Name = "Look" });
		ThirdPersonCameraMk4 cam = root.AddComponent<ThirdPersonCameraMk4>();
		PlayerSession player = new GameObject("ConsoleSession").AddComponent<PlayerSession>();
		player.m_PlayerID = 23;
		player.Init();
		root.SetActive(true);
		player.AssignGameObject(root);
		GameFixture.Frames(1);
		// The target language always differs from the current one, so the change can be seen.
		string language = Localisation.GetCurrentLanguageName(), other = language == "French" ? "German" : "French";
		System.IO.TextWriter stdout = System.Console.Out, log = new System.IO.StringWriter();
		try
		{
			// The spaces around " SetFov  40 " show that extra spaces around and between words do
			// not stop a command.
			foreach (string line in new[] { "SetCurrentLanguage " + other, " SetFov  40 ", "UnlockPulse ConsolePulse" })
				Discord.Console.Execute(line);
			Assert.Equal((other, 40f, true), (Localisation.GetCurrentLanguageName(), cam.m_FieldOfViewDegs, MusicSync.Instance.IsPulseUnlocked("ConsolePulse")));
			Discord.Console.Execute("LockPulse ConsolePulse");
			Assert.False(MusicSync.Instance.IsPulseUnlocked("ConsolePulse"));
			System.Console.SetOut(log);
			// An unknown command and a word that is not a number both leave the fov at 40, and the
			// bad SetFov line logs that command's help text.
			Discord.Console.Execute("NoSuchCommand 1");
			Discord.Console.Execute("SetFov abc");
			Assert.Equal(40f, cam.m_FieldOfViewDegs);
			Assert.Contains("Set the fov of the game camera in degrees", log.ToString());
		}
		finally
		{
			// Puts stdout and the language back before the objects are destroyed.
			System.Console.SetOut(stdout);
			Localisation.SetCurrentLanguage(language);
			Kill(root, player, made);
		}
	}
}
