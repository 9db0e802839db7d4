/*
 * Exercises level-of-detail and camera-driven components against player 0, whose position and view
 * camera are the reference they measure from. Player0 boots the fixture and joins a pad player
 * only when none exists, so tests share one session. The out overload also makes a main camera 5
 * units behind the player when none exists, and hands it back so the test can destroy it. Scene
 * objects are often built inactive so that their components are configured before they wake. Tests
 * then step frames with GameFixture.Frames or poll with GameFixture.Run. Rolling builds a far-off
 * avatar on its own session for the animator tests.
 */
using System.Collections.Generic;
using Discord;
using UnityEngine;
using XInputDotNetPure;
using Xunit;

public class LodTests
{
	/// <summary>
	/// Player 0 and its view's reference camera: the test view has no camera child, so the
	/// reference is the main camera, which this makes 5 units behind the player unless another is there.
	/// </summary>
	static PlayerSession Player0(out Camera cam, out GameObject made)
	{
		PlayerSession player = Player0();
		made = null;
		// A camera is made only when the scene has none; otherwise made stays null, and callers
		// pass it to Destroy either way.
		if (Camera.main == null)
		{
			made = Obj("LodMainCam", player.Position + new Vector3(0, 0, -5));
			made.tag = "MainCamera";
			made.AddComponent<Camera>();
		}
		cam = player.GetView().CamManager.ReferenceCamera;
		// Asserted here so the distance maths in the tests never runs on an absent camera.
		Assert.NotNull(cam);
		return player;
	}

	/// <summary>Player 0 (joined on pad two as the press-start menu joins it, unless another test did).</summary>
	static PlayerSession Player0()
	{
		GameFixture.Boot();
		// Joining is skipped when an earlier test already left player 0 in place, since the
		// session can outlast a test.
		if (PlayerSessionManager.GetPlayer(0) == null)
			PadPlayer();
		PlayerSession player = PlayerSessionManager.GetPlayer(0);
		// Player 0's play instance hands it its view on the first ask.
		Assert.NotNull(BubblesGame.BubblesInstance.GetPlayInstance().View);
		Assert.NotNull(player.GetView());
		return player;
	}

	// Objects sit on player 0's focus, so it is the nearest player whoever else has joined.
	[Fact]
	public void HideNearCameraHidesItsTargetsWhileTheViewCameraIsInsideItsScaledRadius()
	{
		PlayerSession player = Player0(out Camera cam, out GameObject made);
		GameObject obj = Obj("HideNear", player.Position);
		GameObject target = Obj("Target", Vector3.zero, obj.transform);
		obj.AddComponent<HideNearCamera>().m_Targets.Add(target);
		// d is the camera's distance from the object, which sits exactly on the player's position.
		float d = (cam.transform.position - player.Position).magnitude;
		// With the test's factor of 0.6 per unit of scale, the radius becomes 2d + 0.6, so the
		// camera is well inside it; for example, d = 5 gives a scale of about 17.67 and a radius
		// of 10.6.
		obj.transform.localScale = VectorUtils.one3 * (2f * d / 0.6f + 1f);
		GameFixture.Frames(1);
		Assert.False(target.activeSelf);
		// Now the radius is 0.5d (2.5 for d = 5), so the camera is outside and the target must
		// come back on.
		obj.transform.localScale = VectorUtils.one3 * (0.5f * d / 0.6f);
		GameFixture.Frames(1);
		Assert.True(target.activeSelf);
		Destroy(obj, made);
	}

	[Fact]
	public void CameraDirectedWindBlowsAlongTheViewCameraInTheVolumeSpaceAtUnitWorldScale()
	{
		PlayerSession player = Player0(out Camera cam, out GameObject made);
		// The parent's scale of 4 checks that the volume ends at unit world scale rather than
		// inheriting the scale.
		GameObject parent = Obj("WindParent", player.Position);
		parent.transform.localScale = new Vector3(4, 4, 4);
		GameObject obj = Obj("Wind", player.Position, parent.transform);
		// Kept inactive until the collider, volume and strength are all in place, so nothing wakes
		// half-configured.
		obj.SetActive(false);
		obj.transform.rotation = Quaternion.Euler(0, 90, 0);
		obj.AddComponent<BoxCollider>();
		WindVolume volume = obj.AddComponent<WindVolume>();
		obj.AddComponent<CameraDirectedWind>().m_Strength = 3f;
		obj.SetActive(true);
		GameFixture.Frames(2);
		// m_Wind is in the volume's local space; turned to world space through the 90 degree yaw,
		// it must equal the camera's forward times the strength of 3.
		Assert.True(Near(obj.transform.TransformDirection(volume.m_Wind), cam.transform.forward * 3f));
		// A lossy scale of one means the volume cancelled the parent's 4, leaving its local scale
		// at a quarter.
		Assert.True(Near(obj.transform.lossyScale, VectorUtils.one3));
		Destroy(parent, made);
	}

