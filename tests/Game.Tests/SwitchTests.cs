/*
 * Drives switch-style gameplay components: claim-based hiding, up/down motion fed by chains of
 * switches, spawning from settings, trigger volumes that react to tagged or layered objects, timed
 * show and hide, totem activators, extras selection and proximity claiming. Tests make objects
 * with Obj, often inactive so their fields are set before activation, drive contacts through Touch
 * and frame steps, and remove everything with Kill in finally blocks. Touch starts or ends contact
 * between one object and several volumes, then steps two frames so a fixed step runs and the
 * contacts are delivered.
 */
using System.Collections.Generic;
using Discord;
using UnityEngine;
using Xunit;

public class SwitchTests
{
	static void Touch(GameObject player, bool touch, params GameObject[] volumes)
	{
		foreach (GameObject v in volumes)
			if (touch) Physics.Touch(Col(v), Col(player)); else Physics.Separate(Col(v), Col(player));
		GameFixture.Frames(2);
	}

	/// <summary>
	/// A small tolerance absorbs float error from parenting and transforms.
	/// </summary>
	static bool Near(Vector3 a, Vector3 b) { return (a - b).magnitude < 1e-3f; }

	[Fact]
	public void AntiSpawnerHidesItsChildrenFromTheFirstClaimUntilTheLastOwnerLetsGo()
	{
		GameObject go = Obj("AntiSpawner"), child = Obj("Shown", parent: go), a = Obj("A"), b = Obj("B");
		ClaimableObjectAntiSpawner anti = go.AddComponent<ClaimableObjectAntiSpawner>();
		// Zero animation times make claims and releases take effect at once.
		anti.m_ClaimAnimationTime = anti.m_UnclaimAnimationTime = 0f;
		try
		{
			Assert.True(anti.Claim(a, false));
			// Claims count owners, so one unclaim cannot show the children while another owner
			// still holds them.
			Assert.True(anti.Claim(b, false)); // the second owner holds it too
			Assert.False(child.activeSelf);
			Assert.True(anti.Unclaim(a));
			Assert.False(child.activeSelf);
			Assert.True(anti.Unclaim(b));
			Assert.True(child.activeSelf);
			// Animated: the children slide down towards m_Offset, then hide.
			anti.m_ClaimAnimationTime = 0.2f;
			anti.Claim(a, false);
			GameFixture.Frames(3);
			// Mid-slide the child sits below its rest height, before it is hidden.
			Assert.True(child.transform.localPosition.y < 0f);
			Assert.True(GameFixture.Run(() => !child.activeSelf, 30));
			// Let go by the last owner during the slide: the children come back and stay;
			// let go by one of two owners: the slide goes on.
			anti.Unclaim(a);
			anti.Claim(a, false);
			GameFixture.Frames(3);
			anti.Unclaim(a);
			GameFixture.Frames(30);
			Assert.True(child.activeSelf);
			anti.Claim(a, false);
			anti.Claim(b, false);
			GameFixture.Frames(3);
			anti.Unclaim(a);
			// One of two owners letting go mid-slide must not stop it; the child still hides.
			Assert.True(GameFixture.Run(() => !child.activeSelf, 30));
		}
		finally
		{
			Kill(go, a, b);
		}
	}

	[Fact]
	public void UpDownAnimatorRunsOnItsOwnTimeOrFollowsItsSwitches()
	{
		GameObject root = Obj("UpDownRoot"), mover = Obj("Mover", parent: root), act = Obj("UpDownAct", active: false);
		NonPhysicsUpDownAnimator anim = mover.AddComponent<NonPhysicsUpDownAnimator>();
		anim.m_MoveSpeed = 1f;
		// Disabled at start so the assert below shows UpDownActivator turning it on.
		anim.enabled = false;
		// The list carries a null entry, and activation must still enable the mover.
		act.AddComponent<UpDownActivator>().m_UpDownToEnable = new List<GameObject> { mover, null };
		try
		{
			GameFixture.Frames(1);
			act.SetActive(true);
			Assert.True(anim.enabled);
			GameFixture.Frames(10); // no trigger in the branch: the elapsed time drives the wave
			Assert.True(mover.transform.localPosition.y > 0.1f);

			// 0.25 (timer never reaches the threshold: low output) x 1 (no trigger: low output) = a quarter turn.
			TimerSwitch timer = root.AddComponent<TimerSwitch>();
			ThresholdSwitch quarter = root.AddComponent<ThresholdSwitch>(), one = root.AddComponent<ThresholdSwitch>();
			quarter.m_Trigger = timer;
			// Set so high that the timer never reaches it, so quarter always gives its low output,
			// 0.25.
			quarter.m_ThresholdValue = 1e6f;
			quarter.m_LowOutput = 0.25f;
			// With no trigger set, one gives its low output, 1.
			one.m_LowOutput = 1f;
			MultiplySwitch product = root.AddComponent<MultiplySwitch>();
			product.m_Trigger1 = quarter;
			product.m_Trigger2 = one;
			anim.m_Trigger = product;
			GameFixture.Frames(1);
			Assert.Equal(2f, mover.transform.localPosition.y, 3);

			// The timer runs at its multiplier's speed.
			one.m_LowOutput = 3f;
			timer.m_SpeedMultiplier = one;
			// Measured against fixed time, so the timer is expected to advance with physics steps.
			float t0 = Time.fixedTime, v0 = timer.GetAnimationValue();
			GameFixture.Frames(30);
			// With a multiplier of 3, the timer's value should rise by 3 for each second of fixed
			// time, e.g. 1.5 over 0.5 s.
			Assert.Equal(3f * (Time.fixedTime - t0), timer.GetAnimationValue() - v0, 3);
		}
		finally
		{
			Kill(root, act);
		}
	}

