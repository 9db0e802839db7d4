using System.Collections.Generic;
using Discord;
using UnityEngine;
using XInputDotNetPure;
using Xunit;

/// <summary>Things the avatar pulls (bodies, snails, stems), the absorb effect and the prototype
/// figure scripts (ball, shapes, release, projectile).</summary>
public class AttractionTests : System.IDisposable
{
	GameObject world;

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
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		return world;
	}

	GameObject Child(string name, Vector3 at, GameObject parent = null, bool active = true)
	{
		GameObject go = new GameObject(name);
		go.SetActive(active);
		go.transform.SetParent((parent ?? world).transform, false);
		go.transform.position = at;
		return go;
	}

	/// <summary>Player 0 on pad two (as MovementTests does) claiming an avatar rig with its eye at
	/// (0, 1, 0), in a world of its own.</summary>
	Avatar Avatar(System.Action<Avatar> before = null)
	{
		World();
		GameObject extras = ExtrasManager.Exists ? null : new GameObject("Extras");
		if (extras != null)
			extras.AddComponent<ExtrasManager>();
		bool check = InputSystem.Instance.m_CheckForNewDevice;
		InputSystem.Instance.m_CheckForNewDevice = true;
		GamePadState start = new GamePadState { IsConnected = true };
		start.Buttons.Start = ButtonState.Pressed;
		GamePad.SetState(PlayerIndex.Two, start);
		GameFixture.Frames(2);
		GamePad.SetState(PlayerIndex.Two, new GamePadState { IsConnected = true });
		GameFixture.Frames(2);
		InputSystem.Instance.m_CheckForNewDevice = check;
		if (extras != null)
			Object.DestroyImmediate(extras);
		GameObject root = Child("AttractRig", Vector3.zero, active: false);
		GameObject eye = Child("Eye", new Vector3(0f, 1f, 0f), root);
		eye.AddComponent<SphereCollider>().radius = 0.5f;
		eye.AddComponent<Rigidbody>().useGravity = false;
		Avatar avatar = root.AddComponent<Avatar>();
		avatar.m_Eye = eye;
		Child("Focus", Vector3.zero, root).AddComponent<CameraFocus>();
		Child("Set", Vector3.zero, root).AddComponent<AttractorSet>().m_EyeHeight = 1f;
		root.AddComponent<InputMap>().m_Definitions = new List<InputMapDefinition>();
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
			GameObject responder = Child("Responder", Vector3.zero, active: false);
			responder.AddComponent<AvatarStateResponder>();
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
		Assert.True(body.position.x < 4f, "at " + body.position);
		Assert.Equal(3f, body.position.y, 3);
		avatar.State.Disable(AvatarStateFlag.Attracting);
		GameFixture.Frames(2);
		Vector3 v = body.velocity;
		GameFixture.Frames(10);
		Assert.Equal(v, body.velocity);
	}

	[Fact]
	public void CollectedSnailFloatsUpWhileTheAvatarAttractsAndFallsAfter()
	{
		Avatar avatar = Avatar();
		if (!MusicSync.Exists)
			Child("Music", Vector3.zero).AddComponent<MusicSync>();
		GameObject snail = Child("Snail", new Vector3(3f, 1f, 0f), active: false);
		snail.AddComponent<SoundObject>();
		SnailAttraction attract = snail.AddComponent<SnailAttraction>();
		attract.m_Body = snail.AddComponent<Rigidbody>();
		attract.m_Body.useGravity = false;
		attract.m_MaxHeight = 4f;
		attract.m_EnableOnMaxHeight = Child("Glow", snail.transform.position, snail, false);
		OnTriggerCollector collector = snail.AddComponent<OnTriggerCollector>();
		snail.SetActive(true);
		collector.Collect(avatar.m_Eye);
		GameFixture.Frames(5);
		Assert.Equal(1f, attract.m_Body.position.y, 3);
		avatar.State.Enable(AvatarStateFlag.Attracting);
		Assert.True(GameFixture.Run(() => attract.m_EnableOnMaxHeight.activeSelf, 600));
		Assert.False(attract.m_Body.useGravity);
		Assert.True(attract.m_Body.position.y > 4.5f, "at " + attract.m_Body.position);
		avatar.State.Disable(AvatarStateFlag.Attracting);
		GameFixture.Frames(3);
		Assert.True(attract.m_Body.useGravity);
	}

	[Fact]
	public void StemOpensItsAttractorForFourSecondsOnlyWhenTheAvatarCarriesEnough()
	{
		Avatar avatar = Avatar(a =>
		{
			a.gameObject.tag = "Avatar";
			Child("Scaler", Vector3.zero, a.gameObject).AddComponent<Scaler>();
		});
		GameObject stemGo = Child("Stem", new Vector3(0f, 0f, 5f), active: false);
		SphereCollider mouth = stemGo.AddComponent<SphereCollider>();
		mouth.isTrigger = true;
		Stem stem = stemGo.AddComponent<Stem>();
		stem.m_Attractor = Child("StemAttractor", stemGo.transform.position, stemGo);
		BubbleAttractor attractor = stem.m_Attractor.AddComponent<BubbleAttractor>();
		stem.m_AmountNeed = 1;
		stemGo.SetActive(true);
		GameFixture.Frames(2);
		Assert.False(attractor.enabled);
		SphereCollider player = avatar.m_Eye.GetComponent<SphereCollider>();
		avatar.m_Eye.tag = "Player";
		System.Action touch = () => { Physics.Touch(mouth, player); GameFixture.Frames(2); Physics.Separate(mouth, player); GameFixture.Frames(2); };
		touch();
		Assert.False(attractor.enabled);
		stem.m_AmountNeed = 0;
		touch();
		Assert.True(attractor.enabled);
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
		fx.m_StopParticle.Play();
		absorb.UpdateAbility(true);
		Assert.True(avatar.State.Check(AvatarStateFlag.Attracting));
		Assert.True(fx.m_PlayParticle.isPlaying);
		Assert.False(fx.m_StopParticle.isPlaying);
		absorb.UpdateAbility(false);
		Assert.False(fx.m_PlayParticle.isPlaying);
		Assert.True(fx.m_StopParticle.isPlaying);
	}
}
