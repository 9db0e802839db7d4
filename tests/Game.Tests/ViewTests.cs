/*
 * Builds small GameObject setups for view, camera, transform, animation, LOD, spline and ripple
 * components, runs frames through GameFixture and asserts the poses, materials, layers and
 * activation states that result. Most tests keep the root inactive while they add components and
 * set fields, and only activate it at the end, so enable and start logic sees the finished setup.
 * The view tests share Rig, which gives the player its primary focus before the view root is
 * assigned, so the claim of the view finds a focus. Each test destroys what it created so that
 * later tests start without leftovers.
 */
using System.Collections.Generic;
using Discord;
using UnityEngine;
using Xunit;

public class ViewTests
{
	// A claimed view rig (as CameraTests builds it) with an input map holding the Look axis.
	static GameObject Rig(int id, Vector3 focusAt, out GameView view, out Camera cam, out PlayerSession player, out GameObject focus)
	{
		// The root starts inactive so that GameView and InputMap do not run their enable logic
		// until the caller has added its controller and activated the root.
		GameObject root = Obj("TestView", Vector3.zero);
		root.SetActive(false);
		view = root.AddComponent<GameView>();
		cam = Obj("Cam", Vector3.zero, root.transform).AddComponent<Camera>();
		InputMap map = root.AddComponent<InputMap>();
		// The map is disabled and given an empty definition list, so the Look axis added next is
		// the only input view it holds.
		map.enabled = false;
		map.m_Definitions = new List<InputMapDefinition>();
		map.AddInputView(new InputAxis2D { m_Name = "Look" });
		player = new GameObject("TestSession").AddComponent<PlayerSession>();
		// The ID is set before Init because Init is the first call that can use it.
		player.m_PlayerID = id;
		player.Init();
		focus = Obj("Focus", focusAt);
		// Only this focus is primary. It is assigned to the player here, before the caller assigns
		// the view root, so the view already has a focus when it is claimed.
		focus.AddComponent<CameraFocus>().m_primary = true;
		player.AssignGameObject(focus);
		return root;
	}

	[Fact]
	public void LevelExitCameraShowsItsPoseAndTheLensOfItsDisabledChildCamera()
	{
		// The exit camera stands at (3, 4, -5) facing +x. The camera on its child has a 35° lens
		// and must be disabled, with only its lens copied to the view camera.
		GameObject root = Rig(20, new Vector3(0, 0, 5), out GameView view, out Camera cam, out PlayerSession player, out GameObject focus);
		GameObject exitObj = Obj("Exit", new Vector3(3, 4, -5), root.transform);
		exitObj.transform.rotation = Quaternion.LookRotation(new Vector3(1, 0, 0));
		Camera dummy = Obj("Dummy", Vector3.zero, exitObj.transform).AddComponent<Camera>();
		dummy.fieldOfView = 35f;
		var exit = exitObj.AddComponent<LevelExitCamera>();
		root.SetActive(true);
		// Assigning the active root to the player is the claim that starts the view.
		player.AssignGameObject(root);
		view.SwitchCamera(exit, 0f);
		GameFixture.Frames(2);
		Assert.False(dummy.enabled);
		Assert.True(Near(cam.transform.position, new Vector3(3, 4, -5)));
		Assert.True(Near(cam.transform.forward, new Vector3(1, 0, 0)));
		Assert.Equal(35f, cam.fieldOfView, 3);
		// Every test destroys its objects here so that later tests start with an empty scene.
		Destroy(root, player.gameObject, focus);
	}

