/*
 * Checks online services and engine helpers against the fixture's server and the service facade.
 * Covered are launcher sessions and analytics, club actions, request URLs and form posts, tracking
 * events and accumulation, nested prefabs, mesh combining, the spatial grid, animator seeding,
 * worker threads, and event and value routing. Network checks step frames with short sleeps, since
 * answers arrive in real time. They find requests by searching the fixture's record of served
 * bodies for the expected form parts. The launcher checks reset the facade first, so its counts
 * and lists start empty.
 */
using System.Collections.Generic;
using Discord;
using UbiServices;
using UnityEngine;
using Xunit;

public class ServiceTests
{
	[Fact]
	public void WithoutTheLauncherNoSessionIsMadeAndAnalyticsSendNothing()
	{
		GameFixture.Boot();
		// Reset clears earlier facade activity before the population is added.
		Facade.Reset();
		Facade.Populations.Add(new PopulationInfo { m_name = new UbiServices.String("testers") });
		DNA.Instance.Initialise();
		// 400 frames give any session attempt time to happen; none must.
		GameFixture.Frames(400);
		Assert.Equal(0, Facade.SessionsCreated);
		Assert.False(UbiservicesSystem.Instance.HasValidSession());
		// Events and contexts are still sent and must be dropped: nothing is pushed and the
		// play-time clock stays at 0.
		DNA.Instance.SendCustomEvent("use_ability", "{}");
		DNA.Instance.StartContext("Level", "one");
		Assert.False(UbiservicesSystem.Instance.OpenContext("Level", "one"));
		Assert.Empty(Facade.PushedEvents);
		Assert.Equal(0u, Facade.PlayTimeClock);
	}

	[Fact]
	public void ClubActionCompletedOfflineIsKeptInTheSave()
	{
		GameFixture.Boot();
		Facade.Reset();
		// Action 901 exists on the facade with its completion flag clear.
		Facade.Actions.Add(new ActionUnit { m_id = new UbiServices.String("901"), m_name = new UbiServices.String("a"), m_description = new UbiServices.String("") });
		ClubActions.CompleteAction("901");
		GameFixture.Frames(300);
		// Completing it without a session records a player status named for the action and leaves
		// the facade's action uncompleted.
		Assert.True(BubblesGame.GetPlayerStatus(ClubActions.StatusName("901")));
		Assert.False(Facade.Actions[0].m_isCompleted);
	}

	[Fact]
	public void NetRequestKeepsAbsoluteUrlsAndPrefixesRelativeOnes()
	{
		GameFixture.Boot();
		// A path starting with / gets the root address prefixed. Full URLs, on the fixture server
		// or any other host, are kept as given.
		Assert.Equal(NetHandler.RootAddress + "/discord.php", new NetRequest("/discord.php").Start().url);
		Assert.Equal(GameFixture.ServerAddress + "/x", new NetRequest(GameFixture.ServerAddress + "/x").Start().url);
		Assert.Equal("https://127.0.0.1/x", new NetRequest("https://127.0.0.1/x").Start().url);
	}

	/// <summary>A form field as it arrives in a multipart body.</summary>
	static string Part(string name, string value) { return "name=" + name + "\r\n\r\n" + value + "\r\n"; }

