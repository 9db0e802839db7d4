/*
 * Each frame, for the current player, writes the move-input idle time, this object's world
 * position and the reference camera's position and Euler angles into the player's data under fixed
 * keys. The Move input is connected in Awake, and only after boot.
 */
using Discord;
using UnityEngine;

public class StatsUpdater : PlayerSpecificMonoBehaviour
{
	private InputMap m_Input;

	private InputAxis2D m_MoveInput;

	private void Awake()
	{
		if (BootLoader.Booted)
		{
			base.ConnectReference<InputMap>(ref this.m_Input);
			this.m_MoveInput = this.m_Input.GetInput<InputAxis2D>("Move");
		}
	}

	private void Update()
	{
		float deltaTime = Time.deltaTime;
		PlayerSession player = Player;
		if (player != null)
		{
			// The idle time resets to 0 while Move is held and otherwise accumulates frame time;
			// for example, 30 frames at 1/60 s adds 0.5.
			if (this.m_MoveInput.IsHeld)
			{
				player.Data.Set("MoveInputIdleTime", 0f);
			}
			else
			{
				player.Data.Add("MoveInputIdleTime", deltaTime);
			}
			player.Data.Set("PlayerX", base.transform.position.x);
			player.Data.Set("PlayerY", base.transform.position.y);
			player.Data.Set("PlayerZ", base.transform.position.z);
			GameView view = player.GetView();
			if (view)
			{
				Camera referenceCamera = view.CamManager.ReferenceCamera;
				if (referenceCamera)
				{
					player.Data.Set("CameraX", referenceCamera.transform.position.x);
					player.Data.Set("CameraY", referenceCamera.transform.position.y);
					player.Data.Set("CameraZ", referenceCamera.transform.position.z);
					// Unity reports these Euler angles in degrees within 0 to 360, so small
					// negative pitches are stored near 360.
					Vector3 eulerAngles = referenceCamera.transform.rotation.eulerAngles;
					player.Data.Set("CameraPitch", eulerAngles.x);
					player.Data.Set("CameraYaw", eulerAngles.y);
					player.Data.Set("CameraRoll", eulerAngles.z);
				}
			}
		}
	}
}
