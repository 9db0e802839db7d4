/*
 * Checks how objects react to an avatar in the Attracting state, and how the prototype ball and
 * figure scripts respond to buttons and triggers. Each test makes a world with a ThreadManager not
 * running on a thread, a BubbleManager and a camera tagged MainCamera. Child parents everything to
 * that world, so Dispose can remove it all and put the static input back to rest. Avatar builds an
 * inactive rig, runs an optional hook, has player 0 claim the rig and only then activates it.
 * Tests then step time with GameFixture.Frames or wait with GameFixture.Run, and press inputs
 * through Input.SetButton and Input.SetAxis.
 */
using System.Collections.Generic;
using Discord;
using UnityEngine;
using XInputDotNetPure;
using Xunit;

/// <summary>Things the avatar pulls (bodies, snails, stems), the absorb effect and the prototype
/// figure scripts (ball, shapes, release, projectile).</summary>
public class AttractionTests : System.IDisposable
{
	/// <summary>
	/// Root of everything a test builds. Child parents to it by default, so destroying it in
	/// Dispose removes the test's whole scene.
	/// </summary>
	GameObject world;

	/// <summary>
	/// Input buttons, axes and pad states are static, so each test's presses are put back to rest
	/// here before the next test runs; pad two gets a default, unconnected state.
	/// </summary>
	public void Dispose()
	{
		GamePad.SetState(PlayerIndex.Two, new GamePadState());
		foreach (string b in new[] { "Fire1", "Fire2", "Fire3", "Fire4" })
			Input.SetButton(b, false);
		Input.SetAxis("RT", 0f);
		Input.SetAxis("LT", 0f);
		Object.DestroyImmediate(world);
		GameFixture.Frames(1);
	}

	GameObject World()
	{
		GameFixture.Boot();
		world = new GameObject("AttractionWorld");
		world.AddComponent<ThreadManager>().m_RunOnThread = false;
		world.AddComponent<BubbleManager>();
		// The view's reference camera when no play camera was pushed, and the prototypes' camera.
		GameObject cam = Child("MainCamera", new Vector3(0f, 5f, -10f));
		// Tagged so that lookups of the main camera by tag find it. It sits at (0, 5, -10), above
		// and behind the origin where the rigs stand.
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		return world;
	}

	GameObject Child(string name, Vector3 at, GameObject parent = null, bool active = true)
	{
		GameObject go = new GameObject(name);
		// Activity is set before any component is added, so for an object made inactive the caller
		// can fill in fields before its scripts start on activation.
		go.SetActive(active);
		// worldPositionStays is false, but the next line sets the world position anyway, so at is
		// a world position wherever the parent is.
		go.transform.SetParent((parent ?? world).transform, false);
		go.transform.position = at;
		return go;
	}

	/// <summary>Player 0 on pad two (as MovementTests does) claiming an avatar rig with its eye at
	/// (0, 1, 0), in a world of its own.</summary>
	Avatar Avatar(System.Action<Avatar> before = null)
	{
		World();
		PadPlayer();
		// The root stays inactive until the hook has run and the player has claimed it, so no
		// script on the rig starts without its pieces or its owner.
		GameObject root = Child("AttractRig", Vector3.zero, active: false);
		GameObject eye = Child("Eye", new Vector3(0f, 1f, 0f), root);
		// A sphere of radius 0.5 on a gravity-free body, so the eye hangs at height 1 unless
		// something moves it.
		eye.AddComponent<SphereCollider>().radius = 0.5f;
		eye.AddComponent<Rigidbody>().useGravity = false;
		Avatar avatar = root.AddComponent<Avatar>();
		avatar.m_Eye = eye;
		Child("Focus", Vector3.zero, root).AddComponent<CameraFocus>();
		Child("Set", Vector3.zero, root).AddComponent<AttractorSet>().m_EyeHeight = 1f;
		root.AddComponent<InputMap>().m_Definitions = new List<InputMapDefinition>();
		// The hook sees the avatar before claim and activation, so the objects it builds already
		// exist when the rig first runs.
		before?.Invoke(avatar);
		PlayerSessionManager.GetPlayer(0).AssignGameObject(root);
		root.SetActive(true);
		avatar.ResetChildObjects();
		GameFixture.Frames(2);
		return avatar;
	}

