/*
 * Checks the camera stack by building a scene in code rather than loading one. Rig makes an
 * inactive GameView root with a Unity camera child, and Controller adds camera controllers under
 * it. Player makes a PlayerSession whose primary CameraFocus the view follows once the session is
 * assigned the root. Tests set fields such as m_InitialCameraController before activating the
 * root, then step frames with GameFixture.Frames and assert on the camera's transform, rect or
 * culling mask. Each test destroys what it built so that player ids and view lookups do not leak
 * into later tests.
 */
using System.Collections.Generic;
using Discord;
using UnityEngine;
using Xunit;

public class CameraTests
{
	// A view rig as a level would hold it: GameView root, the Unity camera and the controllers as children.
	static GameObject Rig(out GameView view, out Camera cam)
	{
		// The fixture is booted before anything else so the managers the view and session rely on
		// exist when their components wake.
		GameFixture.Boot();
		GameObject root = new GameObject("TestView");
		// Keeping the root inactive defers the GameView's Awake, so it only runs once the caller
		// has added the camera and set the initial controller and then activates the root.
		root.SetActive(false);
		view = root.AddComponent<GameView>();
		cam = new GameObject("Cam").AddComponent<Camera>();
		// Parenting with worldPositionStays false keeps the camera at the root's local origin,
		// which with an untransformed root is the world origin the billboard test relies on.
		cam.transform.SetParent(root.transform, false);
		return root;
	}

	/// <summary>
	/// Makes a controller of type T as a named child of the rig root, placed at a world position
	/// before the component is added.
	/// </summary>
	static T Controller<T>(GameObject root, Vector3 at) where T : CameraMonoBehaviour
	{
		GameObject obj = new GameObject(typeof(T).Name);
		obj.transform.SetParent(root.transform, false);
		obj.transform.position = at;
		return obj.AddComponent<T>();
	}

	// A local player (not through the session manager) whose focus module follows one primary focus.
	static PlayerSession Player(int id, Vector3 focusAt, out GameObject focus)
	{
		// The id is set before Init, and the view lookups in the tests query by this same id.
		PlayerSession session = new GameObject("TestSession").AddComponent<PlayerSession>();
		session.m_PlayerID = id;
		session.Init();
		focus = new GameObject("Focus");
		focus.transform.position = focusAt;
		// Only a focus marked primary is the one the session's FocusFollow module tracks in these
		// tests.
		focus.AddComponent<CameraFocus>().m_primary = true;
		session.AssignGameObject(focus);
		return session;
	}

	[Fact]
	public void ClaimedViewPointsItsCameraAtThePlayerThroughTheInitialController()
	{
		GameObject root = Rig(out GameView view, out Camera cam);
		// The fixed tracker sits at (0, 5, -10), and the camera is expected to take that position
		// and aim at the focus.
		var tracker = Controller<BasicFixedTrackingCamera>(root, new Vector3(0, 5, -10));
		view.m_InitialCameraController = tracker;
		// Activation wakes the view with the initial controller already set, and IsValid confirms
		// the rig was accepted.
		root.SetActive(true);
		Assert.True(view.IsValid);
		PlayerSession player = Player(4, new Vector3(10, 1, 0), out GameObject focus);
		// Assigning the view root to the session is what claims the view for player 4 and hands it
		// the player's FocusFollow.
		player.AssignGameObject(root);
		// A few frames let the claim settle and the controller drive the camera at least once.
		GameFixture.Frames(3);

		Assert.Same(view, GameViewManager.Instance.GetFirstPlayerView(4));
		Assert.Same(player.FocusFollow, view.CamManager.FocusFollow);
		Assert.True(Near(cam.transform.position, new Vector3(0, 5, -10)));
		// The expected aim is focus minus camera, (10, 1, 0) - (0, 5, -10) = (10, -4, 10),
		// normalised over a length of about 14.7.
		Vector3 look = (new Vector3(10, 1, 0) - new Vector3(0, 5, -10)).normalized;
		// A dot product above 0.999 allows about 2.6 degrees between the camera's forward and that
		// direction.
		Assert.True(Vector3.Dot(cam.transform.forward, look) > 0.999f);
		Assert.Same(cam, view.GetMainCamera());
		// A set main camera is only the fallback: the rig's camera carrying the tag still wins.
		Camera main = view.CamManager.m_MainCamera = new GameObject("MainCam").AddComponent<Camera>();
		// Once the rig camera carries the tag, lookups by that tag return it rather than the main
		// camera set just above.
		cam.tag = "MapCamera";
		Assert.Same(cam, view.GetTaggedCamera("MapCamera"));
		// An unknown tag falls back to m_MainCamera.
		Assert.Same(main, view.GetTaggedCamera("Missing"));
		// Destroying the rig and the session must also drop the view's registration for player 4.
		Destroy(root, player.gameObject, focus, main.gameObject);
		Assert.Null(GameViewManager.Instance.GetFirstPlayerView(4));
	}