	[Fact]
	public void ClaimingAViewAppliesTheLevelsSkyDefinitionToItsCamera()
	{
		// The sky definition is never linked to the view, so the claim has to find it in the scene
		// by itself.
		GameObject root = Rig(23, Vector3.zero, out GameView view, out Camera cam, out PlayerSession player, out GameObject focus);
		SkyDefinition sky = new GameObject("Sky").AddComponent<SkyDefinition>();
		sky.m_SkyBox = new Material((Shader)null);
		sky.m_FogEnabled = true;
		sky.m_FogDensity = 0.05f;
		root.SetActive(true);
		player.AssignGameObject(root);
		// The same material instance must appear on a Skybox component of the view camera.
		Assert.Same(sky.m_SkyBox, cam.GetComponent<Skybox>().material);
		Assert.Equal(CameraClearFlags.Skybox, cam.clearFlags);
		Assert.True(RenderSettings.fog);
		Assert.Equal(0.05f, RenderSettings.fogDensity);
		// After the skybox and fog are cleared, a direct Apply must undo each setting. The frame
		// that follows lets the Skybox component's removal take effect.
		sky.m_SkyBox = null;
		sky.m_FogEnabled = false;
		sky.Apply(cam);
		GameFixture.Frames(1);
		Assert.Null(cam.GetComponent<Skybox>());
		Assert.Equal(CameraClearFlags.SolidColor, cam.clearFlags);
		Assert.False(RenderSettings.fog);
		Destroy(root, player.gameObject, focus, sky.gameObject);
	}

	[Fact]
	public void ThirdPersonCameraPullsInToItsOuterDistanceFromTheFocus()
	{
		// The focus is 40 units away along z, so the camera has a long way to close. 400 frames
		// give it time to settle.
		GameObject root = Rig(21, new Vector3(0, 0, 40), out GameView view, out Camera cam, out PlayerSession player, out GameObject focus);
		var third = Obj("Third", Vector3.zero, root.transform).AddComponent<ThirdPersonCamera>();
		view.m_InitialCameraController = third;
		root.SetActive(true);
		player.AssignGameObject(root);
		GameFixture.Frames(400);
		Vector3 flat = focus.transform.position - cam.transform.position;
		// Setting y to zero measures only the horizontal gap. That gap minus the focus-follow
		// radius must settle near 15 with the camera looking at the focus.
		flat.y = 0;
		Assert.InRange(flat.magnitude - view.CamManager.FocusFollow.Radius, 14.5f, 15.5f);
		Assert.True(Vector3.Dot(cam.transform.forward, flat.normalized) > 0.99f);
		Destroy(root, player.gameObject, focus);
	}

	[Fact]
	public void TransformHelpersCopyFollowAndProxyWorldPoseAndScale()
	{
		// The parent sits at x 100 with scale 2. The model sits at (105, 1, 0) with scale 4, and
		// it is the world pose that the helpers must reproduce.
		GameObject parent = Obj("Parent", new Vector3(100, 0, 0));
		parent.transform.localScale = new Vector3(2, 2, 2);
		GameObject model = Obj("Model", new Vector3(105, 1, 0));
		model.transform.localScale = new Vector3(4, 4, 4);
		GameObject copy = Obj("Copy", Vector3.zero, parent.transform);
		// The copy stays inactive until m_Model is set. Enabling it then copies the world pose: a
		// world scale of 4 under a parent of scale 2 gives a local scale of 2.
		copy.SetActive(false);
		copy.AddComponent<TransformCopier>().m_Model = model;
		copy.SetActive(true);
		Assert.True(Near(copy.transform.position, new Vector3(105, 1, 0)));
		Assert.True(Near(copy.transform.localScale, new Vector3(2, 2, 2)));

		GameObject proxied = Obj("Proxied", Vector3.zero, parent.transform);
		// The proxy is on copy, whose world scale is 2 × 2 = 4. After one frame, proxied must
		// carry that world position and world scale.
		copy.AddComponent<TransformProxy>().m_Target = proxied;
		GameObject lerper = Obj("Lerper", new Vector3(100, 0, 0));
		var lerp = lerper.AddComponent<TransformLerper>();
		lerp.m_Target = model.transform;
		// Starting from (100, 0, 0), one frame at speed 6 must cover a tenth of the (5, 1, 0) gap,
		// which gives (100.5, 0.1, 0).
		lerp.m_LerpPositionSpeed = 6;
		GameObject scaled = Obj("Scaled", Vector3.zero, parent.transform);
		scaled.transform.localScale = new Vector3(3, 3, 3);
		// The local scale of 3 is multiplied by the base parent's scale of 2, so it must become 6.
		scaled.AddComponent<AutoScaler>().m_BaseParent = parent;
		GameFixture.Frames(1);
		Assert.True(Near(proxied.transform.position, new Vector3(105, 1, 0)));
		Assert.True(Near(proxied.transform.lossyScale, new Vector3(4, 4, 4)));
		Assert.True(Near(lerper.transform.position, new Vector3(100.5f, 0.1f, 0), 0.02f));
		Assert.True(Near(scaled.transform.localScale, new Vector3(6, 6, 6)));
		// Destroying parent also removes copy, proxied and scaled, which are its children.
		Destroy(parent, model, lerper);
	}