	[Fact]
	public void BodyIsPulledFlatTowardsTheAttractingAvatarAndLeftAloneAfter()
	{
		RigidbodyAttraction pull = null;
		Avatar avatar = Avatar(a =>
		{
			// The responder and its crate stay inactive until the crate is set up, and both are
			// active before the avatar is.
			GameObject responder = Child("Responder", Vector3.zero, active: false);
			responder.AddComponent<AvatarStateResponder>();
			// The crate starts 6 to the side and 3 up, which is 2 above the eye at y 1. It has no
			// gravity and no attract offset, so any move comes from the pull.
			GameObject crate = Child("Crate", new Vector3(6f, 3f, 0f), responder);
			pull = crate.AddComponent<RigidbodyAttraction>();
			pull.m_Body = crate.AddComponent<Rigidbody>();
			pull.m_Body.useGravity = false;
			pull.m_AttractOffset = Vector3.zero;
			responder.SetActive(true);
		});
		avatar.State.Enable(AvatarStateFlag.Attracting);
		GameFixture.Frames(60);
		Rigidbody body = pull.m_Body;
		// After 60 frames of attraction the crate must have come in from x 6 to under 4, while its
		// height stays 3 to three places: the pull moves it flat, not down to the eye.
		Assert.True(body.position.x < 4f, "at " + body.position);
		Assert.Equal(3f, body.position.y, 3);
		avatar.State.Disable(AvatarStateFlag.Attracting);
		// Two frames let the release take effect before the velocity is sampled. With gravity off
		// and no pull, that velocity must then stay the same for ten frames.
		GameFixture.Frames(2);
		Vector3 v = body.velocity;
		GameFixture.Frames(10);
		Assert.Equal(v, body.velocity);
	}

	[Fact]
	public void CollectedSnailFloatsUpWhileTheAvatarAttractsAndFallsAfter()
	{
		Avatar avatar = Avatar();
		// MusicSync is made only when none exists, since one may remain from an earlier test.
		if (!MusicSync.Exists)
			Child("Music", Vector3.zero).AddComponent<MusicSync>();
		GameObject snail = Child("Snail", new Vector3(3f, 1f, 0f), active: false);
		snail.AddComponent<SoundObject>();
		SnailAttraction attract = snail.AddComponent<SnailAttraction>();
		attract.m_Body = snail.AddComponent<Rigidbody>();
		attract.m_Body.useGravity = false;
		// A max height of 4, with the inactive Glow child as the marker that the snail has reached
		// it.
		attract.m_MaxHeight = 4f;
		attract.m_EnableOnMaxHeight = Child("Glow", snail.transform.position, snail, false);
		OnTriggerCollector collector = snail.AddComponent<OnTriggerCollector>();
		snail.SetActive(true);
		// Collected by the eye but with no attraction yet, the snail must stay at y 1 over five
		// frames.
		collector.Collect(avatar.m_Eye);
		GameFixture.Frames(5);
		Assert.Equal(1f, attract.m_Body.position.y, 3);
		avatar.State.Enable(AvatarStateFlag.Attracting);
		// Run waits up to 600 frames for the glow to turn on. Then the body is still gravity-free
		// and above 4.5, past the max height of 4.
		Assert.True(GameFixture.Run(() => attract.m_EnableOnMaxHeight.activeSelf, 600));
		Assert.False(attract.m_Body.useGravity);
		Assert.True(attract.m_Body.position.y > 4.5f, "at " + attract.m_Body.position);
		avatar.State.Disable(AvatarStateFlag.Attracting);
		// Three frames after attraction ends, gravity is back on, so the snail falls.
		GameFixture.Frames(3);
		Assert.True(attract.m_Body.useGravity);
	}