	[Fact]
	public void RendererLODHidesPastStartPlusRangeAndShowsWithinStartOfTheNearestPlayer()
	{
		PlayerSession player = Player0();
		GameObject obj = Obj("RendererLOD", player.Position);
		MeshRenderer a = Obj("A", Vector3.zero, obj.transform).AddComponent<MeshRenderer>();
		MeshRenderer b = Obj("B", Vector3.zero, obj.transform).AddComponent<MeshRenderer>();
		// B starts disabled, so the first wait shows the LOD turning renderers on at distance 0,
		// which is inside the start of 10.
		b.enabled = false;
		RendererLOD lod = obj.AddComponent<RendererLOD>();
		lod.m_LODStart = 10f;
		lod.m_LODRange = 5f;
		Assert.True(GameFixture.Run(() => b.enabled, 300));
		// 12 lies between the start of 10 and the start plus range of 15, so nothing changes and
		// both renderers are still on after 300 frames.
		obj.transform.position = player.Position + new Vector3(12, 0, 0);
		GameFixture.Frames(300);
		Assert.True(a.enabled && b.enabled);
		// 16 is past 15, so both renderers go off; each step moves along a different axis, so
		// distance alone decides.
		obj.transform.position = player.Position + new Vector3(0, 16, 0);
		Assert.True(GameFixture.Run(() => !a.enabled && !b.enabled, 300));
		// Back at 12, inside the band, the hidden state holds, because showing needs the object
		// within the start.
		obj.transform.position = player.Position + new Vector3(0, 0, 12);
		GameFixture.Frames(300);
		Assert.False(a.enabled || b.enabled);
		// 9 is under the start of 10, so both renderers come back on.
		obj.transform.position = player.Position + new Vector3(0, 0, 9);
		Assert.True(GameFixture.Run(() => a.enabled && b.enabled, 300));
		Destroy(obj);
	}

	/// <summary>
	/// A state response that refuses to be disabled while m_Held is true, which lets the test hold
	/// the branch on.
	/// </summary>
	class HeldResponse : AvatarStateResponse
	{
		public bool m_Held = true;
		public override bool CanDisable() { return !m_Held; }
	}

	// The near branch goes off (unseen, far band) only once every responder allows it, and comes
	// back with the animator's states, the cached parameters and the joint's pose as they were.
	[Fact]
	public void LODRespondersHoldTheBranchUntilSettledAndRestoreItsAnimationAndPose()
	{
		// Placed 4000 units out along z; the test drives visibility itself through
		// OnVisibilityStateChanged.
		GameObject obj = Obj("LODResponders", new Vector3(0, 0, 4000));
		obj.SetActive(false);
		GameObject near = Obj("Near", Vector3.zero, obj.transform);
		near.AddComponent<AnimationParameterSetter>();
		GameObject animObj = Obj("Anim", Vector3.zero, near.transform);
		Animator anim = animObj.AddComponent<Animator>();
		animObj.AddComponent<LODResponder_Animator>();
		// The oscillator is disabled, but its m_IsDirty flag is what holds the switch below.
		LightOscillator osc = near.AddComponent<LightOscillator>();
		osc.enabled = false;
		near.AddComponent<LODResponder_LightOscillator>();
		near.AddComponent<LODResponderAvatarState>();
		HeldResponse held = Obj("State", Vector3.zero, near.transform).AddComponent<HeldResponse>();
		GameObject joint = Obj("Joint", new Vector3(1, 0, 4000), near.transform);
		Rigidbody body = joint.AddComponent<Rigidbody>();
		// Kinematic so the body stays where the test puts it; while it is awake it holds the
		// switch.
		body.isKinematic = true;
		joint.AddComponent<LODResponder_Joint>();
		var lod = obj.AddComponent<StructuralLOD>();
		lod.m_MinimumRadius = 1;
		lod.m_Branches.Add(new StructuralLOD.LODNode { m_Root = near });
		obj.SetActive(true);
		// Waits until the LOD has measured the branch and found a radius above the minimum of 1.
		Assert.True(GameFixture.Run(() => lod.GetPositionAndRadius().w > 1f));
		// The state, the normalized time of 0.25 and the joint's move set here are what must be
		// restored later.
		anim.Play(Animator.StringToHash("Walk"), 0, 0.25f);
		joint.transform.position = new Vector3(3, 2, 4000);

		// Each 30-frame step below releases one more responder: first the dirty oscillator, then
		// the held state, then the awake body. The branch stays on after each of the first two.
		lod.OnVisibilityStateChanged(false, 1);
		GameFixture.Frames(30);
		Assert.True(near.activeSelf);
		osc.m_IsDirty = false;
		GameFixture.Frames(30);
		Assert.True(near.activeSelf);
		held.m_Held = false;
		GameFixture.Frames(30);
		Assert.True(near.activeSelf);
		body.Sleep();
		Assert.True(GameFixture.Run(() => !near.activeSelf, 60));
		// Going off put the joint back at its starting place, undoing the move to (3, 2, 4000).
		Assert.True(Near(joint.transform.position, new Vector3(1, 0, 4000)));

		// Changed while the branch is off: the Idle play must be undone, and the Speed value, held
		// by the setter, must be applied on return.
		anim.Play(Animator.StringToHash("Idle"), 0, 0f);
		near.GetComponent<AnimationParameterSetter>().SetParameter("Speed", 2.5f);
		lod.OnVisibilityStateChanged(true, 0);
		Assert.True(near.activeSelf);
		Assert.Equal(Animator.StringToHash("Walk"), anim.GetCurrentAnimatorStateInfo(0).fullPathHash);
		Assert.Equal(0.25f, anim.GetCurrentAnimatorStateInfo(0).normalizedTime);
		Assert.Equal(2.5f, anim.GetFloat("Speed"));
		// Turned off while retrying a refused switch, it still switches once back on.
		held.m_Held = true;
		// Refused because the state is held again; toggling obj below interrupts the pending
		// switch.
		lod.OnVisibilityStateChanged(false, 1);
		obj.SetActive(false);
		obj.SetActive(true);
		held.m_Held = false;
		body.Sleep();
		// With nothing holding it now, the switch happens at once, with no frames stepped.
		lod.OnVisibilityStateChanged(false, 1);
		Assert.False(near.activeSelf);
		Destroy(obj);
	}