	[Fact]
	public void SpawnFromSettingsSpawnsItsConfigUpright()
	{
		// An existing SettingsObject is reused; owner stays null in that case, and Kill is given
		// it as is.
		GameObject owner = Singleton<SettingsObject>.Exists ? null : Obj("Settings");
		if (owner != null)
			owner.AddComponent<SettingsObject>();
		ObjectSpawnSettings settings = SettingsObject.GetSettings<ObjectSpawnSettings>();
		GameObject prefab = Program.Prefab("SwitchTestSpawned");
		// A child one unit up shows whether the spawn is upright: at spawner (5, 0, 0) it should
		// land at (5, 1, 0).
		Obj("Top", parent: prefab).transform.localPosition = Vector3.up;
		var config = new ObjectSpawnSettings.ObjectSpawnConfig { m_Id = "SwitchTestConfig" };
		config.m_Prefabs.Add(prefab);
		// The prefab is listed twice, so two copies are expected under the parent.
		config.m_Prefabs.Add(prefab);
		settings.m_Configs.Add(config);
		GameObject parent = Obj("SpawnParent"), go = Obj("Spawner", active: false);
		go.transform.position = new Vector3(5f, 0f, 0f);
		SpawnFromSettings spawner = go.AddComponent<SpawnFromSettings>();
		spawner.m_ConfigName = "SwitchTestConfig";
		spawner.m_Parent = parent;
		try
		{
			go.SetActive(true);
			Assert.Equal(2, parent.transform.childCount);
			Assert.True(Near(new Vector3(5f, 1f, 0f), parent.transform.GetChild(0).GetChild(0).position));
		}
		finally
		{
			// The settings are shared, so the added config is removed for later tests.
			settings.m_Configs.Remove(config);
			Kill(parent, go, owner);
		}
	}