	[Fact]
	public void StemOpensItsAttractorForFourSecondsOnlyWhenTheAvatarCarriesEnough()
	{
		Avatar avatar = Avatar(a =>
		{
			// Tagged Avatar and given a Scaler child before the rig is claimed and activated.
			a.gameObject.tag = "Avatar";
			Child("Scaler", Vector3.zero, a.gameObject).AddComponent<Scaler>();
		});
		GameObject stemGo = Child("Stem", new Vector3(0f, 0f, 5f), active: false);
		SphereCollider mouth = stemGo.AddComponent<SphereCollider>();
		mouth.isTrigger = true;
		Stem stem = stemGo.AddComponent<Stem>();
		stem.m_Attractor = Child("StemAttractor", stemGo.transform.position, stemGo);
		BubbleAttractor attractor = stem.m_Attractor.AddComponent<BubbleAttractor>();
		// One unit is needed: the first touch happens with that need, the second with it lowered
		// to 0.
		stem.m_AmountNeed = 1;
		stemGo.SetActive(true);
		GameFixture.Frames(2);
		Assert.False(attractor.enabled);
		SphereCollider player = avatar.m_Eye.GetComponent<SphereCollider>();
		// Tagged after the rig is running, so the touches below come from an object tagged Player.
		avatar.m_Eye.tag = "Player";
		// Each touch gives the mouth an enter, two frames, an exit and two more frames.
		System.Action touch = () => { Physics.Touch(mouth, player); GameFixture.Frames(2); Physics.Separate(mouth, player); GameFixture.Frames(2); };
		touch();
		Assert.False(attractor.enabled);
		stem.m_AmountNeed = 0;
		touch();
		Assert.True(attractor.enabled);
		// Taking 60 frames as a second, as the test's name does, the attractor is off again 240
		// frames after it opened.
		GameFixture.Frames(60 * 4);
		Assert.False(attractor.enabled);
	}

	[Fact]
	public void AbsorbPlaysTheAttractEffectAndSwapsToTheStopEffectOnRelease()
	{
		TransformDefinition form = null;
		Absorb absorb = null;
		AbsorbParticle fx = null;
		Avatar avatar = Avatar(a =>
		{
			a.gameObject.AddComponent<BranchRootMarker>();
			form = Child("Form", Vector3.zero, a.gameObject).AddComponent<TransformDefinition>();
			absorb = form.gameObject.AddComponent<Absorb>();
			fx = Child("AbsorbFx", Vector3.zero, a.gameObject).AddComponent<AbsorbParticle>();
			fx.m_PlayParticle = Child("Play", Vector3.zero, fx.gameObject).AddComponent<ParticleSystem>();
			fx.m_StopParticle = Child("Stop", Vector3.zero, fx.gameObject).AddComponent<ParticleSystem>();
		});
		avatar.ActiveTransform = form;
		// The stop effect is set playing first, so the asserts can see Absorb stop it on attract
		// and play it again on release.
		fx.m_StopParticle.Play();
		// The RTPC is removed first, so its presence afterwards shows that attracting set it.
		AkSoundEngine.GlobalRTPCs.Remove("Attract_Bubbles");
		// UpdateAbility is called directly, with no frames in between, so each effect switch must
		// happen within the call.
		absorb.UpdateAbility(true);
		Assert.True(avatar.State.Check(AvatarStateFlag.Attracting));
		Assert.True(AkSoundEngine.GlobalRTPCs.ContainsKey("Attract_Bubbles"));
		Assert.True(fx.m_PlayParticle.isPlaying);
		Assert.False(fx.m_StopParticle.isPlaying);
		absorb.UpdateAbility(false);
		Assert.False(fx.m_PlayParticle.isPlaying);
		Assert.True(fx.m_StopParticle.isPlaying);
	}

	static void Press(string button, bool down)
	{
		Input.SetButton(button, down);
		GameFixture.Frames(3);
	}

	GameObject Floor()
	{
		// A 100 by 1 by 100 box centred at y -0.5, so its top face lies at y 0.
		BoxCollider ground = Child("Floor", new Vector3(0f, -0.5f, 0f)).AddComponent<BoxCollider>();
		ground.size = new Vector3(100f, 1f, 100f);
		return ground.gameObject;
	}

