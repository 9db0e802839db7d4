/*
 * Tests avatar behaviours: magnet hanging, state-driven animator parameters, sand dust and trails,
 * forced-form zones and drop particles. Each test first builds an inactive rig in a world of its
 * own through Rig. It then adds the components under test and calls Go, which claims the rig for
 * player 0, activates it and lets start-up frames run. Frames are stepped through GameFixture, and
 * physics contacts are opened with Touch and closed with Separate. Dispose resets pad Two and
 * destroys the world, so nothing one test builds is left for the next.
 */
using System.Collections.Generic;
using Discord;
using Discord.DInput;
using UnityEngine;
using XInputDotNetPure;
using Xunit;

public class AvatarScriptTests : System.IDisposable
{
	/// <summary>
	/// Set through Rig's out parameter. xUnit makes a new class instance for every test, so each
	/// test has its own world, and Dispose destroys it.
	/// </summary>
	GameObject world;

	public void Dispose()
	{
		// Puts a default GamePadState on pad Two so that no pad input carries over into the next
		// test.
		GamePad.SetState(PlayerIndex.Two, new GamePadState());
		Object.DestroyImmediate(world);
	}

	/// <summary>An inactive avatar rig of player 0 in a world of its own: floating eye (body,
	/// sphere, eye visuals), camera focus, attractor set and an empty input map.</summary>
	Avatar Rig()
	{
		Avatar avatar = AvatarRig("AvatarScript", out world, ground: false, gravity: false, visuals: true);
		avatar.gameObject.AddComponent<InputMap>().m_Definitions = new List<InputMapDefinition>();
		return avatar;
	}

	/// <summary>
	/// The rig is assigned to player 0 before it is activated, so it already belongs to that player
	/// when its components first enable. The two frames let their start-up run before any
	/// assertion.
	/// </summary>
	static void Go(Avatar avatar)
	{
		PlayerSessionManager.GetPlayer(0).AssignGameObject(avatar.gameObject);
		avatar.gameObject.SetActive(true);
		GameFixture.Frames(2);
	}

	/// <summary>A hanging plant: trigger and body at (0, 5, 0), the attract point 1 below.</summary>
	PlayerMagnet Plant(out SphereCollider trigger)
	{
		// The root carries the BranchRootMarker and the magnet is its child. The disabler check
		// reaches this root as magnet.transform.parent.
		GameObject plant = new GameObject("HangingPlant");
		plant.transform.SetParent(world.transform, false);
		plant.AddComponent<BranchRootMarker>();
		GameObject go = new GameObject("Magnet");
		go.transform.SetParent(plant.transform, false);
		go.transform.position = new Vector3(0f, 5f, 0f);
		trigger = go.AddComponent<SphereCollider>();
		trigger.isTrigger = true;
		// Gravity is off so the plant body stays at (0, 5, 0) and the attract point stays fixed.
		go.AddComponent<Rigidbody>().useGravity = false;
		PlayerMagnet magnet = go.AddComponent<PlayerMagnet>();
		magnet.m_UseControls = false;
		magnet.m_AttractPosition = Under<Transform>(go, "Attract");
		// World position of the attract point: 5 - 1 = 4. The hold check further down expects the
		// body at y = 4.
		magnet.m_AttractPosition.localPosition = new Vector3(0f, -1f, 0f);
		magnet.m_ImpulseAround = go.transform;
		return magnet;
	}

	[Fact]
	public void MagnetPullsTheEyeInHoldsItAndLetsGoOnAJump()
	{
		Avatar avatar = Rig();
		Go(avatar);
		SphereCollider trigger;
		PlayerMagnet magnet = Plant(out trigger);
		Collider eye = avatar.m_Eye.GetComponent<Collider>();
		Physics.Touch(trigger, eye);
		// The magnet is given at most 5 frames after contact to start holding.
		Assert.True(GameFixture.Run(() => magnet.IsHolding, 5));
		Assert.True(avatar.State.Check(AvatarStateFlag.Hanging));
		GameFixture.Frames(30);
		Assert.Equal(4f, avatar.Body.position.y, 2);
		Physics.Separate(trigger, eye);
		// The release is checked with no frame in between. Letting go, clearing Hanging and
		// turning gravity back on must all happen inside the event call.
		EventManager.Invoke("JumpAttempt", avatar.gameObject);
		Assert.False(magnet.IsHolding);
		Assert.False(avatar.State.Check(AvatarStateFlag.Hanging));
		Assert.True(avatar.Body.useGravity);
		// One fixed step later the jump (strength 1 without a Jump ability) is handed over.
		GameFixture.Frames(3);
		Assert.True(avatar.Body.velocity.y > 0.5f, "rising at " + avatar.Body.velocity.y);
		// A plant disabler in its branch drops it for good: no catch after the disable time.
		avatar.Body.useGravity = false;
		Under<PlayerMagnetDisabler>(magnet.transform.parent.gameObject, "Disabler");
		Physics.Touch(trigger, eye);
		GameFixture.Frames(90);
		Assert.False(magnet.IsHolding);
		Physics.Separate(trigger, eye);
		GameFixture.Frames(2);
	}