	[Fact]
	public void VolumesShowHideAndSpawnForWhatEntersThem()
	{
		GameObject player = Obj("SwPlayer", 0.5f, false, "Player"), boulder = Obj("SwBoulder", 0.5f, false, "Boulder"), key = Obj("SwKey", 0.5f, false, "Key");
		GameObject simple = Obj("Simple", 1f, active: false), prox = Obj("Prox", 1f, active: false), unblock = Obj("Unblock", 1f, active: false);
		GameObject sw = Obj("EnableSwitch", 1f, active: false), spawn = Obj("KeySpawn", 1f), doom = Obj("Doomed", 1f), back = Obj("Respawns", 0.5f);
		SimpleObjectEnable se = simple.AddComponent<SimpleObjectEnable>();
		se.ObjectToEnable = Obj("SeTarget", parent: simple);
		ProximityActivator pa = prox.AddComponent<ProximityActivator>();
		pa.ObjectToActivate = Obj("PaTarget", parent: prox);
		UnblockTrigger ub = unblock.AddComponent<UnblockTrigger>();
		ub.m_Blast = Obj("Blast", parent: unblock);
		ObjectEnableSwitch oes = sw.AddComponent<ObjectEnableSwitch>();
		GameObject on = Obj("On", parent: sw), off = Obj("Off", parent: sw);
		oes.m_ObjectsToEnable = new List<GameObject> { on };
		oes.m_ObjectsToDisable = new List<GameObject> { off };
		InstantiateObject io = spawn.AddComponent<InstantiateObject>();
		io.m_PrefabToInstantiate = Program.Prefab("SwitchTestKeyPrize");
		io.m_InstaniatePosition = spawn;
		// The spawner is moved far up so the prize's height shows it spawned at
		// m_InstaniatePosition.
		spawn.transform.position = new Vector3(0f, 900f, 0f);
		SelfDestroyAfterTime sd = doom.AddComponent<SelfDestroyAfterTime>();
		sd.m_ObjectToKill = doom;
		sd.m_TimeTillDeath = 0.1f;
		// Bit 4 only; the boulder is put on layer 4 and the player stays on layer 0.
		back.AddComponent<RespawnWhenCollidingWith>().m_CollisionLayer = 1 << 4;
		boulder.layer = 4;
		GameObject prize = null;
		try
		{
			foreach (GameObject g in new[] { simple, prox, unblock, sw })
				g.SetActive(true);
			GameFixture.Frames(1);
			// Before any contact: all targets hidden except the object the switch disables.
			Assert.Equal(new[] { false, false, false, false, true }, new[] { se.ObjectToEnable.activeSelf, pa.ObjectToActivate.activeSelf, ub.m_Blast.activeSelf, on.activeSelf, off.activeSelf });
			Touch(boulder, true, sw); // not a listed tag
			Touch(player, true, simple, prox, sw, doom);
			Touch(boulder, true, unblock);
			Touch(key, true, spawn);
			Assert.True(se.ObjectToEnable.activeSelf && pa.ObjectToActivate.activeSelf);
			Assert.True(GameFixture.Run(() => on.activeSelf, 120)); // at the next half beat
			Assert.False(off.activeSelf);
			prize = GameObject.Find("SwitchTestKeyPrize (Clone)");
			Assert.Equal(900f, prize.transform.position.y);
			// Unity's == null is true once the doomed object has been destroyed after its 0.1 s.
			Assert.True(GameFixture.Run(() => doom == null, 30));

			Touch(player, false, simple, prox);
			Touch(boulder, false, unblock);
			Assert.False(se.ObjectToEnable.activeSelf);
			Assert.True(pa.ObjectToActivate.activeSelf); // stays on once found
			// The blast stays on after the boulder leaves.
			Assert.True(ub.m_Blast.activeSelf);

			back.transform.position = new Vector3(3f, 0f, 0f);
			Touch(player, true, back); // layer 0: not a respawn layer
			Assert.Equal(3f, back.transform.position.x);
			Touch(boulder, true, back);
			// The boulder sends it back to x = 0, where it stood before the move.
			Assert.Equal(0f, back.transform.position.x);
		}
		finally
		{
			Kill(player, boulder, key, simple, prox, unblock, sw, spawn, doom, back, prize);
		}
	}

	[Fact]
	public void TimedObjectsShowHideFreezeAndReturnOnTheirClocks()
	{
		GameObject go = Obj("Timed", active: false), shown = Obj("CountDown"), hidden = Obj("Hidden"), body = Obj("Frozen");
		ObjectDisableCountDown cd = go.AddComponent<ObjectDisableCountDown>();
		cd.m_Object = shown;
		cd.m_TimeTillEnabled = 0.2f;
		cd.m_TimeTillDisabled = 0.2f;
		go.AddComponent<ObjectDisable>().m_ObjectToDisable = hidden;
		body.AddComponent<Rigidbody>();
		RBFreezer freezer = go.AddComponent<RBFreezer>();
		// A null entry sits beside the body, and the freezer must still freeze the body.
		freezer.m_RBsToFreeze = new List<GameObject> { body, null };
		freezer.m_WaitBeforeFreeze = 0.1f;
		GameObject spawnParent = Obj("SpawnUnder");
		ObjectSpawner spawner = go.AddComponent<ObjectSpawner>();
		spawner.m_Prefab = Program.Prefab("SwitchTestOnEnable");
		spawner.m_ToBeParent = spawnParent.transform;
		GameObject auto = Obj("AutoOff");
		auto.AddComponent<AutoDisable>();
		GameObject pooled = ObjectPoolManager.Pop(Program.Prefab("SwitchTestParticle"), Vector3.zero, Quaternion.identity);
		ParticleSystem.MainModule main = pooled.AddComponent<ParticleSystem>().main;
		main.duration = 0.2f;
		try
		{
			go.SetActive(true);
			Assert.False(shown.activeSelf || hidden.activeSelf);
			Assert.Equal(1, spawnParent.transform.childCount);
			pooled.SetActive(false);
			pooled.AddComponent<ParticleCoroner>();
			// Re-enabled so the ParticleCoroner added after activation gets its OnEnable.
			pooled.SetActive(true);
			GameFixture.Frames(1);
			// AutoDisable turns its object off within one frame of running.
			Assert.False(auto.activeSelf);
			Assert.True(pooled.activeSelf);
			Assert.True(GameFixture.Run(() => body.GetComponent<Rigidbody>().isKinematic, 20));
			Assert.True(GameFixture.Run(() => shown.activeSelf, 20));
			Assert.True(GameFixture.Run(() => !shown.activeSelf, 20));
			// The pooled object counts as returned when it is inactive, or destroyed.
			Assert.True(GameFixture.Run(() => pooled == null || !pooled.activeSelf, 20)); // back in its pool
		}
		finally
		{
			Kill(go, shown, hidden, body, spawnParent, auto, pooled);
		}
	}