	[Fact]
	public void PositionAnimatorEasesBetweenItsTargetsWhileItsBehaviourTogglesIt()
	{
		GameObject obj = Obj("Mover", new Vector3(200, 0, 0));
		obj.AddComponent<Rigidbody>().isKinematic = true;
		var anim = obj.AddComponent<PositionAnimator>();
		// The targets lie 10 units apart. After 30 frames the mover must be near the midpoint, and
		// 32 frames later it must sit at 210.
		anim.m_Targets = new List<Vector3> { new Vector3(210, 0, 0), new Vector3(200, 0, 0) };
		anim.m_Speed = 10;
		GameFixture.Frames(30);
		Assert.InRange(obj.transform.position.x, 204f, 206f);
		GameFixture.Frames(32);
		Assert.True(Near(obj.transform.position, new Vector3(210, 0, 0), 0.05f));

		// The behaviour must turn the animator off within two frames, hold the position still for
		// 30 frames, then turn it back on within 90 frames.
		var behaviour = obj.AddComponent<PositionAnimatorBehavior>();
		behaviour.m_AnimatedObject = obj;
		GameFixture.Frames(2);
		Assert.False(anim.enabled);
		float x = obj.transform.position.x;
		GameFixture.Frames(30);
		Assert.Equal(x, obj.transform.position.x);
		Assert.True(GameFixture.Run(() => anim.enabled, 90));
		Destroy(obj);
	}

	[Fact]
	public void BrokenJointPieceTakesTheMaskLayerAndLeavesItsBreakableParents()
	{
		// The chain is holder > outer > piece > shard. Both outer and piece carry a break handler,
		// and holder has none.
		GameObject holder = Obj("Holder", Vector3.zero);
		GameObject outer = Obj("Outer", Vector3.zero, holder.transform);
		outer.AddComponent<JointBreakHandler>();
		GameObject piece = Obj("Piece", Vector3.zero, outer.transform);
		GameObject shard = Obj("Shard", Vector3.zero, piece.transform);
		// A mask of 1 << 9 is read as layer 9, and that layer must reach the piece and its child
		// shard.
		piece.AddComponent<JointBreakHandler>().m_SwitchToLayer = 1 << 9;
		// The broken piece must move up past outer, which also has a handler, and land under
		// holder.
		piece.SendMessage("OnJointBreak", 50f);
		Assert.Same(holder.transform, piece.transform.parent);
		Assert.Equal(9, piece.layer);
		Assert.Equal(9, shard.layer);

		// A zero mask must leave outer on layer 3. Outer must stay under holder, the nearest
		// ancestor without a handler.
		outer.GetComponent<JointBreakHandler>().m_SwitchToLayer = 0;
		outer.layer = 3;
		outer.SendMessage("OnJointBreak", 50f);
		Assert.Same(holder.transform, outer.transform.parent);
		Assert.Equal(3, outer.layer);
		Destroy(holder);
	}