	[Fact]
	public void BallAndFigureFollowEachOtherAndFire1MakesTheFigureUnattractive()
	{
		World();
		Floor();
		GameObject ball = Child("Ball", Vector3.zero, active: false);
		BallController controller = ball.AddComponent<BallController>();
		controller.EyeHeight = 1f;
		controller.m_FollowForce = 0.05f;
		// The eye starts 2 up and the figure 4 to the side. After 60 frames, the point on the
		// ground under the eye must be within 3 of the figure.
		controller.m_Eye = Child("BallEye", new Vector3(0f, 2f, 0f), ball);
		controller.m_Eye.AddComponent<Rigidbody>().useGravity = false;
		GameObject man = controller.m_AttractorMan = Child("Figure", new Vector3(4f, 0f, 0f), ball);
		ControllerBehaviour figure = man.AddComponent<ControllerBehaviour>();
		man.AddComponent<CameraFollow>().enabled = false;
		BubbleAttractor torso = man.AddComponent<BubbleAttractor>();
		ShapeMorpher morph = ball.AddComponent<ShapeMorpher>();
		morph.m_AttractorMan = man;
		morph.leftFist = Child("LeftFist", Vector3.zero, man);
		morph.rightFist = Child("RightFist", Vector3.zero, man);
		morph.leftFist.AddComponent<BubbleAttractor>();
		morph.rightFist.AddComponent<BubbleAttractor>();
		morph.smallBody = Child("SmallBody", Vector3.zero, man);
		morph.attractorManHead = Child("Head", Vector3.zero, man);
		morph.m_localSpawner = Child("Spawner", Vector3.zero, ball);
		morph.m_BubbleGum = new Material((Shader)null);
		ball.SetActive(true);
		GameFixture.Frames(60);
		Vector3 eye = controller.m_Eye.transform.position;
		Assert.True(Vector3.Distance(new Vector3(eye.x, 0f, eye.z), man.transform.position) < 3f, "eye " + eye + " figure " + man.transform.position);
		// The fists are off while no trigger is pulled.
		Assert.False(morph.leftFist.activeSelf);
		float eyeY = controller.m_Eye.transform.position.y;
		// Pressed in a frame with no physics step, Fire1 still counts as held: the ball, off the
		// floor with no eye height, keeps its pull down to the figure.
		Time.timeScale = 0f;
		Input.SetButton("Fire1", true);
		GameFixture.Frames(1);
		Time.timeScale = 1f;
		GameFixture.Frames(30);
		// Thirty frames later the eye is more than 0.25 lower than before the press.
		Assert.True(controller.m_Eye.transform.position.y < eyeY - 0.25f, "eye y " + controller.m_Eye.transform.position.y);
		// While Fire1 is held, the torso attractor has force 0 and the eye height is 0.
		Assert.Equal(0f, torso.m_ForceConstant);
		Assert.Equal(0f, controller.EyeHeight);
		Press("Fire1", false);
		// On release the torso's force is 40 and the right fist's is 0. The eye height becomes 8.8
		// rather than the 1 set at the start.
		Assert.Equal(40f, torso.m_ForceConstant);
		Assert.Equal(0f, morph.rightFist.GetComponent<BubbleAttractor>().m_ForceConstant);
		Assert.Equal(8.8f, controller.EyeHeight);
		// The right trigger pushes the right fist out alone.
		Input.SetAxis("RT", 1f);
		GameFixture.Frames(2);
		Assert.True(morph.rightFist.activeSelf);
		Assert.False(morph.leftFist.activeSelf);
	}