	/// <summary>Steps frames (answers come in real time) until a request holding every part has reached the server (after the first `from`); returns it.</summary>
	static string Arrived(int from, params string[] parts)
	{
		// found keeps the last match so it can be returned after Run. It stays null if nothing
		// matches within 5000 frames.
		string found = null;
		GameFixture.Run(() =>
		{
			System.Threading.Thread.Sleep(1);
			// Skip(from) ignores requests served before the caller's count. A request matches only
			// if its body contains every part.
			return (found = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.Skip(GameFixture.Served, from), r => System.Array.TrueForAll(parts, r.Contains))) != null;
		}, 5000);
		return found;
	}

	[Fact]
	public void TrackingConnectsAndThenSendsEventsWithTheNonce()
	{
		GameFixture.Boot();
		// The connect request comes first; events sent after it, including game_start at boot,
		// carry the nonce nonce42.
		Assert.StartsWith("/discord.php", Arrived(0, Part("req", "connect")));
		Assert.NotNull(Arrived(0, Part("name", "game_start"), Part("n", "nonce42")));
		// A custom event's two values are sent as var1 and var2, beside the same nonce.
		Tracking.Instance.SendEvent("svc_probe", "one", "two");
		Assert.NotNull(Arrived(0, Part("req", "tracking_add_event"), Part("name", "svc_probe"), Part("var1", "one"), Part("var2", "two"), Part("n", "nonce42")));
	}

	[Fact]
	public void F9UploadsTheScreenShotWithTheFrameCount()
	{
		GameFixture.Boot();
		UploadTest upload = new GameObject("Upload").AddComponent<UploadTest>();
		// Screenshots are posted to the fixture server's upload path.
		upload.screenShotURL = GameFixture.ServerAddress + "/upload.php";
		GameFixture.Frames(1);
		// F9 is held for one frame and then released.
		Input.SetKey(KeyCode.F9, true);
		GameFixture.Frames(1);
		Input.SetKey(KeyCode.F9, false);
		// Time.frameCount is read as Arrived is called, one frame after the key frame; the upload
		// must carry that count.
		string sent = Arrived(0, Part("frameCount", Time.frameCount.ToString()));
		Object.DestroyImmediate(upload.gameObject);
		Assert.StartsWith("/upload.php", sent);
		Assert.Contains("Content-Type: image/jpg", sent);
		Assert.Contains("name=upfile; filename=screenShot.png; filename*=utf-8''screenShot.png\r\n\r\nRGB24", sent);
		// A raw RGB24 image needs three bytes per pixel, so the body must be longer than width ×
		// height × 3.
		Assert.True(sent.Length > Screen.width * Screen.height * 3);
	}

	// A 50-200 ms frame is a spike; its report counts it (var2 1 for a sentinel's first).
	[Fact]
	public void AFrameSpikeIsReportedWithItsOwnCount()
	{
		GameFixture.AnyPlayer();
		// The boot sentinel is turned off so only the fresh one reports; it is enabled again at
		// the end.
		FrameRateSentinel boot = GameFixture.Loader.GetComponent<FrameRateSentinel>();
		boot.enabled = false;
		GameObject fresh = new GameObject("Sentinel");
		fresh.AddComponent<FrameRateSentinel>();
		// Runs up to 1000 frames, until more than six seconds of game time have passed.
		GameFixture.Run(() => Time.time > 6f, 1000);
		GameFixture.Frames(1);
		// Requests served before the spike are skipped by the search.
		int before = GameFixture.Served.Count;
		// The sleep stretches the next frame past 80 ms.
		System.Threading.Thread.Sleep(80);
		GameFixture.Frames(1);
		string sent = Arrived(before, Part("name", "fps_spike"));
		Object.DestroyImmediate(fresh);
		boot.enabled = true;
		Assert.Contains(Part("var2", "1"), sent);
	}

	[Fact]
	public void AnErrorStatusFailsTheRequestAndTheGameGoesOn()
	{
		GameFixture.Boot();
		// fail.php is answered with status 500. The path is relative, without a leading slash.
		NetRequest req = new NetRequest("fail.php");
		req.AddValue("req", "svc");
		Assert.True(req.Send(r => { }));
		// Done is polled with a short sleep each frame, since the answer arrives in real time.
		Assert.True(GameFixture.Run(() => { System.Threading.Thread.Sleep(1); return req.Done; }, 5000));
		Assert.False(req.SentAndSuceeded);
		Assert.Contains("500", req.ErrorText);
		GameFixture.Frames(3);
		Assert.True(new NetRequest("discord.php").Send(r => { })); // sending stays on
	}

	[Fact]
	public void TrackingAccumulatorFlushesDirtyEntriesEveryTenSeconds()
	{
		GameFixture.Boot();
		TrackingAccumulator.Accumulation acc = TrackingAccumulator.Instance.GetAccumulation("svc-test", "trigger_midi");
		acc.m_Int1 = 3;
		// A second call with the same key returns the same entry and keeps its first event name.
		Assert.Same(acc, TrackingAccumulator.Instance.GetAccumulation("svc-test", "other"));
		Assert.Equal("trigger_midi", acc.m_EventName);
		// Up to 700 frames are allowed for the periodic flush to clear the entry's dirty flag.
		Assert.True(GameFixture.Run(() => !acc.m_Dirty, 700));
	}

	/// <summary>
	/// Counts the build hooks so the code can check each runs once per instantiate.
	/// </summary>
	class Fixup : NestedFixupMonoBehaviour
	{
		public int m_Started, m_Completed;
		public override void OnBuildStarted() { ++m_Started; }
		public override void OnBuildComplete() { ++m_Completed; }
	}

	[Fact]
	public void NestedPrefabsBuildTheirContentOnInstantiate()
	{
		GameFixture.Boot();
		GameObject leaf = Program.Prefab("Leaf");
		GameObject inner = Program.Prefab("Inner");
		GameObject innerNested = new GameObject("InnerNested");
		innerNested.transform.SetParent(inner.transform, false);
		innerNested.AddComponent<NestedPrefab>().m_Prefab = leaf;
		// Deep, a nested prefab under InnerNested, also builds a Leaf.
		Obj("Deep", Vector3.zero, innerNested.transform).AddComponent<NestedPrefab>().m_Prefab = leaf;
		GameObject outer = Program.Prefab("Outer");
		outer.AddComponent<NestedPrefab>().m_Prefab = inner;

		// Instantiating outer builds inner inside it, and inner's nested prefabs in turn.
		GameObject copy = new GameObject("Holder").transform.InstantiateNested(outer);
		Assert.NotNull(copy.transform.Find("Inner/InnerNested/Leaf"));
		Assert.Equal(1, copy.transform.Find("Inner/InnerNested/Deep").childCount); // built once, by its nearest nested parent

		GameObject multi = Program.Prefab("Multi");
		MultiNestedPrefab mp = multi.AddComponent<MultiNestedPrefab>();
		mp.m_Prefab = leaf;
		mp.m_Instances = 3;
		multi.AddComponent<Fixup>();
		GameObject multiCopy = copy.transform.InstantiateNested(multi);
		// The three instances are named by index.
		Assert.Equal(new[] { "Leaf0", "Leaf1", "Leaf2" }, new[] { multiCopy.transform.GetChild(0).name, multiCopy.transform.GetChild(1).name, multiCopy.transform.GetChild(2).name });
		Fixup fixup = multiCopy.GetComponent<Fixup>();
		Assert.Equal(1, fixup.m_Started);
		Assert.Equal(1, fixup.m_Completed);
		Object.DestroyImmediate(copy.transform.parent.gameObject);
	}

	class CombineReceiver : MonoBehaviour
	{
		public int m_Combined;
		void MeshCombined() { ++m_Combined; }
	}

	[Fact]
	public void MeshCombinerMergesChildrenAndDismantles()
	{
		GameFixture.Boot();
		GameObject root = new GameObject("Root");
		// The root's receiver counts MeshCombined messages, one per combine.
		CombineReceiver receiver = root.AddComponent<CombineReceiver>();
		GameObject group = new GameObject("Group");
		group.transform.SetParent(root.transform, false);
		MeshCombiner combiner = group.AddComponent<MeshCombiner>();
		Material material = new Material((Shader)null);
		GameObject a = MeshChild(group, material, Vector3.zero);
		GameObject b = MeshChild(group, material, new Vector3(5, 0, 0));
		// Children tagged Keep are left out of the combine.
		combiner.m_ObjectTagsToIgnore.Set("Keep");
		GameObject kept = MeshChild(group, material, Vector3.zero, "Kept");
		kept.tag = "Keep";

		combiner.StartCombining();
		// The two children with the shared material combine as MultiMaterialBig into one
		// six-vertex mesh. b's vertices are shifted by its x offset of 5, giving (6, 0, 0) at
		// index 4.
		Assert.Equal(MeshCombiner.CombineType.MultiMaterialBig, combiner.m_CombineType);
		Mesh combined = combiner.m_CombineRoot.GetComponentInChildren<MeshFilter>().sharedMesh;
		Assert.Equal(6, combined.vertexCount);
		Assert.Equal(new Vector3(6, 0, 0), combined.vertices[4]);
		Assert.False(a.GetComponent<MeshRenderer>().enabled);
		Assert.True(kept.GetComponent<MeshRenderer>().enabled); // left out, so left alone
		Assert.Equal(1, receiver.m_Combined);

		// Dismantling removes the Combined object and enables the source renderers again.
		combiner.DismantleCombined();
		Assert.False(combiner.IsCombined);
		Assert.Null(group.transform.Find("Combined"));
		Assert.True(a.GetComponent<MeshRenderer>().enabled); // shown again
		// A lone child's mesh is reused, and dismantling leaves it to the child.
		Object.DestroyImmediate(b);
		Object.DestroyImmediate(kept);
		combiner.StartCombining();
		Assert.Equal(MeshCombiner.CombineType.ReuseSingleMesh, combiner.m_CombineType);
		combiner.DismantleCombined();
		GameFixture.Frames(1);
		Assert.True(a.GetComponent<MeshFilter>().sharedMesh);
		Object.DestroyImmediate(root);
	}

	[Fact]
	public void MeshCombinerKeepsPartsOnDifferentLayersApart()
	{
		GameFixture.Boot();
		GameObject group = new GameObject("Group");
		MeshCombiner combiner = group.AddComponent<MeshCombiner>();
		Material material = new Material((Shader)null);
		// Three children on layers 0, 1 and 2, all with the same material at the same place.
		for (int layer = 0; layer < 3; ++layer)
			MeshChild(group, material, Vector3.zero).layer = layer;
		combiner.StartCombining();
		Transform combined = combiner.m_CombineRoot.transform;
		int layers = 0;
		for (int i = 0; i < combined.childCount; ++i)
			layers |= 1 << combined.GetChild(i).gameObject.layer;
		Assert.Equal(3, combined.childCount); // one part per layer, each on its layer
		Assert.Equal(7, layers);
		Object.DestroyImmediate(group);
	}

	[Fact]
	public void GridQueryReturnsEachObjectOnceWhenCellHashesCollide()
	{
		GridContainer<string> grid = new GridContainer<string>();
		// Twelve objects at x = 105, 205, … 1205, each in a different far cell, plus one near the
		// origin.
		for (int i = 1; i <= 12; ++i)
			grid.Add(new Vector3(100 * i + 5, 0, 5), "far" + i);
		grid.Add(new Vector3(1, 0, 1), "near");
		List<string> result = new List<string>();
		// Cells (-1,1), (0,0) and (1,-1) hash alike; the probe covers all three.
		grid.Query(Vector3.zero, 15, result);
		Assert.Equal(new[] { "near" }, result.ToArray());
	}

	[Fact]
	public void AnimatorExtrasSeedsFixedAndRandomValues()
	{
		GameFixture.Boot();
		GameObject go = new GameObject("Animated");
		go.SetActive(false);
		Animator animator = go.AddComponent<Animator>();
		animator.SetFloat("fixed", 0);
		animator.SetInteger("count", 0);
		AnimatorExtras extras = go.AddComponent<AnimatorExtras>();
		extras.m_Parameters = new[]
		{
			new AnimatorExtras.ParameterConfig { m_Parameter = "fixed", m_Value = 0.25f, m_Random = false },
			new AnimatorExtras.ParameterConfig { m_Parameter = "count", m_Random = true },
		};
		go.SetActive(true);
		GameFixture.Frames(2);
		Assert.Equal(0.25f, animator.GetFloat("fixed"));
		Assert.InRange(animator.GetInteger("count"), 0, 100);
		// The random draw is kept in m_Value. Scaled by 100.999 and truncated, it gives the
		// integer, so a draw of 1 gives 100.
		Assert.Equal((int)(extras.m_Parameters[1].m_Value * 100.999f), animator.GetInteger("count"));
		Object.DestroyImmediate(go);
	}

	class ThreadOwner : MonoBehaviour { }

	[Fact]
	public void ThreadJobsRunOffTheMainThreadAndEveryMainThreadCallArrives()
	{
		GameFixture.Boot();
		GameObject go = new GameObject("ThreadOwner");
		ThreadOwner owner = go.AddComponent<ThreadOwner>();
		GameFixture.Frames(1);
		// jobThread starts as the main thread id, so the assertion fails unless a job overwrote
		// it.
		int mainThread = System.Environment.CurrentManagedThreadId, jobThread = mainThread;
		int arrived = 0, jobsDone = 0;
		// 8 jobs × 2000 calls each: 16000 main-thread calls must arrive.
		const int jobs = 8, calls = 2000;
		for (int j = 0; j < jobs; ++j)
		{
			ThreadHandler.CallOnceOnThread(job =>
			{
				jobThread = System.Environment.CurrentManagedThreadId;
				for (int c = 0; c < calls; ++c)
					job.CallOnMainThread(() => ++arrived);
				// The workers share jobsDone, so it is incremented atomically. arrived is only
				// touched by calls run on the main thread.
				System.Threading.Interlocked.Increment(ref jobsDone);
			}, owner);
		}
		// The workers run in real time, not in frames.
		GameFixture.Run(() => { System.Threading.Thread.Sleep(1); return jobsDone == jobs; }, 5000);
		// Three more frames let the queued main-thread calls run after the workers finish.
		GameFixture.Frames(3);
		Assert.NotEqual(mainThread, jobThread);
		Assert.Equal(jobs * calls, arrived);
		Object.DestroyImmediate(go);
	}

	[Fact]
	public void EventManagerCallsListenersOfTheSubjectOnly()
	{
		GameFixture.Boot();
		GameObject a = new GameObject("A"), b = new GameObject("B");
		int heard = 0;
		UnityEngine.Events.UnityAction listener = () => ++heard;
		EventManager.Listen("svc", a, listener);
		// An invoke on b must not reach a's listener. Only the invoke on a before Ignore counts.
		EventManager.Invoke("svc", b);
		EventManager.Invoke("svc", a);
		EventManager.Ignore("svc", a, listener);
		EventManager.Invoke("svc", a);
		Assert.Equal(1, heard);
		Object.DestroyImmediate(a);
		Object.DestroyImmediate(b);
	}

	class Generator : MonoBehaviour
	{
		/// <summary>
		/// The names come from these fields: m_Popped is matched by the event name Popped, and
		/// m_Count reaches the receiver as Count.
		/// </summary>
		public GameEvent m_Popped;
		public GameIntValue m_Count;
	}

	class ValueLog : ValueReceiverMonoBehaviour
	{
		public string m_Last;
		public override void OnIntEvent(string ev, int value) { m_Last = ev + "=" + value; }
	}

	[Fact]
	public void GameEventsReachTheReceiversBesideTheMonitor()
	{
		GameFixture.Boot();
		GameObject go = new GameObject("Monitored");
		go.SetActive(false);
		Generator generator = go.AddComponent<Generator>();
		TriggerOnGameEvent trigger = go.AddComponent<TriggerOnGameEvent>();
		trigger.m_EventName = "Popped";
		trigger.m_EnableOnEvent = new GameObject("On");
		trigger.m_EnableOnEvent.SetActive(false);
		trigger.m_DisableOnEvent = new GameObject("Off");
		ValueLog log = go.AddComponent<ValueLog>();
		// The monitor is added while the object is still inactive, beside the generator and
		// receivers.
		go.AddComponent<GameEventMonitor>();
		go.SetActive(true);
		// Popped enables On and disables Off. Setting Count to 4 reaches ValueLog as Count=4.
		generator.m_Popped.Signal();
		generator.m_Count.Value = 4;
		Assert.True(trigger.m_EnableOnEvent.activeSelf);
		Assert.False(trigger.m_DisableOnEvent.activeSelf);
		Assert.Equal("Count=4", log.m_Last);
		Object.DestroyImmediate(trigger.m_EnableOnEvent);
		Object.DestroyImmediate(trigger.m_DisableOnEvent);
		Object.DestroyImmediate(go);
	}

	[Fact]
	public void MeshCombinerLeavesItsOwnOutputOutOfANewCombine()
	{
		GameFixture.Boot();
		GameObject group = new GameObject("Group");
		MeshCombiner combiner = group.AddComponent<MeshCombiner>();
		Material material = new Material((Shader)null);
		MeshChild(group, material, Vector3.zero);
		MeshChild(group, material, Vector3.zero);
		// The first combine of the two children makes six vertices.
		combiner.StartCombining();
		combiner.m_CombineRoot.name = "Renamed"; // the stale type is reset, the root still referenced
		combiner.StartCombining();
		// A root named Combined exists again. Its mesh of six vertices holds only the two
		// children, not the renamed earlier output.
		Assert.Equal(6, group.transform.Find("Combined").GetComponentInChildren<MeshFilter>().sharedMesh.vertexCount);
		Object.DestroyImmediate(group);
	}
}