	[Fact]
	public void ChristmasLightsTradeTheTwoChangersBetweenTheirGroupsAtTheSwitchRate()
	{
		GameObject root = Obj("Lights", Vector3.zero);
		root.SetActive(false);
		Material red = new Material((Shader)null), green = new Material((Shader)null);
		// A carries red and B carries green, which makes two groups of one object each.
		GameObject a = Obj("A", Vector3.zero, root.transform), b = Obj("B", Vector3.zero, root.transform);
		a.AddComponent<MeshRenderer>().sharedMaterial = red;
		b.AddComponent<MeshRenderer>().sharedMaterial = green;
		var redChanger = Obj("RedChanger", Vector3.zero).AddComponent<MaterialChanger>();
		var greenChanger = Obj("GreenChanger", Vector3.zero).AddComponent<MaterialChanger>();
		redChanger.m_MaterialOverride = red;
		greenChanger.m_MaterialOverride = green;
		var switcher = root.AddComponent<ChristmasLightSwitcher>();
		switcher.m_SwitchRate = 0.5f;
		switcher.m_MaterialChangers = new[] { redChanger, greenChanger };
		root.SetActive(true);
		GameFixture.Frames(2);
		// After two frames each changer targets the object that does not hold its own material.
		// After 31 more frames at rate 0.5, the groups must have swapped.
		Assert.Equal(new[] { b }, redChanger.m_TargetObjects);
		Assert.Equal(new[] { a }, greenChanger.m_TargetObjects);
		GameFixture.Frames(31);
		Assert.Equal(new[] { a }, redChanger.m_TargetObjects);
		Assert.Equal(new[] { b }, greenChanger.m_TargetObjects);
		Destroy(root, redChanger.gameObject, greenChanger.gameObject);
	}

	[Fact]
	public void FollowCameraChasesItsHeightAndDistanceWhichATriggerZoneSwapsAndRestores()
	{
		Camera cam = Obj("FollowCam", new Vector3(300, 15, -30)).AddComponent<Camera>();
		// The MainCamera tag is the only link between this camera and the follower.
		cam.gameObject.tag = "MainCamera";
		GameObject man = Obj("Man", new Vector3(300, 0, 0));
		var follow = man.AddComponent<CameraFollow>();
		man.AddComponent<SphereCollider>();
		GameFixture.Frames(120);
		// The camera settles 15 above the man and 10 behind him, at (300, 15, -10). Its forward
		// points at (300, 7.5, 0), which gives the direction (0, -7.5, 10).
		Assert.True(Near(cam.transform.position, new Vector3(300, 15, -10), 0.05f));
		Assert.True(Near(cam.transform.forward, (new Vector3(0, -7.5f, 10)).normalized, 0.01f));

		GameObject zone = Obj("Zone", new Vector3(300, 0, 0));
		zone.AddComponent<BoxCollider>().isTrigger = true;
		var mover = zone.AddComponent<CameraMover>();
		mover.m_AttractorMan = man;
		// The man entering the zone must switch the follower to height 10 and target height 2.
		Physics.Touch(zone.GetComponent<Collider>(), man.GetComponent<Collider>());
		GameFixture.Frames(2);
		Assert.Equal(10f, follow.m_DesiredHeight);
		Assert.Equal(2f, follow.m_DesiredTargetHeight);
		// A second collider entering meanwhile does not make the swapped values the originals.
		Collider other = Obj("Other", new Vector3(300, 0, 0)).AddComponent<SphereCollider>();
		Physics.Touch(zone.GetComponent<Collider>(), other);
		GameFixture.Frames(2);
		// Only when both colliders have left must the original values of 15 and 7.5 come back.
		Physics.Separate(zone.GetComponent<Collider>(), man.GetComponent<Collider>());
		Physics.Separate(zone.GetComponent<Collider>(), other);
		GameFixture.Frames(2);
		Assert.Equal(15f, follow.m_DesiredHeight);
		Assert.Equal(7.5f, follow.m_DesiredTargetHeight);
		Destroy(zone, man, other.gameObject, cam.gameObject);
	}

