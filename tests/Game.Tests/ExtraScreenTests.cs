/*
 * Drives a level-picker start screen and a trigger-driven score label with simulated frames, key
 * presses and physics contacts, then checks the sprites, visibility, events and text they produce.
 * Each test builds its objects inactive and fills in their fields first, then activates them so
 * the components start with everything assigned. The picker test saves the pending session values
 * it overrides and restores or clears them afterwards, so later tests see the session as it was.
 * Both tests destroy what they create in finally blocks, even when an assertion fails.
 */
using System.Collections.Generic;
using Discord;
using Discord.DInput;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The level picker start screen and the juice-count trigger label.
/// </summary>
public class ExtraScreenTests
{
	/// <summary>
	/// Empty component whose only job is to be the listener owner, so StopListening removes exactly
	/// this test's listener.
	/// </summary>
	class Probe : MonoBehaviour { }

	// Keys no other test presses.
	const KeyCode Left = (KeyCode)301, Right = (KeyCode)302, Submit = (KeyCode)303, StartKey = (KeyCode)304;

	/// <summary>
	/// Sets both channels to the same channel type but attaches the source only to the X channel;
	/// init decides whether the source reads a keyboard axis or a button.
	/// </summary>
	static InputMapDefinition.ViewDefinition View(string name, ChannelType type, System.Action<InputChannelSource> init)
	{
		InputMapDefinition.ViewDefinition view = new InputMapDefinition.ViewDefinition { m_Name = name };
		view.m_ChannelX.m_ChannelType = type;
		view.m_ChannelY.m_ChannelType = type;
		InputChannelSource source = new InputChannelSource();
		init(source);
		view.m_ChannelX.AddSource(source);
		return view;
	}

	/// <summary>
	/// Creates a named child under parent that keeps its local transform (worldPositionStays is
	/// false) and returns its new Image.
	/// </summary>
	static Image Img(GameObject parent, string name)
	{
		GameObject o = new GameObject(name);
		o.transform.SetParent(parent.transform, false);
		return o.AddComponent<Image>();
	}

	/// <summary>
	/// Returns n separate Sprite instances, so Assert.Same can tell which array index the screen
	/// picked.
	/// </summary>
	static Sprite[] Sprites(int n)
	{
		Sprite[] s = new Sprite[n];
		for (int i = 0; i < n; ++i)
			s[i] = new Sprite();
		return s;
	}