	[Fact]
	public void ShapeChangeSwapsFiguresOnAHeldButtonAndReleasesThemOnTheTrigger()
	{
		World();
		Floor();
		GameObject ball = Child("ShapeBall", Vector3.zero, active: false);
		BallController controller = ball.AddComponent<BallController>();
		controller.m_Eye = Child("BallEye", new Vector3(0f, 2f, 0f), ball);
		controller.m_Eye.AddComponent<Rigidbody>().useGravity = false;
		ShapeChange change = ball.AddComponent<ShapeChange>();
		change.EnableShapeChanging = true;
		GameObject[] shapes = new GameObject[5];
		for (int i = 0; i < 5; ++i)
		{
			shapes[i] = Child("Shape" + i, new Vector3(i, 0f, 0f), ball);
			// Shape i stands at x i with eye height i + 2: 2 for shape 0 and 4 for shape 2. The
			// asserted eye height therefore tells which shape is active.
			shapes[i].AddComponent<ControllerBehaviour>().m_EyeHeight = i + 2f;
		}
		change.m_Shape00 = shapes[0]; change.m_Shape01 = shapes[1]; change.m_Shape02 = shapes[2];
		change.m_Shape03 = shapes[3]; change.m_Shape04 = shapes[4];
		controller.m_AttractorMan = shapes[0];
		// The controller is not set by hand: Awake takes it from its own object.
		ball.SetActive(true);
		// Activation alone, before any frame, gives the controller shape 0's eye height of 2.
		Assert.Equal(2f, controller.EyeHeight);
		Assert.False(shapes[2].activeSelf);
		GameFixture.Frames(2);
		Vector3 at = shapes[0].transform.position;
		// Holding Fire2 swaps shape 0 for shape 2. Shape 2 takes shape 0's place to within 0.5 and
		// becomes the controller's figure.
		Press("Fire2", true);
		Assert.True(shapes[2].activeSelf);
		Assert.False(shapes[0].activeSelf);
		Assert.Same(shapes[2], controller.m_AttractorMan);
		Assert.Equal(4f, controller.EyeHeight);
		Assert.True(Vector3.Distance(at, shapes[2].transform.position) < 0.5f);
		Press("Fire2", false);
		Assert.True(shapes[0].activeSelf);
		Assert.False(shapes[2].activeSelf);
		Assert.Equal(2f, controller.EyeHeight);
		Input.SetAxis("RT", 1f);
		GameFixture.Frames(2);
		// While RT is held every shape is off and the eye height is 0; letting go brings shape 0
		// back.
		Assert.DoesNotContain(shapes, s => s.activeSelf);
		Assert.Equal(0f, controller.EyeHeight);
		Input.SetAxis("RT", 0f);
		GameFixture.Frames(2);
		Assert.True(shapes[0].activeSelf);
		// The left trigger's density goes back to the shape it was set on, even after a switch.
		Scaler s0 = shapes[0].AddComponent<Scaler>(), s2 = shapes[2].AddComponent<Scaler>();
		// The two densities differ so the assert shows which shape LT changed: after the swap,
		// letting go of LT must leave shape 0 at 2 and shape 2 at 3.
		s0.m_DesiredBubbleDensity = 2f;
		s2.m_DesiredBubbleDensity = 3f;
		Input.SetAxis("LT", 1f);
		GameFixture.Frames(2);
		Press("Fire2", true);
		Input.SetAxis("LT", 0f);
		GameFixture.Frames(2);
		Assert.Equal(2f, s0.m_DesiredBubbleDensity);
		Assert.Equal(3f, s2.m_DesiredBubbleDensity);
	}

	/// <summary>
	/// Makes the thirteen body parts under parent, each with a BubbleAttractor. The out array and
	/// the returned array are the same one, and its order is the one Wire pairs by index.
	/// </summary>
	GameObject[] Parts(GameObject parent, out GameObject[] fields)
	{
		// This list and the one in Wire must keep the same order and spelling, because Wire sets
		// the field m_ plus name i to part i.
		string[] names = { "Head", "Chest", "Body", "LeftHip", "LeftThigh", "LeftFoot", "RigthHip", "RightThigh", "RightFoot", "RightArm", "RightHand", "LeftArm", "LeftHand" };
		fields = new GameObject[names.Length];
		for (int i = 0; i < names.Length; ++i)
		{
			fields[i] = Child(names[i], Vector3.zero, parent);
			fields[i].AddComponent<BubbleAttractor>();
		}
		return fields;
	}

	static void Wire(object script, GameObject[] parts)
	{
		string[] names = { "Head", "Chest", "Body", "LeftHip", "LeftThigh", "LeftFoot", "RigthHip", "RightThigh", "RightFoot", "RightArm", "RightHand", "LeftArm", "LeftHand" };
		for (int i = 0; i < names.Length; ++i)
			script.GetType().GetField("m_" + names[i]).SetValue(script, parts[i]);
	}