	static MenuHandler[] Popups(string name)
	{
		// Searches inactive children as well and matches by name prefix, since opened popups are
		// copies whose names start with the prefab's.
		return System.Array.FindAll(MenuManager.Instance.GetComponentsInChildren<MenuHandler>(true), m => m.name.StartsWith(name));
	}

	[Fact]
	public void TotemActivatorsSwapInThePhysicalTotemOnceAndItReturnsToItsPickup()
	{
		GameObject popup = Program.Prefab("SwitchTestTotemPopup");
		popup.AddComponent<MenuHandler>();
		GameObject player = Obj("TotemPlayer", 0.5f, false, "Player"), brick = Obj("Brick", 0.5f, false, "Brick");
		GameObject byPlayer = Obj("ByPlayer", 1f, active: false), byBricks = Obj("ByBricks", 1f, active: false);
		TotemBubbleActivator tp = byPlayer.AddComponent<TotemBubbleActivator>();
		tp.m_staticTotem = Obj("Static", parent: byPlayer);
		tp.m_rbTotem = Obj("Rb", parent: byPlayer);
		tp.m_PopupScreenPrefab = popup;
		TotemBrickActivator tk = byBricks.AddComponent<TotemBrickActivator>();
		tk.m_staticTotem = Obj("Static", parent: byBricks);
		tk.m_rbTotem = Obj("Rb", parent: byBricks);
		tk.m_PopupScreenPrefab = popup;
		GameObject pickup = Obj("TotemPickup"), collectible = Obj("Collectible", active: false);
		CapsuleCollider cap = pickup.AddComponent<CapsuleCollider>();
		// Off at start, so re-enabling it when the totem returns can be detected.
		cap.enabled = false;
		TotemSwitch ts = tp.m_rbTotem.AddComponent<TotemSwitch>();
		ts.m_TotemParent = pickup;
		ts.m_CollectibleObject = collectible;
		// The pickup is later expected at (0, 4, 0), the physical totem's position.
		tp.m_rbTotem.transform.localPosition = new Vector3(0f, 4f, 0f);
		try
		{
			byPlayer.SetActive(true);
			byBricks.SetActive(true);
			GameFixture.Frames(1);
			Assert.False(tp.m_rbTotem.activeSelf || tk.m_rbTotem.activeSelf);
			// A brick touching the player's activator must not trigger it.
			Touch(brick, true, byPlayer);
			Touch(player, true, byPlayer, byBricks);
			Assert.True(tp.m_rbTotem.activeSelf);
			Assert.False(tp.m_staticTotem.activeSelf);
			Assert.Single(Popups(popup.name));
			// Each pass checks the brick totem is still off, then enters and leaves once; after
			// four bricks it should be on.
			for (int i = 0; i < 4; ++i)
			{
				Assert.False(tk.m_rbTotem.activeSelf); // only bricks count
				Touch(brick, true, byBricks);
				Touch(brick, false, byBricks);
			}
			Assert.True(tk.m_rbTotem.activeSelf);
			Assert.Equal(2, Popups(popup.name).Length);
			// A further brick touch opens no extra popup: each activator fires once.
			Touch(brick, true, byBricks);
			Assert.Equal(2, Popups(popup.name).Length);

			// The physical totem is expected to return to its pickup on its own within 150 frames.
			Assert.True(GameFixture.Run(() => !tp.m_rbTotem.activeSelf, 150));
			Assert.True(cap.enabled && collectible.activeSelf);
			Assert.Equal(new Vector3(0f, 4f, 0f), pickup.transform.position);
		}
		finally
		{
			foreach (MenuHandler m in Popups(popup.name))
				MenuManager.CloseMenu(m);
			GameFixture.Run(() => Popups(popup.name).Length == 0, 120);
			Kill(player, brick, byPlayer, byBricks, pickup, collectible);
		}
	}