	/// <summary>
	/// Holds the key for two frames and then releases it for two, so the handler sees the press and
	/// the release in separate frames rather than one held key.
	/// </summary>
	static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		GameFixture.Frames(2);
		Input.SetKey(key, false);
		GameFixture.Frames(2);
	}

	[Fact]
	public void PressStartPicksALevelUpToTheUnlockedLimitAndSignalsIt()
	{
		GameFixture.Boot();
		// Records whether pending data existed, and its old values, so the finally block can put
		// the session back the same way.
		bool hadPending = PlayerSessionManager.HasPendingData;
		int oldMax = PlayerSessionManager.GetPendingDataInt("MaxLevelID"), oldLevel = PlayerSessionManager.GetPendingDataInt("LevelID");
		// Unlocked up to 3, but the public build limit (1) caps the choice at level 1.
		PlayerSessionManager.SetPendingData("MaxLevelID", 3);
		PlayerSessionManager.SetPendingData("LevelID", 0);

		// Root stays inactive until the input map, screen and nav controls are wired, so none of
		// them runs its start-up with empty fields.
		GameObject root = new GameObject("PressStart");
		root.SetActive(false);
		InputMapDefinition def = ScriptableObject.CreateInstance<InputMapDefinition>();
		def.m_Views.Add(View("Navigate", ChannelType.Axis2D, s => s.InitAsKeyboardAxis(Left, Right, 1f, "")));
		def.m_Views.Add(View("Submit", ChannelType.Button, s => s.InitAsKeyboardButton(Submit, "")));
		def.m_Views.Add(View("Start", ChannelType.Button, s => s.InitAsKeyboardButton(StartKey, "")));
		InputMap map = root.AddComponent<InputMap>();
		map.m_Definitions = new List<InputMapDefinition> { def };
		map.m_GlobalInput = true;
		PressStartScreenHandler screen = root.AddComponent<PressStartScreenHandler>();
		screen.m_Animator = root.AddComponent<Animator>();
		// One nav control per level, each with its own frame, dot and selection images and a logo
		// object.
		screen.m_NavControls = new PressStartNavUI[3];
		for (int i = 0; i < 3; ++i)
		{
			GameObject o = new GameObject("Logo" + i);
			o.transform.SetParent(root.transform, false);
			PressStartNavUI nav = o.AddComponent<PressStartNavUI>();
			nav.m_FrameImage = Img(o, "Frame");
			nav.m_DotImage = Img(o, "Dot");
			nav.m_SelectionImage = Img(o, "Select");
			nav.m_LogoRoot = Img(o, "Logo").gameObject;
			screen.m_NavControls[i] = nav;
		}
		// Three sprites per kind, one for each nav index, so each assigned sprite reveals the
		// index the screen chose.
		screen.m_FrameSprites = Sprites(3);
		screen.m_DotSprites = Sprites(3);
		screen.m_SelectionSprites = Sprites(3);
		Probe owner = new GameObject("LevelSelectedListener").AddComponent<Probe>();
		LevelMessage picked = null;
		// Stays null until the screen signals LevelSelected, and then holds the LevelMessage it
		// sent.
		GameFlow.ListenForEvent("LevelSelected", owner, context => picked = context as LevelMessage);
		PressStartNavUI first = screen.m_NavControls[0];
		try
		{
			root.SetActive(true);
			// With LevelID 0 and the cap of 1, logo 0 is active, the frame and dot use index 1 and
			// the selection starts at index 0.
			GameFixture.Frames(3);
			// The logo of the current level shows, with the frame and dot of the max level.
			Assert.Equal(new[] { true, false, false }, System.Array.ConvertAll(screen.m_NavControls, n => n.m_LogoRoot.activeSelf));
			Assert.Same(screen.m_FrameSprites[1], first.m_FrameImage.sprite);
			Assert.Same(screen.m_DotSprites[1], first.m_DotImage.sprite);
			Assert.Same(screen.m_SelectionSprites[0], first.m_SelectionImage.sprite);
			// The selection pulses in while shown.
			Assert.InRange(first.m_SelectionImage.color.a, 0.001f, 1f);

			// The selection moves to 1, stays at 1 on a second Right because the cap is 1, returns
			// to 0 after two Lefts, then goes back to 1; moving the selection alone never signals.
			Press(Right);
			Assert.Same(screen.m_SelectionSprites[1], first.m_SelectionImage.sprite);
			Press(Right);
			Assert.Same(screen.m_SelectionSprites[1], first.m_SelectionImage.sprite);
			Press(Left);
			Press(Left);
			Assert.Same(screen.m_SelectionSprites[0], first.m_SelectionImage.sprite);
			Press(Right);
			Assert.Null(picked);

			// Another level than the one shown: the screen is covered, every logo hides, then the pick is signalled.
			Input.SetKey(Submit, true);
			// Submit stays held while Run keeps stepping frames until the event arrives.
			Assert.True(GameFixture.Run(() => picked != null));
			Input.SetKey(Submit, false);
			// The signalled level is the selected index 1, not the level 0 that was showing.
			Assert.Equal(1, picked.m_LevelID);
			Assert.True(ScreenOverlayManager.Instance.IsScreenFullyCovered);
			Assert.All(screen.m_NavControls, n => Assert.False(n.m_LogoRoot.activeSelf));
			// Further input is ignored while handing off.
			picked = null;
			// Start is pressed after the hand-off has begun, and no second pick is signalled.
			Press(StartKey);
			Assert.Null(picked);
			Assert.True(GameFixture.Run(() => !ScreenOverlayManager.Instance.IsScreenPartiallyCovered));
		}
		finally
		{
			// Releases Submit again in case an assertion failed while it was still held.
			Input.SetKey(Submit, false);
			GameFlow.StopListening(owner);
			Object.DestroyImmediate(owner.gameObject);
			Object.DestroyImmediate(root);
			// The session had pending data before, so the saved values go back; otherwise the
			// non-public ClearPendingData is called through reflection so no pending data is left
			// behind.
			if (hadPending)
			{
				PlayerSessionManager.SetPendingData("MaxLevelID", oldMax);
				PlayerSessionManager.SetPendingData("LevelID", oldLevel);
			}
			else
				typeof(PlayerSessionManager).GetMethod("ClearPendingData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(PlayerSessionManager.Instance, null);
		}
	}

	[Fact]
	public void ScoreShowsTheJuiceCountWhileThePlayerIsInside()
	{
		GameFixture.Boot();
		GameObject manager = new GameObject("ScoreManager");
		GManager game = manager.AddComponent<GManager>();
		GameObject board = new GameObject("ScoreBoard");
		// The board stays inactive until Score has its manager set, so the label starts with it.
		board.SetActive(false);
		Text text = board.AddComponent<Text>();
		Collider zone = board.AddComponent<BoxCollider>();
		zone.isTrigger = true;
		board.AddComponent<Score>().m_ManagerObject = manager;
		GameObject player = new GameObject("ScorePlayer");
		player.tag = "Player";
		Collider body = player.AddComponent<SphereCollider>();
		GameObject other = new GameObject("ScoreOther");
		Collider stray = other.AddComponent<SphereCollider>();
		try
		{
			board.SetActive(true);
			game.OverallScore = 7;
			GameFixture.Frames(2);
			// The stray collider has no Player tag, so touching it leaves the label empty.
			Physics.Touch(zone, stray);
			GameFixture.Frames(3);
			Assert.True(string.IsNullOrEmpty(text.text));
			// The tagged body enters the trigger, and the label shows the OverallScore of 7 that
			// was set before.
			Physics.Touch(zone, body);
			GameFixture.Frames(3);
			Assert.Equal("JUICE COUNT: 7", text.text);
			// Leaving the trigger sets the label to an empty string, not null.
			Physics.Separate(zone, body);
			GameFixture.Frames(3);
			Assert.Equal(string.Empty, text.text);
		}
		finally
		{
			// Only the stray contact is still open here; the body was already separated in the
			// test.
			Physics.Separate(zone, stray);
			Object.DestroyImmediate(board);
			Object.DestroyImmediate(manager);
			Object.DestroyImmediate(player);
			Object.DestroyImmediate(other);
		}
	}
}