	[Fact]
	public void LODVisManagerRoutesEachResponderToItsIdealOrFittingSet()
	{
		GameObject manObj = Obj("LODVis", Vector3.zero);
		manObj.SetActive(false);
		var manager = manObj.AddComponent<LODVisManager>();
		// Set 0 accepts objects up to size 5. Set 1 keeps default values and is the one
		// LODOverride names.
		manager.m_Sets = new[] { new LODSphereSet { m_MaxObjectSize = 5 }, new LODSphereSet() };
		manObj.SetActive(true);
		GameObject parent = Obj("Override", Vector3.zero);
		parent.AddComponent<LODOverride>().m_IdealLODSet = 1;
		GameObject small = Obj("Small", Vector3.zero, parent.transform);
		small.SetActive(false);
		var lod = small.AddComponent<StructuralLOD>();
		// The top 8 bits of a handle give the set index. Without m_ParentCanOverride the responder
		// goes to set 0.
		Assert.Equal(0u, LODVisManager.AddResponder(lod) >> 24);
		lod.m_ParentCanOverride = true;
		uint handle = LODVisManager.AddResponder(lod);
		Assert.Equal(1u, handle >> 24);
		LODVisManager.RemoveResponder(handle);
		Destroy(manObj, parent);
		// Once the manager is destroyed, AddResponder returns uint.MaxValue as its handle.
		Assert.Equal(uint.MaxValue, LODVisManager.AddResponder(lod));
	}

	[Fact]
	public void LODRespondersHoldTheNearBranchUntilTheyAllowAndReparentTheirChildAcross()
	{
		// The camera starts 10 units from the object, a distance at which the near branch must be
		// shown.
		Camera cam = Obj("LODCam", new Vector3(0, 0, 3000)).AddComponent<Camera>();
		GameObject obj = Obj("LODObject", new Vector3(0, 0, 3010));
		obj.SetActive(false);
		GameObject near = Obj("Near", Vector3.zero, obj.transform), off = Obj("Off", Vector3.zero, obj.transform);
		off.SetActive(false);
		GameObject parked = Obj("Parked", Vector3.zero), child = Obj("Child", Vector3.zero, near.transform);
		Rigidbody body = near.AddComponent<Rigidbody>();
		near.AddComponent<LODResponder_RigidBody>();
		var reparent = near.AddComponent<ReparenterLODResponder>();
		reparent.m_DisabledParent = parked.transform;
		reparent.m_TargetChild = child.transform;
		var lod = obj.AddComponent<StructuralLOD>();
		lod.m_MinimumRadius = 1;
		lod.m_OffNode = off;
		lod.m_Branches.Add(new StructuralLOD.LODNode { m_Root = near });
		obj.SetActive(true);
		// The wait continues until the LOD reports a radius above its minimum of 1 before the
		// object is registered with the set.
		Assert.True(GameFixture.Run(() => lod.GetPositionAndRadius().w > 1f));
		var set = new LODSphereSet();
		// This set is driven by hand: enable it at index 0, add the responder, apply the pending
		// indexes, then update the camera once before and once after a frame.
		set.OnEnable(0);
		set.AddResponder(lod);
		set.ApplyNewIndexes();
		set.UpdateCamera(cam);
		GameFixture.Frames(1);
		set.UpdateCamera(cam);
		Assert.True(near.activeSelf);

		// At 500 units away the object is far, but the awake rigidbody must keep the near branch
		// shown for 30 frames.
		cam.transform.position = new Vector3(0, 0, 3500);
		GameFixture.Frames(1);
		set.UpdateCamera(cam);
		GameFixture.Frames(30);
		Assert.True(near.activeSelf);
		Assert.False(off.activeSelf);
		// Once the body sleeps, the switch may happen. The off node appears, near hides, and the
		// child is moved to parked and stays active there.
		body.Sleep();
		Assert.True(GameFixture.Run(() => off.activeSelf, 60));
		Assert.False(near.activeSelf);
		Assert.Same(parked.transform, child.transform.parent);
		Assert.True(child.activeInHierarchy);

		// Moving the camera back must restore near and return the child under near.
		cam.transform.position = new Vector3(0, 0, 3000);
		GameFixture.Frames(1);
		set.UpdateCamera(cam);
		Assert.True(GameFixture.Run(() => near.activeSelf, 60));
		Assert.Same(near.transform, child.transform.parent);
		set.OnDisable();
		Destroy(obj, parked, cam.gameObject);
	}

	/// <summary>
	/// Records how many visibility callbacks arrive and the last distance band. It always asks for
	/// set 0 and ignores handle changes.
	/// </summary>
	class SlotProbe : ILODResponder
	{
		public Vector4 m_Sphere;
		public int m_Calls, m_Band = -1;
		public Vector4 GetPositionAndRadius() { return m_Sphere; }
		public void OnVisibilityStateChanged(bool isVisible, int distanceBand) { ++m_Calls; m_Band = distanceBand; }
		public void OnIndexChanged(uint newHandle) { }
		public int GetIdealLODSet() { return 0; }
	}