	[Fact]
	public void SplitScreenGivesEachPlayerItsQuarterWithPlayerOneTopLeft()
	{
		GameObject root = Rig(out GameView view, out Camera cam);
		root.SetActive(true);
		// Viewport rects have their origin at the bottom left, so player 0's quarter starts at y =
		// 0.5, the top half.
		view.SetViewRect4Player(0);
		Assert.Equal(new Rect(0f, 0.5f, 0.5f, 0.5f), cam.rect);
		view.SetViewRect4Player(1);
		Assert.Equal(new Rect(0.5f, 0.5f, 0.5f, 0.5f), cam.rect);
		view.SetViewRect4Player(2);
		Assert.Equal(new Rect(0f, 0f, 0.5f, 0.5f), cam.rect);
		view.SetViewRect4Player(3);
		Assert.Equal(new Rect(0.5f, 0f, 0.5f, 0.5f), cam.rect);
		// In two-player mode player 1 takes the right half at full height: x from 0.5, width 0.5,
		// height 1.
		view.SetViewRect2Player(1);
		Assert.Equal(new Rect(0.5f, 0f, 0.5f, 1f), cam.rect);
		Destroy(root);
	}

	[Fact]
	public void RenderingStaysOffUntilEveryBlockerHasReleasedIt()
	{
		GameObject root = Rig(out GameView view, out Camera cam);
		// A non-zero mask is set first so the test can see it cleared and then restored unchanged.
		cam.cullingMask = 0x30;
		root.SetActive(true);
		GameObject a = new GameObject("BlockerA"), b = new GameObject("BlockerB");
		// Two distinct owners block rendering, and the mask must stay 0 until both release it.
		view.CamManager.DisableRendering(a);
		view.CamManager.DisableRendering(b);
		Assert.Equal(0, cam.cullingMask);
		view.CamManager.EnableRendering(a);
		Assert.Equal(0, cam.cullingMask);
		view.CamManager.EnableRendering(b);
		// After the last release the mask written before blocking comes back as it was, not a
		// default.
		Assert.Equal(0x30, cam.cullingMask);
		Destroy(root, a, b);
	}

	[Fact]
	public void SwitchBlendsBetweenCamerasAndPopReturnsToTheOneBelow()
	{
		GameObject root = Rig(out GameView view, out Camera cam);
		var first = Controller<BasicFixedTrackingCamera>(root, new Vector3(0, 0, -10));
		var second = Controller<BasicFixedTrackingCamera>(root, new Vector3(20, 0, -10));
		var pushed = Controller<BasicFixedTrackingCamera>(root, new Vector3(0, 30, -10));
		view.m_InitialCameraController = first;
		root.SetActive(true);
		PlayerSession player = Player(5, new Vector3(10, 0, 0), out GameObject focus);
		player.AssignGameObject(root);
		GameFixture.Frames(2);
		Assert.True(Near(cam.transform.position, new Vector3(0, 0, -10)));

		// A one-second blend from x = 0 to x = 20.
		view.SwitchCamera(second, 1.0f);
		GameFixture.Frames(30);
		// The focus test implies a frame step of about 1/60 s, so 30 frames is about half the
		// blend and x should be near the middle of the range.
		Assert.InRange(cam.transform.position.x, 5f, 15f);
		// 62 frames in all is just over one second, so the blend has finished at the second
		// controller.
		GameFixture.Frames(32);
		Assert.True(Near(cam.transform.position, new Vector3(20, 0, -10)));

		// A zero blend time makes the push take effect within one frame.
		view.PushCamera(pushed, 0f);
		GameFixture.Frames(1);
		Assert.True(Near(cam.transform.position, new Vector3(0, 30, -10)));
		// Popping the pushed controller returns to the one beneath it on the stack, the second
		// controller, not the initial one.
		view.PopCamera(pushed, 0f);
		GameFixture.Frames(1);
		Assert.True(Near(cam.transform.position, new Vector3(20, 0, -10)));
		Destroy(root, player.gameObject, focus);
	}

