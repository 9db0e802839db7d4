/*
 * Checks avatar forms, attractor sets, bubble ownership, the radial menu, node animation, eye
 * hits, state rotation, abilities, pooled trails, activity and scaling, all on a rig made by Rig.
 * One PlayerSession and a few prefabs are made on the first Rig call and kept in static fields for
 * all later tests, while each test gets a fresh world that Dispose destroys. Rig leaves the root
 * inactive and the Avatar disabled. Tests add components and set fields, then Go claims the rig
 * for the session and activates it, and GameFixture steps frames. The form and set prefabs carry
 * distinct values so asserts can tell them apart.
 */
using System.Collections.Generic;
using Discord;
using Discord.DInput;
using UnityEngine;
using Xunit;

public class AvatarTests : System.IDisposable
{
	/// <summary>
	/// Keeps every event name it receives, in order, so a test can assert exactly which game events
	/// were raised.
	/// </summary>
	public class Log : EventReceiverMonoBehaviour
	{
		public List<string> Events = new List<string>();
		public override void OnEvent(string ev) { Events.Add(ev); }
	}

	/// <summary>
	/// Made on the first Rig call and reused by every later test. The session object survives
	/// loads, and nothing here destroys the prefabs.
	/// </summary>
	static PlayerSession s_Session;
	static GameObject s_Bubble, s_FormA, s_FormB, s_Base, s_Big, s_Fast, s_Trail;

	static GameObject Form(string name, int hierarchy)
	{
		GameObject form = Program.Prefab(name);
		// Hierarchy 0 for FormA and 1 for FormB.
		form.AddComponent<TransformDefinition>().m_TransformHierarchy = hierarchy;
		return form;
	}

	static GameObject Set(string name, float focus)
	{
		GameObject set = Program.Prefab(name);
		// Each set gets its own focus radius (7, 3 or 5), so tests read
		// ActiveAttractors.m_FocusRadius to tell which set is active.
		set.AddComponent<AttractorSet>().m_FocusRadius = focus;
		return set;
	}

	/// <summary>
	/// A bubble world holding an inactive avatar rig claimed by a test player of its own: eye
	/// (body and sphere), Avatar (off unless asked) and an empty InputMap. The caller activates it.
	/// </summary>
	GameObject world;

	/// <summary>
	/// Only the world is destroyed; the session and prefabs in the static fields remain for the
	/// next test.
	/// </summary>
	public void Dispose()
	{
		Object.DestroyImmediate(world);
	}