	[Fact]
	public void MagnetDisabledMidPullFreesTheBodyAndItsColliders()
	{
		Avatar avatar = Rig();
		Go(avatar);
		SphereCollider trigger;
		PlayerMagnet magnet = Plant(out trigger);
		// With m_ForceKinematic on and a solid collider to disable, a hold must make the body
		// kinematic and switch the solid off. Deactivating the magnet must undo both.
		magnet.m_ForceKinematic = true;
		BoxCollider solid = Under<BoxCollider>(magnet.gameObject, "Solid");
		magnet.m_DisableCollider = solid.gameObject;
		Collider eye = avatar.m_Eye.GetComponent<Collider>();
		Physics.Touch(trigger, eye);
		Assert.True(GameFixture.Run(() => magnet.IsHolding, 5));
		Assert.False(solid.enabled);
		magnet.gameObject.SetActive(false); // still pulling (Sucking)
		Physics.Separate(trigger, eye);
		// No frame is stepped after SetActive(false), so the body and the collider must be
		// restored during deactivation itself.
		Assert.False(avatar.Body.isKinematic);
		Assert.True(solid.enabled);
	}

	[Fact]
	public void MagnetIgnoresTheSlinkyForm()
	{
		Avatar avatar = Rig();
		// The SlinkyController is added before Go, so it is present from the start. Touching the
		// trigger for 5 frames must never produce a hold.
		Under<SlinkyController>(avatar.gameObject, "Slinky");
		Go(avatar);
		SphereCollider trigger;
		PlayerMagnet magnet = Plant(out trigger);
		Collider eye = avatar.m_Eye.GetComponent<Collider>();
		Physics.Touch(trigger, eye);
		GameFixture.Frames(5);
		Assert.False(magnet.IsHolding);
		Physics.Separate(trigger, eye);
		GameFixture.Frames(2);
	}
	[Fact]
	public void StateResponderSetsTheAnimatorFlagAndDistanceNearTheAvatar()
	{
		Avatar avatar = Rig();
		GameObject flower = new GameObject("Flower");
		// The flower is built inactive, so the responder and its child response activate together,
		// with the child already configured.
		flower.SetActive(false);
		flower.transform.SetParent(world.transform, false);
		flower.AddComponent<AvatarStateResponder>();
		AvatarStateAnimationResponse response = Under<AvatarStateAnimationResponse>(flower, "Response");
		response.transform.position = new Vector3(3f, 1f, 0f);
		response.m_State = AvatarStateFlag.Dropping;
		response.m_Animator = response.gameObject.AddComponent<Animator>();
		flower.SetActive(true);
		Go(avatar);
		Animator animator = response.m_Animator;
		Assert.False(animator.GetBool("Dropping"));
		// One frame later the animator bool named after the state must follow the flag, in both
		// directions.
		avatar.State.Enable(AvatarStateFlag.Dropping);
		GameFixture.Frames(1);
		Assert.True(animator.GetBool("Dropping"));
		// 3 of 10 away: 30% of the way from 10 to 0.
		Assert.Equal(7f, animator.GetFloat("AttractDistance"), 3);
		avatar.State.Disable(AvatarStateFlag.Dropping);
		GameFixture.Frames(1);
		Assert.False(animator.GetBool("Dropping"));
	}

	[Fact]
	public void AvatarAnimatorDrivesSpeedAirTimeAndDropParameters()
	{
		Avatar avatar = Rig();
		// The AvatarAnimator and the Animator it drives share the "Body" child of the avatar.
		AvatarAnimator driver = Under<AvatarAnimator>(avatar.gameObject, "Body");
		Animator animator = driver.gameObject.AddComponent<Animator>();
		Go(avatar);
		avatar.GroundSpeed = 7.5f;
		avatar.State.Enable(AvatarStateFlag.OnGround);
		avatar.State.Enable(AvatarStateFlag.Dropping);
		GameFixture.Frames(1);
		Assert.Equal(0.5f, animator.GetFloat("RunRatio"), 3);
		// 7.5 against a clip speed halfway between walk 2 and run 5.
		Assert.Equal(7.5f / 3.5f, animator.GetFloat("SpeedMultiplier"), 3);
		Assert.Equal(0f, animator.GetFloat("AirTime"));
		Assert.True(animator.GetBool("Dropping") && animator.GetBool("DroppingStart"));
		avatar.State.Disable(AvatarStateFlag.OnGround);
		avatar.GroundSpeed = 0f;
		GameFixture.Frames(6);
		// Air time counts from leaving the ground: six frames of a 1/60 s step give 0.1, checked
		// to two decimals.
		Assert.Equal(6f / 60f, animator.GetFloat("AirTime"), 2);
		// With ground speed back at zero the speed multiplier must be exactly zero.
		Assert.Equal(0f, animator.GetFloat("SpeedMultiplier"));
	}

