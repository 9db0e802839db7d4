using System.Collections.Generic;
using Discord;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The game's screens and labels: tutorial text, popups opened by triggers, prompts, intro cards,
/// level select, credits, pause on the pad, the end-of-round screen and the auto labels.
/// </summary>
public class ScreenTests
{
	static GameObject Child(GameObject parent, string name)
	{
		GameObject o = new GameObject(name);
		o.transform.SetParent(parent.transform, false);
		return o;
	}

	static GameObject MenuPrefab<T>(params string[] buttons) where T : MenuHandler
	{
		GameObject prefab = Program.Prefab("Screen" + typeof(T).Name);
		prefab.AddComponent<T>();
		foreach (string b in buttons)
			Child(prefab, b).AddComponent<Button>();
		return prefab;
	}

	static void Click(Component root, string button)
	{
		root.transform.Find(button).GetComponent<Button>().OnPointerClick(new PointerEventData(EventSystem.current));
	}

	static void SetField(object target, string name, object value)
	{
		System.Type t = target.GetType();
		System.Reflection.FieldInfo f = null;
		for (; f == null && t != null; t = t.BaseType)
			f = t.GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		f.SetValue(target, value);
	}

	static void Uncovered()
	{
		Assert.True(GameFixture.Run(() => !ScreenOverlayManager.Instance.IsScreenPartiallyCovered));
	}

	static void Destroy(params Object[] objs)
	{
		foreach (Object o in objs)
			Object.DestroyImmediate(o);
	}

	[Fact]
	public void TutorialLabelsCountTheFollowersStillNeededAndShowTheirGivenText()
	{
		GameFixture.Boot();
		GameObject unlock = new GameObject("Unlock");
		unlock.tag = "UnlockTrigger";
		unlock.SetActive(false);
		UnlockTransform target = unlock.AddComponent<UnlockTransform>();
		target.enabled = false;
		unlock.SetActive(true);
		target.m_BubblesNeeded = 10;
		target.m_CurrentBubbles = 3;
		GameObject label = new GameObject("Tutorial");
		Text text = label.AddComponent<Text>();
		label.AddComponent<TutorialTrigger>();
		GameFixture.Frames(3);
		Assert.Equal("Find 7 more followers!", text.text);

		TutorialText tutorial = label.AddComponent<TutorialText>();
		Object.DestroyImmediate(label.GetComponent<TutorialTrigger>());
		tutorial.TextToControl = "Jump!";
		tutorial.UpdateText();
		Assert.Equal("Jump!", text.text);
		Destroy(label, unlock);
	}

	[Fact]
	public void TriggerOpensItsPopupUpToItsCountAndTheNamedEventClosesIt()
	{
		GameFixture.Boot();
		GameObject prefab = MenuPrefab<PromptPopupHandler>();
		prefab.GetComponent<PromptPopupHandler>().m_ClosingEvent = "ScreenTestsPopupDone";
		GameObject zone = new GameObject("PopupZone");
		Collider zoneCollider = zone.AddComponent<BoxCollider>();
		zoneCollider.isTrigger = true;
		OpenMenuOnTrigger trigger = zone.AddComponent<OpenMenuOnTrigger>();
		trigger.m_MessageToShow = prefab;
		GameObject player = new GameObject("ScreenPlayer");
		player.tag = "Player";
		Collider playerCollider = player.AddComponent<SphereCollider>();

		Physics.Touch(zoneCollider, playerCollider);
		GameFixture.Frames(2);
		Physics.Separate(zoneCollider, playerCollider);
		GameFixture.Frames(2);
		PromptPopupHandler popup = Singleton<MenuManager>.Instance.GetComponentInChildren<PromptPopupHandler>();
		Assert.NotNull(popup);
		GameFlow.SignalEvent("ScreenTestsPopupDone");
		GameFixture.Frames(1);
		Assert.True(popup == null);

		// One display only: a second touch opens nothing.
		Physics.Touch(zoneCollider, playerCollider);
		GameFixture.Frames(2);
		Physics.Separate(zoneCollider, playerCollider);
		GameFixture.Frames(2);
		Assert.Null(Singleton<MenuManager>.Instance.GetComponentInChildren<PromptPopupHandler>());
		Destroy(zone, player, prefab);
	}

	[Fact]
	public void IntroCardClosesAfterItsViewTimeAndFadeScreenOnItsEvent()
	{
		GameFixture.Boot();
		GameObject introPrefab = MenuPrefab<LevelIntroMenuHandler>();
		introPrefab.GetComponent<LevelIntroMenuHandler>().m_ViewTime = 0.5f;
		MenuHandler intro = MenuManager.OpenMenu(introPrefab, MenuOpenBehavior.addToNewLayer);
		GameFixture.Frames(20);
		Assert.True(intro != null && intro.gameObject.activeSelf);
		Assert.True(GameFixture.Run(() => intro == null, 60));

		GameObject fadePrefab = MenuPrefab<FadeScreenMenuHandler>();
		MenuHandler fade = MenuManager.OpenMenu(fadePrefab, MenuOpenBehavior.addToNewLayer);
		fade.SendMessage("CloseMenuEvent");
		GameFixture.Frames(1);
		Assert.True(fade == null);
		Destroy(introPrefab, fadePrefab);
	}
}