	Avatar Rig()
	{
		GameFixture.Boot();
		if (s_Session == null)
		{
			GameObject player = new GameObject("AvatarTestsPlayer");
			Object.DontDestroyOnLoad(player);
			s_Session = player.AddComponent<PlayerSession>();
			s_Session.m_PlayerID = 9;
			s_Session.Init();
			s_FormA = Form("FormA", 0);
			s_FormB = Form("FormB", 1);
			s_Base = Set("BaseSet", 7f);
			s_Big = Set("BigSet", 3f);
			s_Fast = Set("FastSet", 5f);
			s_Bubble = Program.Prefab("AvatarTestBubble");
			s_Bubble.AddComponent<SphereCollider>().radius = 0.5f;
			s_Bubble.AddComponent<Rigidbody>().useGravity = false;
			s_Bubble.AddComponent<MeshRenderer>();
			s_Bubble.AddComponent<Bubble>().m_SizeVariation = 0f;
			s_Trail = Program.Prefab("SandTrail");
			s_Trail.AddComponent<TrailRenderer>();
			s_Trail.AddComponent<PlayerSandTrail>();
		}
		// UbiservicesSystem's private Facade field is set by reflection only when it is empty, so
		// a facade from an earlier test is reused.
		System.Reflection.FieldInfo facade = typeof(UbiservicesSystem).GetField("Facade", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		if (facade.GetValue(Singleton<UbiservicesSystem>.Instance) == null)
			facade.SetValue(Singleton<UbiservicesSystem>.Instance, new UbiServices.Facade());
		world = new GameObject("AvatarWorld");
		world.AddComponent<ThreadManager>().m_RunOnThread = false;
		world.AddComponent<BubbleManager>();
		GameObject root = new GameObject("AvatarRig");
		// The rig starts inactive with the Avatar disabled, so the caller can add components and
		// set fields before Go activates it.
		root.SetActive(false);
		root.transform.SetParent(world.transform, false);
		GameObject eye = new GameObject("Eye");
		eye.transform.SetParent(root.transform, false);
		eye.AddComponent<SphereCollider>().radius = 0.5f;
		eye.AddComponent<Rigidbody>().useGravity = false;
		Avatar avatar = root.AddComponent<Avatar>();
		avatar.m_Eye = eye;
		avatar.enabled = false;
		avatar.m_Light = root.AddComponent<Light>();
		root.AddComponent<InputMap>().m_Definitions = new List<InputMapDefinition>();
		return avatar;
	}

	static void Go(Avatar avatar)
	{
		// The session claims the rig before it is activated.
		s_Session.AssignGameObject(avatar.gameObject);
		avatar.gameObject.SetActive(true);
	}

	[Fact]
	public void FormsFollowTheSelectionAndLockingEveryFormLeavesNone()
	{
		Avatar avatar = Rig();
		GameObject root = avatar.gameObject;
		TransformManager tm = root.AddComponent<TransformManager>();
		tm.m_Transforms = new List<GameObject> { s_FormA, s_FormB };
		Log log = root.AddComponent<Log>();
		root.AddComponent<GameEventMonitor>();
		Go(avatar);
		GameFixture.Frames(2);
		// With no selection made, FormA, first in the list, is active after two frames.
		Assert.Equal(s_FormA, tm.ActiveTransformPrefab);
		tm.TransformIntoForm(s_FormB);
		GameFixture.Frames(1);
		Assert.Equal(s_FormB, tm.ActiveTransformPrefab);
		Assert.Same(tm.ActiveObject.GetComponent<TransformDefinition>(), avatar.ActiveTransform);
		// The move from FormA (hierarchy 0) to FormB (hierarchy 1) raised one event, TransformUp,
		// and nothing else.
		Assert.Equal(new[] { "TransformUp" }, log.Events);
		// Locking another form under a timed force keeps the selection for when the force ends.
		tm.ForceTransform(s_Big, 0.1f);
		GameFixture.Frames(1);
		Assert.Equal(s_Big, tm.ActiveTransformPrefab);
		// FormA is locked while the 0.1 s force still holds. Run waits up to 60 frames for the
		// force to end, after which the selection FormB comes back.
		tm.SetTransformLocked(s_FormA, true);
		Assert.True(GameFixture.Run(() => tm.ActiveTransformPrefab != s_Big, 60));
		Assert.Equal(s_FormB, tm.ActiveTransformPrefab);
		// With both forms locked no form is left, so the active prefab and the avatar's transform
		// are both null.
		tm.SetTransformLocked(s_FormB, true);
		GameFixture.Frames(1);
		Assert.Null(tm.ActiveTransformPrefab);
		Assert.Null(avatar.ActiveTransform);
	}

	[Fact]
	public void ADroppedBubbleIsNoOrphanAbsorb()
	{
		Avatar avatar = Rig();
		GameObject root = avatar.gameObject;
		// SettingsObject is a singleton that may remain from an earlier test, so it is made only
		// when missing.
		if (!Singleton<SettingsObject>.Exists)
			Under<SettingsObject>(world, "Settings");
		root.AddComponent<TransformManager>().m_Transforms = new List<GameObject> { s_FormA };
		BubbleTransformChanger changer = Under<BubbleTransformChanger>(root, "Changer");
		// A drop check time of 1e6 keeps the timed check out of the test, so only removing the
		// attractor drops the bubble.
		changer.m_DropCheckTime = 1e6f;
		Log log = changer.gameObject.AddComponent<Log>();
		changer.gameObject.AddComponent<GameEventMonitor>();
		BoxCollider box = Under<BoxCollider>(world, "Attractor");
		box.transform.position = new Vector3(0f, 30f, 0f);
		BubbleAttractor attractor = box.gameObject.AddComponent<BubbleAttractor>();
		Go(avatar);
		// The bubble is popped at the attractor, 30 up and away from the rig at the origin.
		Bubble bubble = ObjectPoolManager.Pop(s_Bubble, attractor.transform.position, Quaternion.identity).GetComponent<Bubble>();
		try
		{
			// Waits up to 120 frames for the bubble to be both owned and change-owned, then clears
			// the log so that only events after the attractor's removal count.
			Assert.True(GameFixture.Run(() => bubble.m_Owned && bubble.m_ChangeOwned, 120));
			log.Events.Clear();
			Object.DestroyImmediate(attractor.gameObject);
			Assert.True(GameFixture.Run(() => log.Events.Contains("Dropped"), 30));
			// Two frames after Dropped appears leave time for an OrphanAbsorb that would follow
			// it.
			GameFixture.Frames(2);
			Assert.DoesNotContain("OrphanAbsorb", log.Events);
		}
		finally
		{
			// The pooled bubble is killed even when an assert fails, so it is not left for later
			// tests.
			bubble.KillNow();
		}
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void CountOrSpeedFormPopsItsSetWhenNoConfigMatches(bool bySpeed)
	{
		Avatar avatar = Rig();
		TransformDefinition form = Under<TransformDefinition>(avatar.gameObject, "Form");
		form.m_BaseAttractorSetPrefab = s_Base;
		avatar.ActiveTransform = form;
		avatar.Body = avatar.m_Eye.GetComponent<Rigidbody>();
		// With grace periods of 0 the sets switch without delay. Big needs speed 1 or 5 bubbles;
		// Fast needs speed 10.
		if (bySpeed)
			form.gameObject.AddComponent<TransformBySpeed>().m_Configs.AddRange(new[] {
				new TransformBySpeed.Config { m_Set = s_Big, m_MinSpeed = 1f, m_GracePeriod = 0f },
				new TransformBySpeed.Config { m_Set = s_Fast, m_MinSpeed = 10f, m_GracePeriod = 0f } });
		else
			form.gameObject.AddComponent<TransformByBubbleCount>().m_Configs.Add(new TransformByBubbleCount.Config { m_Set = s_Big, m_MinBubbles = 5, m_GracePeriod = 0f });
		Go(avatar);
		// Count 10 meets the 5 needed, and speed 5 lies between 1 and 10, so after three frames
		// the Big set (radius 3) is active in both cases.
		s_Session.Data.Set("CurrentBubbleCount", 10);
		avatar.Body.velocity = new Vector3(0f, 0f, 5f);
		GameFixture.Frames(3);
		Assert.Equal(3f, avatar.ActiveAttractors.m_FocusRadius);
		if (bySpeed)
		{
			// Up to the fast set and back: the fast set is popped, not left under the big one.
			avatar.Body.velocity = new Vector3(0f, 0f, 20f);
			GameFixture.Frames(3);
			Assert.Equal(5f, avatar.ActiveAttractors.m_FocusRadius);
			avatar.Body.velocity = new Vector3(0f, 0f, 5f);
			GameFixture.Frames(3);
			Assert.Equal(3f, avatar.ActiveAttractors.m_FocusRadius);
		}
		// With count and speed at 0 no config matches, and within 12 frames the base set (radius
		// 7) is back.
		s_Session.Data.Set("CurrentBubbleCount", 0);
		avatar.Body.velocity = Vector3.zero;
		GameFixture.Frames(12);
		Assert.Equal(7f, avatar.ActiveAttractors.m_FocusRadius);
	}

	/// <summary>
	/// Writes a private instance field by name. The wheel test uses it to fake the held button and
	/// the stick.
	/// </summary>
	static void SetField(object target, string name, object value)
	{
		target.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(target, value);
	}

	[Fact]
	public void WheelPicksTheItemAcrossZeroDegreesAfterAnAnimationOfAFormItLacks()
	{
		Avatar avatar = Rig();
		TransformManager tm = avatar.gameObject.AddComponent<TransformManager>();
		tm.m_Transforms = new List<GameObject> { s_FormA, s_FormB };
		Go(avatar);
		GameObject wheel = new GameObject("Wheel");
		wheel.transform.SetParent(world.transform, false);
		wheel.SetActive(false);
		InputMap map = wheel.AddComponent<InputMap>();
		map.m_Definitions = new List<InputMapDefinition>();
		InputButton held = new InputButton { m_Name = "Transform" };
		InputAxis2D stick = new InputAxis2D { m_Name = "Move" };
		map.AddInputView(held);
		map.AddInputView(stick);
		RadialMenu menu = wheel.AddComponent<RadialMenu>();
		menu.m_EntryPrefab = Program.Prefab("RadialEntry");
		menu.m_RotationOffset = 350f; // FormA at 350 degrees, FormB at 170
		menu.m_Items = new List<RadialMenuItem> { new RadialMenuItem { m_Transform = s_FormA }, new RadialMenuItem { m_Transform = s_FormB } };
		// One flash and phases of 0.02 s keep the animation short enough to end within the 10
		// frames that follow.
		menu.m_AnimationFlashes = 1;
		menu.m_AnimationLockedTime = menu.m_AnimationUnlockedTime = menu.m_AnimationExitTime = 0.02f;
		wheel.SetActive(true);
		tm.TransformIntoForm(s_FormB);
		// Animates s_Big, which no menu item has.
		menu.TransformWithAnimation(new List<GameObject> { s_Big });
		GameFixture.Frames(10);
		SetField(held, "m_CurrentState", true);
		// The stick points 10 degrees clockwise from up (x sin 10, y cos 10). That is 20 degrees
		// from FormA at 350, across zero, and 160 from FormB at 170, so FormA must be chosen.
		SetField(stick, "m_CurrentValue", new Vector2(Mathf.Sin(10f * Mathf.Deg2Rad), Mathf.Cos(10f * Mathf.Deg2Rad)));
		GameFixture.Frames(12);
		Assert.Equal(s_FormA, tm.ActiveTransformPrefab);
	}

	[Fact]
	public void NodesGiveVelocityPlayedBackwardsAndFollowersStepByFrameTime()
	{
		Avatar avatar = Rig();
		AttractorSet set = Under<AttractorSet>(avatar.gameObject, "Set");
		NodeAnimator node = Under<NodeAnimator>(set.gameObject, "Node");
		node.m_UseRootKeys = true;
		// The root keys move from x 0 at 0 s to x 1 at 0.5 s, a slope of 2 per second.
		node.m_RootKeys = new List<ModelAnimationKey> {
			new ModelAnimationKey { m_Time = 0f, m_Orientation = Quaternion.identity },
			new ModelAnimationKey { m_Time = 0.5f, m_Position = new Vector3(1f, 0f, 0f), m_Orientation = Quaternion.identity } };
		Charge charge = Under<Charge>(avatar.gameObject, "Charge");
		ChargeAnimator animator = Under<ChargeAnimator>(charge.gameObject, "Animator");
		NodeFollower follower = Under<NodeFollower>(animator.gameObject, "Follower");
		follower.gameObject.AddComponent<BoxCollider>();
		follower.m_UseGravity = false;
		follower.m_NodeToFollow = avatar.m_Eye.transform;
		NodeSlinky slinky = Under<NodeSlinky>(follower.gameObject, "Slinky");
		// The eye at z 3 puts the node to follow ahead of the follower along z, so the follower's
		// velocity must have a positive z.
		avatar.m_Eye.transform.position = new Vector3(0f, 0f, 3f);
		Go(avatar);
		GameFixture.Frames(2);
		MovingFrameInfo frame = new MovingFrameInfo();
		// Animated at time 0.25 with -1 as the second argument, the node reports x velocity -2:
		// the keys' slope reversed.
		node.Animate(0.25f, -1f, new MovingFrameInfo(), 1f);
		node.CopyFrameInfo(ref frame);
		Assert.Equal(-2f, frame.m_Velocity.x, 3);
		follower.CopyFrameInfo(ref frame); // the charge is at rest: rate 0
		Assert.True(frame.m_Velocity.z > 0f, "follower velocity " + frame.m_Velocity);
		// Moving the slinky 0.1 in x and stepping one frame must give x velocity 6, which is the
		// 0.1 step divided by a frame of 1/60 s.
		slinky.WorldPosition += new Vector3(0.1f, 0f, 0f);
		GameFixture.Frames(1);
		slinky.CopyFrameInfo(ref frame);
		Assert.Equal(6f, frame.m_Velocity.x, 2);
	}

	[Fact]
	public void HardEyeHitKeepsALongerControlDisable()
	{
		Avatar avatar = Rig();
		avatar.m_Eye.AddComponent<AvatarEyeCollider>();
		Rigidbody body = avatar.m_Eye.GetComponent<Rigidbody>();
		// A mass of 100 falling at 30 meets the ground at y -1. Three frames after the hit,
		// control is still off from the DisableControl(2) called before it.
		body.mass = 100f;
		BoxCollider ground = Under<BoxCollider>(world, "Ground");
		ground.transform.position = new Vector3(0f, -1f, 0f);
		Go(avatar);
		avatar.DisableControl(2f);
		body.velocity = new Vector3(0f, -30f, 0f);
		Physics.Touch(avatar.m_Eye.GetComponent<SphereCollider>(), ground);
		GameFixture.Frames(3);
		Assert.True(avatar.DisabledControl);
	}

	[Fact]
	public void StateRotationSpinsOnlyWhileItsOverrideObjectIsClaimed()
	{
		Avatar avatar = Rig();
		AvatarStateRotationResponse spin = Under<AvatarStateRotationResponse>(world, "Spinner");
		spin.m_State = AvatarStateFlag.Attracting;
		spin.m_OverrideTrigger = true;
		spin.m_OverrideObject = spin.gameObject.AddComponent<ClaimableObject>();
		// Acceleration and top speed of 500 about z spin it up fast. Deceleration and wind-down of
		// 1e5 stop it within the three frames after attraction ends.
		spin.m_RotationAcceleration = spin.m_MaxSpeed = new Vector3(0f, 0f, 500f);
		spin.m_RotationDeacceleration = new Vector3(0f, 0f, 1e5f);
		spin.m_WindDownSpeed = 1e5f;
		Go(avatar);
		// Sets the state and tells the responder at once, without waiting for a frame.
		System.Action<bool> attract = on => { avatar.State.Set(AvatarStateFlag.Attracting, on); spin.OnStateChange(avatar); };
		Assert.True(spin.m_OverrideObject.Claim(avatar.gameObject, true));
		attract(true);
		GameFixture.Frames(20);
		Assert.NotEqual(Quaternion.identity, spin.transform.localRotation);
		attract(false);
		GameFixture.Frames(3);
		Quaternion rested = spin.transform.localRotation;
		// Started again while unclaimed, it does not spin up.
		spin.m_OverrideObject.Unclaim(avatar.gameObject);
		attract(true);
		GameFixture.Frames(20);
		// q and -q are the same rotation, so an absolute dot above 0.99999 shows it did not turn.
		Assert.True(Mathf.Abs(Quaternion.Dot(rested, spin.transform.localRotation)) > 0.99999f, "spun to " + spin.transform.localRotation.eulerAngles);
	}

	[Fact]
	public void SnakeJumpWithNothingToStretchAndChaseDropGiveTheFormBack()
	{
		Avatar avatar = Rig();
		TransformDefinition form = Under<TransformDefinition>(avatar.gameObject, "Form");
		form.m_BaseAttractorSetPrefab = s_Base;
		avatar.ActiveTransform = form;
		SnakeJumpAnimator snake = form.gameObject.AddComponent<SnakeJumpAnimator>();
		snake.m_AttractorSetToUse = s_Big;
		Drop drop = form.gameObject.AddComponent<Drop>();
		drop.m_IsChaseStyle = true;
		CameraFocus focus = Under<CameraFocus>(avatar.gameObject, "Focus");
		avatar.Focus = focus;
		focus.m_radius = 2f;
		Go(avatar);
		GameFixture.Frames(2);
		// With no node to stretch, the base set (radius 7) stays active.
		snake.TriggerStretch(Vector3.zero);
		Assert.Equal(7f, avatar.ActiveAttractors.m_FocusRadius);
		drop.UpdateAbility(true);
		GameFixture.Frames(2);
		// While charging, the focus is chase style with the drop's chase radius. On release
		// charging ends and the focus goes back to its own radius of 2.
		Assert.True(focus.m_chaseStyle && focus.m_radius == drop.m_chaseRadius);
		drop.UpdateAbility(false);
		Assert.False(drop.IsCharging);
		Assert.False(focus.m_chaseStyle);
		Assert.Equal(2f, focus.m_radius);
		// One node to stretch sits on the body, not at 0/0.
		NodeFollower node = Under<NodeFollower>(form.gameObject, "Node");
		snake.TriggerStretch(Vector3.zero);
		Assert.False(float.IsNaN(node.transform.position.x));
	}

	[Fact]
	public void ReusedSandTrailFollowsTheAvatarItIsPoppedUnder()
	{
		Avatar first = Rig();
		// The second avatar stands at x 20, disabled and never claimed, so a trail that kept
		// following the first avatar would fail the x check.
		Avatar second = Under<Avatar>(world, "Second");
		second.enabled = false;
		second.transform.position = new Vector3(20f, 0f, 0f);
		Go(first);
		foreach (Avatar avatar in new[] { first, second })
		{
			// Each pass pops the trail disabled, parents it, activates it and, after one frame,
			// checks that it sits at that avatar's eye x. Push returns it to the pool so the
			// second pass can get it again.
			GameObject trail = ObjectPoolManager.PopDisabled(s_Trail, Vector3.zero, Quaternion.identity);
			trail.transform.SetParent(avatar.transform);
			trail.SetActive(true);
			GameFixture.Frames(1);
			Assert.Equal(avatar.EyePosition.x, trail.transform.position.x, 3);
			ObjectPoolManager.Push(trail);
		}
	}

	public class Values : ValueReceiverMonoBehaviour
	{
		/// <summary>
		/// Keeps only the last value of each float event, by name.
		/// </summary>
		public Dictionary<string, float> Last = new Dictionary<string, float>();
		public override void OnFloatEvent(string ev, float value) { Last[ev] = value; }
	}

	[Fact]
	public void ActivityCountsMovementAlongZ()
	{
		Avatar avatar = Rig();
		InputMapDefinition def = ScriptableObject.CreateInstance<InputMapDefinition>();
		InputMapDefinition.ViewDefinition move = new InputMapDefinition.ViewDefinition { m_Name = "Move" };
		move.m_ChannelX.m_ChannelType = ChannelType.Axis2D;
		def.m_Views.Add(move);
		avatar.GetComponent<InputMap>().m_Definitions.Add(def);
		ActivityTracker tracker = Under<ActivityTracker>(avatar.gameObject, "Activity");
		Values values = tracker.gameObject.AddComponent<Values>();
		tracker.gameObject.AddComponent<GameEventMonitor>();
		MusicSync music = Singleton<MusicSync>.Exists ? null : Under<MusicSync>(world, "Music");
		Go(avatar);
		// Twenty frames of 0.5 along z move the rig 10 units, after which AvatarSpeed must be
		// above 0.1.
		for (int i = 0; i < 20; ++i)
		{
			avatar.transform.position += new Vector3(0f, 0f, 0.5f);
			GameFixture.Frames(1);
		}
		Assert.True(values.Last["AvatarSpeed"] > 0.1f, "seconds moving " + values.Last["AvatarSpeed"]);
	}

	[Fact]
	public void ScalerWithoutGenusZeroVolumeKeepsAFiniteScale()
	{
		Avatar avatar = Rig();
		Scaler scaler = Under<Scaler>(avatar.gameObject, "Scaler");
		BoxCollider box = Under<BoxCollider>(scaler.gameObject, "Light");
		// The only attractor under the scaler has genus 1, and after three frames the scale must
		// be exactly m_MinScale.
		box.gameObject.AddComponent<BubbleAttractor>().m_Genus = 1;
		Go(avatar);
		GameFixture.Frames(3);
		Assert.Equal(scaler.m_MinScale, scaler.transform.localScale.x);
	}
}