	// An avatar (claimed by a local session) whose ground speed and state the test sets, as its
	// move controller would; the scaler is off so its bubble count is the test's.
	static Avatar Rolling(out PlayerSession session, out AttractorSet set, out Scaler scaler)
	{
		// Built inactive, so the test can add its wheel or crawler before anything on the avatar
		// wakes.
		GameObject root = Obj("LodAvatar", new Vector3(0, 0, 5000));
		root.SetActive(false);
		GameObject eye = Obj("Eye", new Vector3(0, 1, 5000), root.transform);
		eye.AddComponent<SphereCollider>().radius = 0.5f;
		eye.AddComponent<Rigidbody>().isKinematic = true;
		Avatar avatar = root.AddComponent<Avatar>();
		avatar.m_Eye = eye;
		Obj("Focus", Vector3.zero, root.transform).AddComponent<CameraFocus>();
		set = Obj("Set", Vector3.zero, root.transform).AddComponent<AttractorSet>();
		scaler = Obj("Scaler", Vector3.zero, root.transform).AddComponent<Scaler>();
		scaler.enabled = false;
		// A separate session with id 23, so player 0's session is left untouched.
		session = new GameObject("LodSession").AddComponent<PlayerSession>();
		session.m_PlayerID = 23;
		session.Init();
		// Assigned while the avatar is still inactive; the tests activate it themselves.
		session.AssignGameObject(root);
		return avatar;
	}

	[Fact]
	public void LightLODTakesItsOwnLightWhenNoneIsSet()
	{
		GameFixture.Boot();
		GameObject go = new GameObject("LODLight");
		Light light = go.AddComponent<Light>();
		LightLOD lod = go.AddComponent<LightLOD>();
		// No light was assigned, so the LOD must have picked up the Light on its own object.
		Assert.Same(light, lod.m_Light);
		Object.DestroyImmediate(go);
	}

	[Fact]
	public void WheelSpinsAtGroundSpeedOverItsCircumferenceDecaysInTheAirAndStopsWithTheAvatar()
	{
		Avatar avatar = Rolling(out PlayerSession session, out AttractorSet set, out Scaler scaler);
		GameObject wheelObj = Obj("Wheel", Vector3.zero, avatar.transform);
		WheelAnimator wheel = wheelObj.AddComponent<WheelAnimator>();
		// A radius of 0.5 gives a circumference of π, so a ground speed of π gives the spin rate
		// of 1 (speed over circumference) asserted below.
		wheel.m_WheelRad = 0.5f;
		Obj("Node", Vector3.zero, wheelObj.transform).AddComponent<NodeAnimator>();
		avatar.gameObject.SetActive(true);
		// Runs after activation so that the wheel and node added to the avatar are included.
		avatar.ResetChildObjects();
		GameFixture.Frames(2);
		avatar.GroundSpeed = Mathf.PI;
		avatar.State.Enable(AvatarStateFlag.OnGround);
		GameFixture.Frames(2);
		Assert.Equal(1f, wheel.WheelSpinRate, 3);
		// Off the ground, the rate decays from 1; after 60 frames it is expected at e^-0.6, about
		// 0.549.
		avatar.State.Disable(AvatarStateFlag.OnGround);
		GameFixture.Frames(60);
		Assert.Equal(Mathf.Exp(-0.6f), wheel.WheelSpinRate, 2);
		// Zero ground speed stops the wheel outright within one frame, rather than through decay.
		avatar.GroundSpeed = 0f;
		GameFixture.Frames(1);
		Assert.Equal(0f, wheel.WheelSpinRate);
		Destroy(avatar.gameObject, session.gameObject);
	}