	[Fact]
	public void ExtraSwitchesShowTheChosenExtraAndRestoreTheRest()
	{
		GameObject manager = Obj("SwExtras");
		manager.AddComponent<ExtrasManager>();
		ExtraParams param = Obj("SwHat", parent: manager).AddComponent<ExtraParams>();
		param.m_RegName = "SwHat";
		param.m_Category = "SwHats";
		// Selects SwHat in the SwHats category before the switches are enabled.
		BubblesGame.SetPlayerPrefsValue("SwHats", "SwHat");
		GameObject go = Obj("SwSwitches", active: false), hat = Obj("Hat"), original = Obj("Original"), replaced = Obj("Replaced");
		ExtraObjectSwitch os = go.AddComponent<ExtraObjectSwitch>();
		os.m_Target = hat;
		ExtraReplaceSwitch rs = go.AddComponent<ExtraReplaceSwitch>();
		rs.m_Originals = new List<GameObject> { original };
		rs.m_Targets = new List<GameObject> { replaced };
		ExtraShaderSwitch ss = go.AddComponent<ExtraShaderSwitch>();
		ss.m_Target = go.AddComponent<UnityStandardAssets.ImageEffects.PostEffectsBase>();
		ExtraMaterialSwitch ms = go.AddComponent<ExtraMaterialSwitch>();
		ms.m_Target = Obj("Look").AddComponent<MaterialChanger>();
		ms.m_Replacement = Obj("NewLook").AddComponent<MaterialChanger>();
		ms.m_Replacement.m_LerpSpeed = 5f;
		ms.m_Replacement.m_Colours.Add(new MaterialChanger.SetupColour { m_Colour = Color.red });
		// Every switch is registered against the same extra, so one preference drives all four.
		foreach (ExtraSwitch s in go.GetComponents<ExtraSwitch>())
			s.m_RegisterName = "SwHat";
		try
		{
			go.SetActive(true);
			// With SwHat chosen: hat shown, original hidden, replacement shown, post effect
			// enabled.
			Assert.Equal(new[] { true, false, true, true }, new[] { hat.activeSelf, original.activeSelf, replaced.activeSelf, ss.m_Target.enabled });
			Assert.Equal(5f, ms.m_Target.m_LerpSpeed);
			// The target takes the replacement's lerp speed and colours.
			Assert.Equal(Color.red, ms.m_Target.m_Colours[0].m_Colour);

			// Cycling activation makes the switches read the changed preference on enable.
			go.SetActive(false);
			BubblesGame.SetPlayerPrefsValue("SwHats", "Default SwHats");
			go.SetActive(true);
			Assert.Equal(new[] { false, true, false, false }, new[] { hat.activeSelf, original.activeSelf, replaced.activeSelf, ss.m_Target.enabled });
			// Choosing the default restores the target's own lerp speed and empty colour list.
			Assert.Equal(1f, ms.m_Target.m_LerpSpeed);
			Assert.Empty(ms.m_Target.m_Colours);
		}
		finally
		{
			Kill(go, manager, hat, original, replaced, ms.m_Target, ms.m_Replacement);
		}
	}

	[Fact]
	public void ProximityClaimerHoldsListedClaimablesWhileInRange()
	{
		GameObject go = Obj("SwNear", 1f, active: false), child = Obj("Prop", parent: go), claimer = Obj("SwClaimer", active: false);
		// Placed far down so nothing else in the scene is in range.
		go.transform.position = new Vector3(0f, -800f, 0f);
		ClaimableObjectAntiSpawner anti = go.AddComponent<ClaimableObjectAntiSpawner>();
		anti.m_TypeName = "SwProp";
		anti.m_ClaimAnimationTime = anti.m_UnclaimAnimationTime = 0f;
		ProximityObjectClaimer pc = claimer.AddComponent<ProximityObjectClaimer>();
		// All layers, so the claimer can find the spawner's collider whatever its layer.
		pc.m_LayerMask = ~0;
		pc.m_TypesToClaim.Add("SwProp");
		// The test expects 10 units away to be inside the claimer's range.
		claimer.transform.position = new Vector3(10f, -800f, 0f);
		try
		{
			go.SetActive(true);
			claimer.SetActive(true);
			Assert.True(GameFixture.Run(() => !child.activeSelf, 30));
			// At 40 units away the claimable should be released and its child shown again.
			claimer.transform.position = new Vector3(40f, -800f, 0f);
			Assert.True(GameFixture.Run(() => child.activeSelf, 30));
		}
		finally
		{
			Kill(go, claimer);
		}
	}
}