	[Fact]
	public void SandDustAndTrailFollowTheGroundOverSand()
	{
		Avatar avatar = Rig();
		ParticleSystem dust = Under<ParticleSystem>(avatar.gameObject, "Dust");
		dust.gameObject.AddComponent<PlayerSandParticles>().m_Height = 0.1f;
		GameObject trail = Program.Prefab("AvatarScriptTrail");
		trail.AddComponent<TrailRenderer>();
		trail.AddComponent<PlayerSandTrail>();
		// The spawner gets a trail prefab holding a TrailRenderer and a PlayerSandTrail. Moving on
		// sand is expected to pop one under the avatar.
		Under<PlayerSandTrailSpawner>(avatar.gameObject, "Trails").m_TrailPrefab = trail;
		Go(avatar);
		avatar.State.Enable(AvatarStateFlag.OnGround);
		avatar.State.Enable(AvatarStateFlag.OverSand);
		// The eye is on the ground, over sand and moving at 4 along x: the conditions for dust to
		// play.
		avatar.Body.velocity = new Vector3(4f, 0f, 0f);
		GameFixture.Frames(10);
		Assert.True(dust.isPlaying);
		Assert.Equal(-0.4f, dust.transform.localPosition.y, 3);
		PlayerSandTrail popped = avatar.GetComponentInChildren<PlayerSandTrail>();
		Assert.NotNull(popped);
		avatar.State.Disable(AvatarStateFlag.OverSand);
		GameFixture.Frames(10);
		Assert.False(dust.isPlaying);
		// After leaving sand exactly one trail is still a child, so no further trail was spawned.
		Assert.Single(avatar.GetComponentsInChildren<PlayerSandTrail>());
	}
	/// <summary>
	/// A prefab with a TransformDefinition, so that it can go in TransformManager.m_Transforms.
	/// </summary>
	static GameObject Form(string name)
	{
		GameObject form = Program.Prefab(name);
		form.AddComponent<TransformDefinition>();
		return form;
	}

	[Fact]
	public void ForceTransformZoneForcesItsFormWhileThePlayerIsInside()
	{
		Avatar avatar = Rig();
		GameObject formA = Form("ScriptFormA"), formB = Form("ScriptFormB");
		TransformManager tm = avatar.gameObject.AddComponent<TransformManager>();
		tm.m_Transforms = new List<GameObject> { formA, formB };
		// The eye is tagged Player before the zone is touched.
		avatar.m_Eye.tag = "Player";
		BoxCollider zone = Under<BoxCollider>(world, "Zone");
		zone.isTrigger = true;
		zone.gameObject.AddComponent<ForceTransformTrigger>().m_TransformPrefab = formB;
		Go(avatar);
		// The first entry of m_Transforms is the starting form.
		Assert.Same(formA, tm.ActiveTransformPrefab);
		Collider eye = avatar.m_Eye.GetComponent<Collider>();
		Physics.Touch(zone, eye);
		GameFixture.Frames(3);
		Assert.Same(formB, tm.ForcedTransform());
		// The forced form may take up to 10 frames to become the active prefab.
		Assert.True(GameFixture.Run(() => tm.ActiveTransformPrefab == formB, 10));
		Physics.Separate(zone, eye);
		GameFixture.Frames(3);
	}

	[Fact]
	public void DropSwapsTheDropParticles()
	{
		Avatar avatar = Rig();
		TransformDefinition form = Under<TransformDefinition>(avatar.gameObject, "Form");
		// Drop sits on the active form, and the DropParticle pair hangs under the avatar.
		avatar.ActiveTransform = form;
		Drop drop = form.gameObject.AddComponent<Drop>();
		DropParticle particles = Under<DropParticle>(avatar.gameObject, "DropFx");
		particles.m_PlayParticle = Under<ParticleSystem>(particles.gameObject, "Play");
		particles.m_StopParticle = Under<ParticleSystem>(particles.gameObject, "Stop");
		Go(avatar);
		// The stop particle is already playing, so the first UpdateAbility call has to stop it.
		// The next two checks run with no frame in between, so the swap happens synchronously.
		particles.m_StopParticle.Play();
		drop.UpdateAbility(true);
		Assert.True(particles.m_PlayParticle.isPlaying && !particles.m_StopParticle.isPlaying);
		drop.UpdateAbility(false);
		Assert.True(!particles.m_PlayParticle.isPlaying && particles.m_StopParticle.isPlaying);
	}
}