	[Fact]
	public void CaterpillarCrawlsAtHalfSpeedBelowItsBubbleMinimumAndSlowsInTheFirstHalfOfItsCycleAbove()
	{
		Avatar avatar = Rolling(out PlayerSession session, out AttractorSet set, out Scaler scaler);
		// Reference values: below the bubble minimum, the max speed is half of 4, which is 2, and
		// the animation runs at its base of 2.
		set.m_MaxVelocity = 4f;
		GameObject crawlObj = Obj("Crawl", Vector3.zero, avatar.transform);
		var crawl = crawlObj.AddComponent<CaterpillarSpeedAnimator>();
		crawl.m_BaseAnimationSpeed = 2f;
		Obj("Node", new Vector3(0, 0.25f, 0), crawlObj.transform).AddComponent<NodeAnimator>();
		avatar.gameObject.SetActive(true);
		avatar.ResetChildObjects();
		GameFixture.Frames(2);
		Assert.Equal(2f, set.GetCurrentMaxSpeed(), 3);
		Assert.Equal(2f, crawl.m_AnimationSpeed);
		// Twice the minimum of 5 bubbles or more, at the start of the cycle: the slow phase at full
		// strength, and the eye lifted to the root node's height.
		scaler.m_BubbleCount = 20;
		GameFixture.Frames(1);
		// At full slow strength, both drop to a tenth: 0.4 of the velocity 4, and 0.2 of the base
		// 2.
		Assert.Equal(0.4f, set.GetCurrentMaxSpeed(), 3);
		Assert.Equal(0.2f, crawl.m_AnimationSpeed, 3);
		Assert.Equal(0.75f, set.m_EyeHeight, 3);
		Destroy(avatar.gameObject, session.gameObject);
	}

	[Fact]
	public void ThirdPersonCameraMk3OrbitsTheFocusAtItsClampedDistanceAndPitch()
	{
		GameObject root = Obj("LodView", Vector3.zero);
		// The view root stays inactive until the camera, input map and controller are in place.
		root.SetActive(false);
		GameView view = root.AddComponent<GameView>();
		Camera cam = Obj("Cam", Vector3.zero, root.transform).AddComponent<Camera>();
		InputMap map = root.AddComponent<InputMap>();
		// Disabled with no definitions; only the Look axis is added for the controller to read.
		map.enabled = false;
		map.m_Definitions = new List<InputMapDefinition>();
		map.AddInputView(new InputAxis2D { m_Name = "Look" });
		// Starts 12 units from the focus at z = 20, farther out than the controller allows.
		GameObject ctl = Obj("Mk3", new Vector3(0, 0, 8), root.transform);
		ctl.AddComponent<Rigidbody>().isKinematic = true;
		view.m_InitialCameraController = ctl.AddComponent<ThirdPersonCameraMk3>();
		PlayerSession player = new GameObject("LodSession").AddComponent<PlayerSession>();
		player.m_PlayerID = 24;
		player.Init();
		GameObject focus = Obj("Focus", new Vector3(0, 0, 20));
		focus.AddComponent<CameraFocus>().m_primary = true;
		// Given the focus first; the view root is then switched on and assigned to the same
		// session.
		player.AssignGameObject(focus);
		root.SetActive(true);
		player.AssignGameObject(root);
		GameFixture.Frames(60);
		// 12 units out is pulled in to 7 + 2, on the orbit pitch of -20 degrees below the focus.
		Vector3 off = ctl.transform.position - focus.transform.position;
		// 9 is the clamped distance, and the vertical offset is -9 · sin 20°, about -3.08.
		Assert.Equal(9f, off.magnitude, 2);
		Assert.Equal(-9f * Mathf.Sin(20f * Mathf.Deg2Rad), off.y, 2);
		// x stays 0, so the orbit stays in the plane through the start point and the focus.
		Assert.Equal(0f, off.x, 3);
		// The view camera follows the body's place through its smoothing.
		Assert.True(GameFixture.Run(() => Near(cam.transform.position, ctl.transform.position, 0.05f), 600));
		Destroy(root, player.gameObject, focus);
	}
}