	[Fact]
	public void LODSphereSetHandsAMovedResponderItsOwnQueuedStateAndItsFirstState()
	{
		Camera cam = Obj("SetCam", new Vector3(0, 0, 5000)).AddComponent<Camera>();
		var set = new LODSphereSet();
		set.OnEnable(0);
		set.UpdateCamera(cam);
		// The probe called gone is 10 units from the camera and far is 100 units away, both with
		// radius 1.
		SlotProbe gone = new SlotProbe { m_Sphere = new Vector4(0, 0, 5010, 1) }, far = new SlotProbe { m_Sphere = new Vector4(0, 0, 5100, 1) };
		uint handle = set.AddResponder(gone);
		set.ApplyNewIndexes();
		set.AddResponder(far);
		GameFixture.Frames(1);
		// far moves into slot 0 with its queued change (band 2) and its first state still due.
		set.RemoveResponder(handle);
		set.ApplyNewIndexes();
		set.UpdateCamera(cam);
		// Two calls show that far received both its queued band-2 change and its first state,
		// rather than the state gone left in slot 0.
		Assert.Equal((2, 2), (far.m_Calls, far.m_Band));
		set.OnDisable();
		Destroy(cam.gameObject);
	}

	// Claimed with the view before their Start: activation must find the player's focus. A threat
	// beside a moving player leaves the heading to the auto-tracking (Mk4: due with a threat near).
	[Fact]
	public void LaterThirdPersonCamerasActivateWithTheClaimTurnToTheFocusAndKeepTheHeadingPastAThreat()
	{
		Boot();
		// MusicSync is created only if none exists, and only a copy created here is destroyed at
		// the end.
		MusicSync music = Singleton<MusicSync>.Exists ? null : new GameObject("Music").AddComponent<MusicSync>();
		foreach (System.Type type in new[] { typeof(ThirdPersonCameraMk2), typeof(ThirdPersonCameraMk4) })
		{
			GameObject root = Rig(22, new Vector3(0, 0, 20), out GameView view, out Camera cam, out PlayerSession player, out GameObject focus);
			// The controller starts at (0, 2, 10), halfway to the focus at (0, 0, 20), and within
			// 120 frames it must turn to face the focus.
			GameObject ctl = Obj(type.Name, new Vector3(0, 2, 10), root.transform);
			view.m_InitialCameraController = (CameraMonoBehaviour)ctl.AddComponent(type);
			root.SetActive(true);
			player.AssignGameObject(root);
			GameFixture.Frames(120);
			Vector3 look = (focus.transform.position - cam.transform.position).normalized;
			Assert.True(Vector3.Dot(cam.transform.forward, look) > 0.95f, type.Name);
			// The threat is a non-primary focus placed 8 units to the +x side. It is parented to
			// the focus, so it moves along with it.
			Obj("Threat", focus.transform.position + new Vector3(8, 0, 0), focus.transform).AddComponent<CameraFocus>();
			// The loop step runs one frame after each move. Over 200 frames the focus travels 10
			// units along z, and the camera must keep facing +z.
			for (int i = 0; i < 200; ++i, GameFixture.Frames(1))
				focus.transform.position += new Vector3(0, 0, 0.05f);
			Assert.True(cam.transform.forward.z > 0.95f, type.Name);
			Destroy(root, player.gameObject, focus);
		}
		if (music != null)
			Destroy(music.gameObject);
	}