	[Fact]
	public void FocusFollowPivotLagsByTheDeadZoneAndMeasuresVelocity()
	{
		PlayerSession player = Player(6, new Vector3(3, 0, 0), out GameObject focus);
		GameFixture.Frames(2);
		CameraFocusFollowModule follow = player.FocusFollow;
		Assert.True(Near(follow.Position, new Vector3(3, 0, 0)));

		// A 0.1 move stays inside the dead zone, so the pivot holds at x = 3.
		focus.transform.position = new Vector3(3.1f, 0, 0);
		GameFixture.Frames(1);
		Assert.True(Near(follow.Position, new Vector3(3, 0, 0)));
		// Velocity is still measured from the raw move: 0.1 in one frame of about 1/60 s gives
		// roughly 6.
		Assert.InRange(follow.RawVelocity.x, 5.9f, 6.1f);

		focus.transform.position = new Vector3(5, 0, 0);
		GameFixture.Frames(1);
		// From the pivot's reading the dead zone is 0.2: a focus at 5 pulls the pivot to 5 - 0.2 =
		// 4.8.
		Assert.True(Near(follow.Position, new Vector3(4.8f, 0, 0)));
		Destroy(player.gameObject, focus);
	}

	[Fact]
	public void GravityOrientationTurnsUpAwayFromGravityWhereItMoves()
	{
		GameFixture.Boot();
		GameObject well = new GameObject("Well");
		// The well is placed 495 units from the camera, far beyond its range of 50.
		well.transform.position = new Vector3(500, 0, 0);
		var source = well.AddComponent<PointGravitySource>();
		source.m_Intensity = 10;
		source.m_Range = 50;
		GameObject cam = new GameObject("GravityCam");
		cam.transform.position = new Vector3(5, 0, 0);
		GravityOrientation orientation = cam.AddComponent<GravityOrientation>();
		GameFixture.Frames(2);
		// With no gravity source in range, the local up stays world up.
		Assert.True(Near(orientation.LocalUp, Vector3.up));

		// The camera now sits 10 units below the well, inside its range.
		cam.transform.position = new Vector3(500, -10, 0);
		GameFixture.Frames(2);
		// Gravity pulls toward the well along +y, so up turns away from it to -y.
		Assert.True(Near(orientation.LocalUp, new Vector3(0, -1, 0)));
		// Local2World maps local up to that same world direction.
		Assert.True(Near(orientation.Local2World * Vector3.up, new Vector3(0, -1, 0)));
		Destroy(cam, well);
	}

	[Fact]
	public void BillboardTurnsToFaceTheViewCameraAsItRenders()
	{
		GameObject root = Rig(out GameView view, out Camera cam);
		root.SetActive(true);
		GameObject board = new GameObject("Board");
		board.transform.position = new Vector3(20, 0, 0);
		board.AddComponent<RotateToFaceCamera>();
		GameFixture.Frames(1);
		// The rig camera stays at the origin because of how Rig parents it.
		Assert.True(Near(cam.transform.position, Vector3.zero));
		// The board at (20, 0, 0) faces back toward the origin, so its forward is -x.
		Assert.True(Near(board.transform.forward, new Vector3(-1, 0, 0)));
		Destroy(board, root);
	}

