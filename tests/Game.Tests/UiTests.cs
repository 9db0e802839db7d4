using System.Collections.Generic;
using Discord;
using Discord.DInput;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Title and options screens, device-specific labels, the loading screen, launcher banners,
/// button events, layout and small text setters.
/// </summary>
public class UiTests
{
	public class Receiver : EventReceiverMonoBehaviour
	{
		public List<string> Events = new List<string>();
		public override void OnEvent(string ev) { Events.Add(ev); }
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject o = new GameObject(name);
		o.transform.SetParent(parent.transform, false);
		return o;
	}

	static GameObject MenuPrefab<T>(params string[] buttons) where T : MenuHandler
	{
		GameObject prefab = Program.Prefab("Ui" + typeof(T).Name);
		prefab.AddComponent<T>();
		foreach (string b in buttons)
			Child(prefab, b).AddComponent<Button>();
		return prefab;
	}

	static void Click(Component root, string button)
	{
		root.transform.Find(button).GetComponent<Button>().OnPointerClick(new PointerEventData(EventSystem.current));
	}

	static T Open<T>() where T : Component
	{
		T found = null;
		Assert.True(GameFixture.Run(() => (found = Singleton<MenuManager>.Instance.GetComponentInChildren<T>()) != null
			&& !ScreenOverlayManager.Instance.IsScreenPartiallyCovered));
		return found;
	}

	static void Closed(Object menu)
	{
		Assert.True(GameFixture.Run(() => menu == null && !ScreenOverlayManager.Instance.IsScreenPartiallyCovered));
	}

	static PlayerSession AnyPlayer()
	{
		if (!PlayerSessionManager.AnyPlayers)
		{
			GameObject extras = ExtrasManager.Exists ? null : new GameObject("Extras");
			if (extras != null)
				extras.AddComponent<ExtrasManager>();
			bool check = InputSystem.Instance.m_CheckForNewDevice;
			InputSystem.Instance.m_CheckForNewDevice = true;
			Input.SetKey(KeyCode.Space, true);
			GameFixture.Frames(2);
			Input.SetKey(KeyCode.Space, false);
			GameFixture.Frames(2);
			InputSystem.Instance.m_CheckForNewDevice = check;
			if (extras != null)
				Object.DestroyImmediate(extras);
		}
		Assert.True(PlayerSessionManager.AnyPlayers);
		return PlayerSessionManager.GetPlayer(0);
	}

	static InputMap Inputs(GameObject o, string button)
	{
		InputMapDefinition def = ScriptableObject.CreateInstance<InputMapDefinition>();
		InputMapDefinition.ViewDefinition view = new InputMapDefinition.ViewDefinition { m_Name = button };
		view.m_ChannelX.m_ChannelType = ChannelType.Button;
		def.m_Views.Add(view);
		InputMap map = o.AddComponent<InputMap>();
		map.m_Definitions = new List<InputMapDefinition> { def };
		return map;
	}

	static bool On(Component root, string path) { return root.transform.Find(path).gameObject.activeSelf; }

	[Fact]
	public void TitleScreenWaitsForAJoinOrShowsTheMainMenuFromProgress()
	{
		GameFixture.Boot();
		PlayerSession player = AnyPlayer();
		string[] keys = { "LevelID", "MaxLevelID", "HighScore" };
		int[] saved = System.Array.ConvertAll(keys, k => BubblesGame.GetPlayerDataInt(k));
		bool newGame = BubblesGame.GetPlayerDataBool("IsNewGame");
		System.Reflection.FieldInfo cursorField = typeof(InputSystem).GetField("m_AllowMouseMotionAndCursor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		object cursor = cursorField.GetValue(InputSystem.Instance);
		GameObject select = Program.Prefab("UiLevelSelect");
		select.AddComponent<MenuHandler>();
		GameObject prefab = MenuPrefab<PressStartAndMainMenuHandler>("Play", "Bonus", "LevelSelect", "Options", "Credits");
		PressStartAndMainMenuHandler authored = prefab.GetComponent<PressStartAndMainMenuHandler>();
		authored.m_PressStartTextRoot = Child(prefab, "Prompt");
		authored.m_MainMenuRoot = Child(prefab, "Main");
		authored.m_PlayOption = prefab.transform.Find("Play").gameObject;
		authored.m_BonusLevelOption = prefab.transform.Find("Bonus").gameObject;
		authored.m_LevelSelectOption = prefab.transform.Find("LevelSelect").gameObject;
		authored.m_OptionsButton = prefab.transform.Find("Options").gameObject;
		authored.m_CreditsButton = prefab.transform.Find("Credits").gameObject;
		authored.m_LevelSelectPrefab = select;
		authored.m_InputMap = Inputs(prefab, "AButton");
		try
		{
			// No saved progress: the prompt shows, and with a player in it covers and closes itself.
			PlayerSessionManager.ClaimPendingDataAndPrefs(player);
			MenuHandler prompt = MenuManager.OpenMenu(prefab, MenuOpenBehavior.addToNewLayer);
			Assert.True(On(prompt, "Prompt") && !On(prompt, "Main"));
			Closed(prompt);

			// Progress taken from the pending data: the main menu, with level select after level 0.
			BubblesGame.SetPlayerDataValue("LevelID", 1);
			BubblesGame.SetPlayerDataValue("MaxLevelID", 0);
			BubblesGame.SetPlayerDataValue("HighScore", 0);
			Singleton<PlayerSessionManager>.Instance.PreparePendingPlayerData();
			MenuHandler menu = MenuManager.OpenMenu(prefab, MenuOpenBehavior.addToNewLayer);
			Assert.Equal(new[] { true, false, true, false, true }, new[] { On(menu, "Main"), On(menu, "Prompt"), On(menu, "Play"), On(menu, "Bonus"), On(menu, "LevelSelect") });
			GameFixture.Frames(2);
			Assert.Same(menu.transform.Find("Play").gameObject, EventSystem.current.currentSelectedGameObject);
			Click(menu, "LevelSelect");
			MenuHandler levels = Open<MenuHandler>();
			Assert.NotSame(menu, levels);
			MenuManager.CloseMenu(levels);
			GameFixture.Frames(2);
			Assert.Same(menu.transform.Find("LevelSelect").gameObject, EventSystem.current.currentSelectedGameObject);
			MenuManager.CloseMenu(menu);

			// On the bonus level Play is hidden and Bonus is selected.
			BubblesGame.SetPlayerDataValue("LevelID", BubblesGame.BubblesInstance.m_BonusLevelNumber);
			Singleton<PlayerSessionManager>.Instance.PreparePendingPlayerData();
			menu = MenuManager.OpenMenu(prefab, MenuOpenBehavior.addToNewLayer);
			Assert.True(!On(menu, "Play") && On(menu, "Bonus") && On(menu, "LevelSelect"));
			GameFixture.Frames(2);
			Assert.Same(menu.transform.Find("Bonus").gameObject, EventSystem.current.currentSelectedGameObject);
		}
		finally
		{
			MenuManager.CloseAllMenus();
			for (int i = 0; i < keys.Length; ++i)
				BubblesGame.SetPlayerDataValue(keys[i], saved[i]);
			BubblesGame.SetPlayerDataValue("IsNewGame", newGame);
			cursorField.SetValue(InputSystem.Instance, cursor);
			Object.DestroyImmediate(prefab);
			Object.DestroyImmediate(select);
		}
	}
}