	[Fact]
	public void SkyBlendImageColourAndAnimatorFollowTheirDrivers()
	{
		GameObject ground = Obj("Ground", Vector3.zero);
		ground.SetActive(false);
		var effects = ground.AddComponent<MusicStemGroundEffects>();
		GameObject obj = Obj("Drivers", Vector3.zero);
		var sky = obj.AddComponent<SkyColourChanger>();
		sky.m_GroundEffect = effects;
		// The blend of 3 set on the changer must reach the ground effect as 1.
		sky.m_SkyColourBlend = 3f;
		var image = obj.AddComponent<UnityEngine.UI.Image>();
		var tint = obj.AddComponent<ImageAnimator>();
		tint.m_TargetImage = image;
		tint.m_SourceColour = Color.green;
		var animator = obj.AddComponent<Animator>();
		var enabler = obj.AddComponent<AnimationEnabler>();
		enabler.m_Animator = animator;
		GameFixture.Frames(1);
		// Red is written between frames, and the animator must put its green source colour back on
		// the next frame.
		image.color = Color.red;
		GameFixture.Frames(1);
		Assert.Equal(1f, effects.m_SkyColourBlend);
		Assert.Equal(Color.green, image.color);
		// The animator follows the enabler's enabled state at once, with no frame in between.
		enabler.enabled = false;
		Assert.False(animator.enabled);
		enabler.enabled = true;
		Assert.True(animator.enabled);
		Destroy(obj, ground);
	}

	[Fact]
	public void SplineTrackMeasuresItsPointsAndMapsPositionsOntoTheCurve()
	{
		GameObject track = Obj("Track", new Vector3(400, 0, 0));
		var spline = track.AddComponent<SplineTrack>();
		// A track with no points is not valid. MarkAsDirty measures the four points added next.
		Assert.False(spline.IsValid);
		SplinePoint[] points = new SplinePoint[4];
		for (int i = 0; i < 4; ++i)
			points[i] = Obj("P" + i, new Vector3(400 + 10 * i, 0, 0), track.transform).AddComponent<SplinePoint>();
		spline.MarkAsDirty();
		Assert.True(spline.IsValid);
		Assert.Equal(30f, spline.Length, 3);
		Assert.True(Near(points[1].transform.forward, new Vector3(1, 0, 0)));
		int seg = 0;
		float ratio = 0;
		// Distance 15 falls halfway along segment 1, which runs from 410 to 420, so GetPos must
		// return (415, 0, 0).
		Assert.True(Near(spline.GetPos(15f, ref seg, ref ratio), new Vector3(415, 0, 0), 0.05f));
		Assert.Equal(1, seg);
		// The query point lies 3 above the curve. It must drop straight down to (416, 0, 0), which
		// is 16 units along the track on segment 1.
		Assert.True(spline.GetNearestPoint(new Vector3(416, 3, 0), out Vector3 res, out float along, out int segment));
		Assert.Equal(1, segment);
		Assert.Equal(16f, along, 2);
		Assert.True(Near(res, new Vector3(416, 0, 0), 0.05f));
		Destroy(track);
	}

	[Fact]
	public void BlobjectRippleHopsItsPiecesOutOverTheGroundWhenTriggered()
	{
		GameObject ground = Obj("Ground", new Vector3(500, -1, 0));
		// The box is centred at -1 and is 2 tall, so its top face is at y 0.
		ground.AddComponent<BoxCollider>().size = new Vector3(40, 2, 40);
		GameObject obj = Obj("Ripple", new Vector3(500, 0, 0));
		var ripple = obj.AddComponent<BlobjectRipple>();
		ripple.m_Count = 4;
		// A mask of ~0 tests every layer. The flat curve with value 1 makes every hop 1 unit high.
		ripple.m_TestMask = ~0;
		ripple.m_HopHeight = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
		GameFixture.Frames(6);
		// After a few frames the four pieces exist, are hidden, and rest on the ground top at y 0.
		Assert.Equal(4, obj.transform.childCount);
		Transform piece = obj.transform.GetChild(0);
		Assert.False(piece.gameObject.activeSelf);
		Assert.Equal(0f, piece.position.y, 3);
		// The trigger shows the piece at hop height 1 above the ground. The piece must hide again
		// within 120 frames.
		obj.SendMessage("OnTriggerEnter");
		Assert.True(GameFixture.Run(() => piece.gameObject.activeSelf, 30));
		Assert.Equal(1f, piece.position.y, 3);
		Assert.True(GameFixture.Run(() => !piece.gameObject.activeSelf, 120));
		Destroy(obj, ground);
	}
}