	[Fact]
	public void ReleasingTheFigureDropsTheWholeBodyAndAttractBringsItBack()
	{
		World();
		GameObject figure = Child("ReleaseFigure", Vector3.zero, active: false);
		figure.AddComponent<CameraFollow>().enabled = false;
		figure.GetComponent<CameraFollow>().m_DesiredHeight = 20f;
		BallRelease release = figure.AddComponent<BallRelease>();
		Parts(figure, out GameObject[] parts);
		Wire(release, parts);
		GameObject eye = Child("ReleaseEye", Vector3.zero);
		// The eye's BallController is disabled so it changes nothing by itself. Its eye height of
		// 6 lets the test tell a restored value from a default.
		eye.AddComponent<BallController>().enabled = false;
		eye.GetComponent<BallController>().EyeHeight = 6f;
		figure.SetActive(true);
		release.m_Eye = eye;
		release.KeepParented = false;
		// Holding Fire1 hides every part and drops the eye height from 6 to 0.2 and the camera
		// height from 20 to 5. Releasing it restores 6 and 20 and gives every part force 40.
		Press("Fire1", true);
		Assert.DoesNotContain(parts, p => p.activeSelf);
		Assert.Equal(0.2f, eye.GetComponent<BallController>().EyeHeight);
		Assert.Equal(5f, figure.GetComponent<CameraFollow>().m_DesiredHeight);
		Press("Fire1", false);
		Assert.All(parts, p => Assert.True(p.activeSelf && p.GetComponent<BubbleAttractor>().m_ForceConstant == 40f));
		Assert.Equal(6f, eye.GetComponent<BallController>().EyeHeight);
		Assert.Equal(20f, figure.GetComponent<CameraFollow>().m_DesiredHeight);
		// The inspector-driven variant.
		Attraction attraction = Child("Attraction", Vector3.zero).AddComponent<Attraction>();
		Wire(attraction, parts);
		attraction.KeepParented = false;
		// Attraction works on the same parts through direct calls: Release turns them off at force
		// 0, and Attract brings them back at its AttractionForce of 10.
		attraction.Release();
		Assert.All(parts, p => Assert.True(!p.activeSelf && p.GetComponent<BubbleAttractor>().m_ForceConstant == 0f));
		attraction.AttractionForce = 10f;
		attraction.Attract();
		Assert.All(parts, p => Assert.True(p.activeSelf && p.GetComponent<BubbleAttractor>().m_ForceConstant == 10f));
	}

	[Fact]
	public void ProjectileGrowsToItsMaxSizeFiresAfterTwoSecondsAndIsGoneAfterSix()
	{
		World();
		GameObject gun = Child("BubbleManGun", Vector3.zero);
		// Tagged Shape0 and given a Launcher; the first assert checks that the scaler took this
		// very launcher.
		gun.tag = "Shape0";
		gun.AddComponent<Launcher>();
		// Placed at y 50 with no gravity and with Force off, so nothing moves it before it fires.
		GameObject shot = Child("Projectile", new Vector3(0f, 50f, 0f), active: false);
		shot.AddComponent<Rigidbody>().useGravity = false;
		Force force = shot.AddComponent<Force>();
		force.enabled = false;
		BubbleProjectileScaler scaler = shot.AddComponent<BubbleProjectileScaler>();
		scaler.speed = 30f;
		shot.SetActive(true);
		// Taking 60 frames as a second: at 90 frames (1.5 s) the shot has grown to scale 3 and not
		// fired, at 150 (2.5 s) Force is on and it moves along +z, and at 390 (6.5 s) it is
		// inactive.
		GameFixture.Frames(90);
		Assert.Same(gun.GetComponent<Launcher>(), scaler.m_launcher);
		Assert.Equal(3f, shot.transform.localScale.x, 2);
		Assert.False(force.enabled);
		GameFixture.Frames(60);
		Assert.True(force.enabled);
		Assert.True(shot.GetComponent<Rigidbody>().velocity.z > 0f);
		Assert.True(shot.activeSelf);
		GameFixture.Frames(60 * 4);
		Assert.False(shot.activeSelf);
	}
}