	[Fact]
	public void ThirdPersonCameraClaimedWithItsInputsFramesTheFocus()
	{
		GameObject root = Rig(out GameView view, out Camera cam);
		// The InputMap on the root provides the Look axis the third-person controller reads.
		InputMap map = root.AddComponent<InputMap>();
		map.m_Definitions = new List<InputMapDefinition>();
		map.AddInputView(new InputAxis2D { m_Name = "Look" });
		var third = Controller<BasicThirdPersonCamera>(root, new Vector3(0, 2, -6));
		view.m_InitialCameraController = third;
		root.SetActive(true);
		PlayerSession player = Player(7, new Vector3(0, 0, 0.5f), out GameObject focus);
		player.AssignGameObject(root);
		// Sixty frames give the controller time to settle behind and above the focus.
		GameFixture.Frames(60);
		Vector3 look = (focus.transform.position - cam.transform.position).normalized;
		Assert.True(cam.transform.position.y > 1f && cam.transform.position.z < -1f);
		// A dot product above 0.95 allows about 18 degrees off the focus.
		Assert.True(Vector3.Dot(cam.transform.forward, look) > 0.95f);
		Destroy(root, player.gameObject, focus);
	}

	[Fact]
	public void FreeCameraClaimedBeforeStartFindsItsInputsAndHoldsItsPlace()
	{
		GameObject root = Rig(out GameView view, out Camera cam);
		InputMap map = root.AddComponent<InputMap>();
		// The map is disabled and the Move axis is set through reflection, so Move reads as fully
		// forward from the first frame.
		map.enabled = false;
		map.m_Definitions = new List<InputMapDefinition>();
		InputAxis2D move = new InputAxis2D { m_Name = "Move" };
		map.AddInputView(move);
		map.AddInputView(new InputAxis2D { m_Name = "Look" });
		// Pushed forward: the first updates step by frame time, not by the time since startup.
		typeof(InputAxis2D).GetField("m_CurrentValue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(move, new Vector2(0, 1));
		var free = Controller<BasicFreeCamera>(root, new Vector3(0, 0, -10));
		view.m_InitialCameraController = free;
		root.SetActive(true);
		PlayerSession player = Player(8, new Vector3(0, 0, 0.5f), out GameObject focus);
		player.AssignGameObject(root);
		// The target is pinned at the start position so any drift in the first frames comes only
		// from the forward input.
		free.m_CurrTargetPos = new Vector3(0, 0, -10);
		free.m_TargetPosition.SetNow(free.m_CurrTargetPos);
		GameFixture.Frames(3);
		// Staying within 0.1 after three frames shows each step used one frame's time; a step
		// scaled by the time since startup would move it much further.
		Assert.True(Near(cam.transform.position, new Vector3(0, 0, -10), 0.1f));
		// Switched away and back, its first step is one frame's, not the whole time it was out.
		free.SwitchCamera(Controller<BasicFixedTrackingCamera>(root, new Vector3(0, 5, -10)), 0f);
		GameFixture.Frames(30);
		free.SwitchCamera(free, 0f);
		GameFixture.Frames(1);
		// On return a single frame's step keeps z between -10 and -9, instead of catching up the
		// whole time it was switched out.
		Assert.InRange(free.m_CurrTargetPos.z, -10f, -9f);
		Destroy(root, player.gameObject, focus);
	}

	[Fact]
	public void WindPitCameraDampsSmallTargetShiftsButFollowsLargeOnes()
	{
		GameObject root = Rig(out GameView view, out Camera cam);
		var pit = Controller<WindPitCamera>(root, new Vector3(0, 0, -10));
		view.m_InitialCameraController = pit;
		root.SetActive(true);
		PlayerSession player = Player(9, new Vector3(0, 0, 0), out GameObject focus);
		player.AssignGameObject(root);
		GameFixture.Frames(3);
		Assert.True(Near(cam.transform.forward, Vector3.forward));

		// The target shifts by 0.15, which the pit camera should only partly follow.
		focus.transform.position = new Vector3(0.15f, 0, 0);
		GameFixture.Frames(2);
		// The camera is 10 units from the focus plane, so forward.x / forward.z * 10 gives the x
		// it is aimed at on that plane.
		float seenX = cam.transform.forward.x / cam.transform.forward.z * 10f;
		// An aim between 0.05 and 0.12 is short of the 0.15 shift, showing it was damped.
		Assert.InRange(seenX, 0.05f, 0.12f);
		focus.transform.position = new Vector3(5, 0, 0);
		GameFixture.Frames(2);
		// A shift of 5 is followed in full: the aim runs from (0, 0, -10) to (5, 0, 0), a
		// direction of (5, 0, 10).
		Assert.True(Near(cam.transform.forward, new Vector3(5, 0, 10).normalized));
		Destroy(root, player.gameObject, focus);
	}
}
