using System.Collections.Generic;
using Discord;
using UnityEngine;
using Xunit;

public class ViewTests
{
	static GameObject Obj(string name, Vector3 at, Transform parent = null)
	{
		GameFixture.Boot();
		GameObject obj = new GameObject(name);
		if (parent != null)
			obj.transform.SetParent(parent, false);
		obj.transform.position = at;
		return obj;
	}

	static void Destroy(params Object[] objs)
	{
		foreach (Object o in objs)
			Object.DestroyImmediate(o);
	}

	static bool Near(Vector3 a, Vector3 b, float tol = 0.01f) { return (a - b).magnitude < tol; }

	// A claimed view rig (as CameraTests builds it) with an input map holding the Look axis.
	static GameObject Rig(int id, Vector3 focusAt, out GameView view, out Camera cam, out PlayerSession player, out GameObject focus)
	{
		GameObject root = Obj("TestView", Vector3.zero);
		root.SetActive(false);
		view = root.AddComponent<GameView>();
		cam = Obj("Cam", Vector3.zero, root.transform).AddComponent<Camera>();
		InputMap map = root.AddComponent<InputMap>();
		map.enabled = false;
		map.m_Definitions = new List<InputMapDefinition>();
		map.AddInputView(new InputAxis2D { m_Name = "Look" });
		player = new GameObject("TestSession").AddComponent<PlayerSession>();
		player.m_PlayerID = id;
		player.Init();
		focus = Obj("Focus", focusAt);
		focus.AddComponent<CameraFocus>().m_primary = true;
		player.AssignGameObject(focus);
		return root;
	}

	[Fact]
	public void LevelExitCameraShowsItsPoseAndTheLensOfItsDisabledChildCamera()
	{
		GameObject root = Rig(20, new Vector3(0, 0, 5), out GameView view, out Camera cam, out PlayerSession player, out GameObject focus);
		GameObject exitObj = Obj("Exit", new Vector3(3, 4, -5), root.transform);
		exitObj.transform.rotation = Quaternion.LookRotation(new Vector3(1, 0, 0));
		Camera dummy = Obj("Dummy", Vector3.zero, exitObj.transform).AddComponent<Camera>();
		dummy.fieldOfView = 35f;
		var exit = exitObj.AddComponent<LevelExitCamera>();
		root.SetActive(true);
		player.AssignGameObject(root);
		view.SwitchCamera(exit, 0f);
		GameFixture.Frames(2);
		Assert.False(dummy.enabled);
		Assert.True(Near(cam.transform.position, new Vector3(3, 4, -5)));
		Assert.True(Near(cam.transform.forward, new Vector3(1, 0, 0)));
		Assert.Equal(35f, cam.fieldOfView, 3);
		Destroy(root, player.gameObject, focus);
	}

	[Fact]
	public void ThirdPersonCameraPullsInToItsOuterDistanceFromTheFocus()
	{
		GameObject root = Rig(21, new Vector3(0, 0, 40), out GameView view, out Camera cam, out PlayerSession player, out GameObject focus);
		var third = Obj("Third", Vector3.zero, root.transform).AddComponent<ThirdPersonCamera>();
		view.m_InitialCameraController = third;
		root.SetActive(true);
		player.AssignGameObject(root);
		GameFixture.Frames(400);
		Vector3 flat = focus.transform.position - cam.transform.position;
		flat.y = 0;
		Assert.InRange(flat.magnitude - view.CamManager.FocusFollow.Radius, 14.5f, 15.5f);
		Assert.True(Vector3.Dot(cam.transform.forward, flat.normalized) > 0.99f);
		Destroy(root, player.gameObject, focus);
	}
}
