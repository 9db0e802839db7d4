/*
 * Routes per-frame input from up to four XInput gamepads and a mouse/keyboard to registered
 * behaviours, assigns those devices to local players, and drives the cursor. Once BootLoader
 * reports booted, Update starts a worker thread. That thread waits on an AutoResetEvent and calls
 * XInput.ThreadUpdate each time FixedUpdate or Update signals it. The main thread then calls
 * XInput.SyncToMainThread, claims at most one new device, and calls InputUpdate on every enabled
 * InputMonoBehaviour. Device state lives in five-slot arrays, with slots 0–3 for gamepads and slot
 * 4 for mouse/keyboard, and listeners hear of new or swapped player devices through two delegates.
 * The InputView subclasses turn channel readings into held, pressed and released edges plus hold
 * time, and User32 reads the active Windows keyboard layout.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using UnityEngine;
using Discord.DInput;
using Discord.Extern;

namespace Discord
{
	/// <summary>
	/// Reached through the static Exists and Instance of DiscordSystem. Most static members do
	/// nothing, or return a default, when no instance exists.
	/// </summary>
	public class InputSystem : DiscordSystem<InputSystem>
	{	
		public enum Handedness
		{
			None,
			Right,
			Left
		}



		
		/// <summary>
		/// Created lazily in Update after boot, and joined and nulled in OnDisable.
		/// </summary>
		private Thread m_UpdateThread;
		/// <summary>
		/// Each Set wakes the worker for one pass. Because the event auto-resets, two Set calls
		/// made before the worker waits still give a single pass.
		/// </summary>
		private AutoResetEvent m_FrameSync;
		private bool m_ExpectingExit;
		/// <summary>
		/// True once FixedUpdate has signalled the worker this frame, so Update skips its own
		/// signal. Update clears it after syncing.
		/// </summary>
		private bool m_FixedSynced;
		private PlayerDeviceDelegate m_OnNewPlayerDevice;
		private PlayerDeviceDelegate m_OnPlayerDeviceChange;
		
		// Are we checking for new devices?
		public bool m_CheckForNewDevice = true;
		

		/// <summary>
		/// Registered behaviours with input enabled; only these get InputUpdate.
		/// </summary>
		private DList<DObjRefNode<InputMonoBehaviour>> m_ActiveItems = new DList<DObjRefNode<InputMonoBehaviour>>();
		/// <summary>
		/// Register appends new items here, so items start disabled. EnableInput and DisableInput
		/// move a node between this list and m_ActiveItems.
		/// </summary>
		private DList<DObjRefNode<InputMonoBehaviour>> m_Items = new DList<DObjRefNode<InputMonoBehaviour>>();
		private InputFilter m_Filter = new InputFilter();
		
		/// <summary>
		/// A value of 1 selects single-player device swapping in CheckForNewPlayerDevice.
		/// </summary>
		private int m_MaxLocalPlayers = 1;
		/// <summary>
		/// A seen device can be claimed by any activity instead of a start press.
		/// </summary>
		private bool[] m_EverSeenDevice;
		/// <summary>
		/// Holds the player index using each device slot, or -1 when the slot is free.
		/// </summary>
		private int[] m_DeviceAssigned;
		/// <summary>
		/// Counts the player slots handed out; nothing in this file lowers it, so a slot, once
		/// made, stays.
		/// </summary>
		private int m_PlayerCount;

		/// <summary>
		/// Indexed by player; None when that player has no device.
		/// </summary>
		private PlayerInputDevice[] m_PlayerDevice;

		/// <summary>
		/// Set when mouse/keyboard is assigned and cleared when it is unassigned; Update uses it in
		/// the cursor choice.
		/// </summary>
		private bool m_LockAndHideCursor;
		private bool m_AllowMouseMotionAndCursor;
		private bool m_AssumeMouseKeyDevice;
		private bool m_AllowAnyInputToStart;
		private Handedness m_Handedness;

		/// <summary>
		/// Compared with the handle read in each Update; the layout name is rebuilt only when the
		/// two differ.
		/// </summary>
		private long m_KeyboardLayout = -1;
		/// <summary>
		/// After the first rebuild this holds "K" followed by the layout identifier, and
		/// MatchesLayout compares against it.
		/// </summary>
		private string m_KeyboardLayoutName = "none";

		private StringBuilder m_StringBuilder = new StringBuilder(16);

		/// <summary>
		/// Write-only; the value is dropped when no instance exists.
		/// </summary>
		public static bool AllowMouseMotionAndCursor
		{
			set
			{
				if (Exists)
				{
					Instance.m_AllowMouseMotionAndCursor = value;
				}
			}
		}

		public static bool AllowAnyInputToStart
		{
			set
			{
				if (Exists)
				{
					Instance.m_AllowAnyInputToStart = value;
				}
			}
		}

		public static InputFilter Filter
		{
			get
			{
				if (Exists)
				{
					return Instance.m_Filter;
				}

				return null;
			}
		}

		/// <summary>
		/// Ignored while the game is paused, so handedness can't change from a pause menu.
		/// </summary>
		public static void SetHandedness(Handedness hand)
		{
			if (Exists && !PauseManager.IsGamePaused)
			{
				Instance.m_Handedness = hand;
			}
		}

		public static bool IsLeftHanded()
		{
			return Exists ? Instance.m_Handedness == Handedness.Left : false;
		}

		/// <summary>
		/// A null or empty test matches any layout, and with no instance every test matches.
		/// Otherwise the comparison is exact and case-sensitive.
		/// </summary>
		public static bool MatchesLayout(string test)
		{
			if (Exists)
			{
				if (string.IsNullOrEmpty(test))
				{
					return true;
				}

				return test.Equals(Instance.m_KeyboardLayoutName);
			}

			return true;
		}

		public void SetMaxLocalPlayers(int value)
		{
			// Can't change player while we're booting.
			if (!BootLoader.Booted)
			{
				// Only reached before boot; once BootLoader.Booted is true, calls leave the value
				// unchanged.
				m_MaxLocalPlayers = value;
			}
		}
		
		/// <summary>
		/// m_Ref is refreshed on every call, but the node is appended only when the item is not
		/// already registered, so repeat calls don't duplicate it.
		/// </summary>
		public static void Register(InputMonoBehaviour item)
		{
			if (Exists)
			{
				item.Linkage.m_Ref = item;			

				if (!item.Registered)
				{
					Instance.m_Items.InsertAtEnd(item.Linkage);
				}
			}
		}

		/// <summary>
		/// Clearing m_Ref matters because both update walks skip nodes whose m_Ref is null.
		/// </summary>
		public static void UnRegister(InputMonoBehaviour item)
		{
			if (Exists && item.Registered)
			{
				item.Linkage.Remove();
				item.Linkage.m_Ref = null;
			}
		}

		/// <summary>
		/// The Parent check turns repeat calls into no-ops, so OnInputEnable runs once per
		/// transition. Unregistered items are ignored.
		/// </summary>
		public static void EnableInput(InputMonoBehaviour item)
		{
			if (item.Registered && Exists)
			{
				// If the parent of the linkage is the inactive list, move it to the active list.
				if (item.Linkage.Parent == Instance.m_Items)
				{
					Instance.m_ActiveItems.InsertAtEnd(item.Linkage);
					item.OnInputEnable();
				}
			}
		}

		/// <summary>
		/// Mirrors EnableInput: OnInputDisable runs only when the node really leaves the active
		/// list.
		/// </summary>
		public static void DisableInput(InputMonoBehaviour item)
		{
			if (item.Registered && Exists)
			{
				if (item.Linkage.Parent == Instance.m_ActiveItems)
				{
					Instance.m_Items.InsertAtEnd(item.Linkage);
					item.OnInputDisable();
				}
			}
		}
		
		
		/// <summary>
		/// While true, CheckDevice claims mouse/keyboard whenever it is free, without waiting for
		/// any key.
		/// </summary>
		public static void AssumeMouseKeyboardDevice(bool val = true)
		{
			if (Exists)
			{
				Instance.m_AssumeMouseKeyDevice = val;
			}
		}
			
		/// <summary>
		/// Existing players are replayed to newDevice at once, so a late listener still learns
		/// every assigned device. Removing before adding keeps a delegate from being subscribed
		/// twice.
		/// </summary>
		public static void ListenForPlayerDevice(PlayerDeviceDelegate newDevice, PlayerDeviceDelegate changeDevice)
		{
			if (Exists)
			{
				if (Instance.m_PlayerCount > 0)
				{
					for (int i = 0; i < Instance.m_PlayerCount; ++i)
					{
						newDevice(i, GetPlayerDevice(i));	
					}
				}
			
				Instance.m_OnNewPlayerDevice -= newDevice;
				Instance.m_OnNewPlayerDevice += newDevice;
				Instance.m_OnPlayerDeviceChange -= changeDevice;
				Instance.m_OnPlayerDeviceChange += changeDevice;
			}
		}
		
		public static void StopListeningForPlayerDevice(PlayerDeviceDelegate newDevice, PlayerDeviceDelegate changeDevice)
		{
			if (Exists)
			{
				Instance.m_OnNewPlayerDevice -= newDevice;
				Instance.m_OnPlayerDeviceChange -= changeDevice;	
			}
		}
		
		/// <summary>
		/// Polls pad slots 0 to 3 in order.
		/// </summary>
		public static bool AnyPadsConnected()
		{
			return XInput.PadConnected(0) || XInput.PadConnected(1) || XInput.PadConnected(2) || XInput.PadConnected(3);
		}

		/// <summary>
		/// Negative IDs give None. Non-negative IDs index the five-slot array directly, so the ID
		/// must be below 5 and an instance must exist.
		/// </summary>
		public static PlayerInputDevice GetPlayerDevice(int playerID)
		{

			return playerID >= 0 ? Instance.m_PlayerDevice[playerID] : PlayerInputDevice.None;
		}
		
		/// <summary>
		/// Returns true for any gamepad and also for a negative ID. It returns false only for a
		/// valid player on mouse/keyboard or with no device.
		/// </summary>
		public static bool IsPlayerUsingPad(int playerID)
		{
			// Anything that isn't mouse/keyboard and not None
			if (playerID >= 0)
			{
				PlayerInputDevice device = GetPlayerDevice(playerID);

				if (device == PlayerInputDevice.MouseKeyboard)	return false;
				if (device == PlayerInputDevice.None)			return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Returns true for mouse/keyboard, and also for a negative ID.
		/// </summary>
		public static bool IsPlayerUsingMouseKeyboard(int playerID)
		{
			if (playerID >= 0)
			{
				PlayerInputDevice device = GetPlayerDevice(playerID);

				if (device == PlayerInputDevice.MouseKeyboard)	return true;
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Gives 0–3 for a gamepad, and -1 for mouse/keyboard, None or a negative ID.
		/// </summary>
		public static int GetPlayerPadID(int playerID)
		{
			PlayerInputDevice device = GetPlayerDevice(playerID);
			return GetGamePadID(device);
		}

		/// <summary>
		/// Must run before Update or any player query, because all three arrays stay null until
		/// then. Touches are also reported as mouse input.
		/// </summary>
		public void Init()
		{
			UnityEngine.Input.simulateMouseWithTouches = true;
			
			m_EverSeenDevice = new bool[5];
			m_DeviceAssigned = new int[5];
			m_PlayerDevice = new PlayerInputDevice[5];
			
			for (int i = 0; i < m_PlayerDevice.Length; ++i)
			{
				m_PlayerDevice[i] = PlayerInputDevice.None;
			}
			
			for (int i = 0; i < 5; ++i)
			{
				m_EverSeenDevice[i] = false;
				// -1 marks a device slot as free.
				m_DeviceAssigned[i] = -1;
			}
		}

		// Thread to run all seperate xinput calls
		private void ThreadUpdate()
		{
			// The flag is checked again after waking because OnDisable sets it and then signals;
			// that wake must exit without another XInput pass.
			while (!m_ExpectingExit)
			{
				m_FrameSync.WaitOne();

				if (!m_ExpectingExit)
				{
					XInput.ThreadUpdate(this);
				}
			}
		}
		
		/// <summary>
		/// Every registered behaviour, enabled or not, hears of a filter change. next is read
		/// before each callback so a callback that moves or removes its own node doesn't derail the
		/// walk.
		/// </summary>
		private void OnFilterChange()
		{
			DObjRefNode<InputMonoBehaviour> iter = m_ActiveItems.Root;
			DObjRefNode<InputMonoBehaviour> next = iter;
			
			while (iter != null)
			{
				next = iter.Next;
				
				if ((iter.m_Ref != null))
				{
					iter.m_Ref.OnFilterChange();				
				}
				
				iter = next;
			}
			
			iter = m_Items.Root;
			
			while (iter != null)
			{
				next = iter.Next;
				
				if ((iter.m_Ref != null))
				{
					iter.m_Ref.OnFilterChange();				
				}
				
				iter = next;
			}
		}
		
		
		protected override void OnEnable()
		{
			base.OnEnable();
			// Subscribes this instance so filter changes reach every registered item.
			m_Filter.ListenForChange(OnFilterChange);
		}
		
		void OnDisable()
		{
			// The thread exits at its next wake-up, so it is woken here and joined before Update
			// can clear the flag for a new one.
			m_ExpectingExit = true;
			if (m_UpdateThread != null)
			{
				m_FrameSync.Set();
				m_UpdateThread.Join();
			}
			m_UpdateThread = null;
		}

		/// <summary>
		/// Unity can run FixedUpdate zero or several times per frame, and only the first call each
		/// frame wakes the worker. m_FrameSync is null until Update has created it after boot.
		/// </summary>
		void FixedUpdate()
		{
			if (!m_FixedSynced)
			{
				m_FixedSynced = true;

				if (m_FrameSync != null)
				{
					m_FrameSync.Set();
				}
			}
		}

		/// <summary>
		/// Any other device, including None, counts as unassigned.
		/// </summary>
		private bool IsDeviceAssigned(PlayerInputDevice device)
		{
			switch(device)
			{
				case PlayerInputDevice.Gamepad0:			return m_DeviceAssigned[0] >= 0;
				case PlayerInputDevice.Gamepad1:			return m_DeviceAssigned[1] >= 0;
				case PlayerInputDevice.Gamepad2:			return m_DeviceAssigned[2] >= 0;
				case PlayerInputDevice.Gamepad3:			return m_DeviceAssigned[3] >= 0;
				case PlayerInputDevice.MouseKeyboard:		return m_DeviceAssigned[4] >= 0;
			}
			
			return false;
		}
		
		private bool EverSeenDevice(PlayerInputDevice device)
		{
			switch(device)
			{
				case PlayerInputDevice.Gamepad0:			return m_EverSeenDevice[0];
				case PlayerInputDevice.Gamepad1:			return m_EverSeenDevice[1];
				case PlayerInputDevice.Gamepad2:			return m_EverSeenDevice[2];
				case PlayerInputDevice.Gamepad3:			return m_EverSeenDevice[3];
				case PlayerInputDevice.MouseKeyboard:		return m_EverSeenDevice[4];
			}
			
			return false;
		}
		
		/// <summary>
		/// Returns -1 for None and for free slots alike.
		/// </summary>
		private int GetPlayerAssignedToDevice(PlayerInputDevice device)
		{
			switch(device)
			{
				case PlayerInputDevice.Gamepad0:			return m_DeviceAssigned[0];
				case PlayerInputDevice.Gamepad1:			return m_DeviceAssigned[1];
				case PlayerInputDevice.Gamepad2:			return m_DeviceAssigned[2];
				case PlayerInputDevice.Gamepad3:			return m_DeviceAssigned[3];
				case PlayerInputDevice.MouseKeyboard:		return m_DeviceAssigned[4];
			}
			
			return -1;
		
		}
		
		/// <summary>
		/// Marks the slot as held by the player and as seen, then records the device for that
		/// player. For None only m_PlayerDevice is written. In single-player mode the caller frees
		/// the old device first.
		/// </summary>
		private void AssignDevice(PlayerInputDevice device, int player)
		{
			switch(device)
			{
				case PlayerInputDevice.Gamepad0:
				{
					m_DeviceAssigned[0] = player;
					m_EverSeenDevice[0] = true;
				}
				break;
				
				case PlayerInputDevice.Gamepad1:
				{
					m_DeviceAssigned[1] = player;
					m_EverSeenDevice[1] = true;
				}
				break;
				
				case PlayerInputDevice.Gamepad2:
				{
					m_DeviceAssigned[2] = player;
					m_EverSeenDevice[2] = true;
				}
				break;
				
				case PlayerInputDevice.Gamepad3:
				{
					m_DeviceAssigned[3] = player;
					m_EverSeenDevice[3] = true;
				}
				break;
				
				case PlayerInputDevice.MouseKeyboard:
				{
					m_DeviceAssigned[4] = player;
					m_EverSeenDevice[4] = true;
					
					// Lets Update lock the cursor for a keyboard player during play.
					m_LockAndHideCursor = true;
				}
				break;
			}

			m_PlayerDevice[player] = device;
		}
		
		/// <summary>
		/// Returns the player that held the device, or -1 if it was free or None, and resets that
		/// player's entry to None.
		/// </summary>
		private int UnAssignDevice(PlayerInputDevice device)
		{
			int player = -1;
			switch(device)
			{
				case PlayerInputDevice.Gamepad0:
				{
					player = m_DeviceAssigned[0];
					m_DeviceAssigned[0] = -1;
				}
				break;
				
				case PlayerInputDevice.Gamepad1:
				{
					player = m_DeviceAssigned[1];
					m_DeviceAssigned[1] = -1;
				}
				break;
				
				case PlayerInputDevice.Gamepad2:
				{
					player = m_DeviceAssigned[2];
					m_DeviceAssigned[2] = -1;
				}
				break;
				
				case PlayerInputDevice.Gamepad3:
				{
					player = m_DeviceAssigned[3];
					m_DeviceAssigned[3] = -1;
				}
				break;
				
				case PlayerInputDevice.MouseKeyboard:
				{
					player = m_DeviceAssigned[4];
					m_DeviceAssigned[4] = -1;
					
					m_LockAndHideCursor = false;
				}
				break;
			}
			
			if (player >= 0)
			{
				m_PlayerDevice[player] = PlayerInputDevice.None;
			}
			
			return player;
		}
		
		/// <summary>
		/// No-op when the player has no device, because None matches no case.
		/// </summary>
		private void UnAssignPlayerDevice(int player)
		{
			UnAssignDevice(m_PlayerDevice[player]);
		}
		
		private static int GetGamePadID(PlayerInputDevice device)
		{
			switch(device)
			{
				case PlayerInputDevice.Gamepad0:			return 0;
				case PlayerInputDevice.Gamepad1:			return 1;
				case PlayerInputDevice.Gamepad2:			return 2;
				case PlayerInputDevice.Gamepad3:			return 3;
			}
			
			return -1;
		}
		
		/// <summary>
		/// Claims a free expected device that shows qualifying input this frame and writes it to
		/// res; otherwise res becomes None. A never-seen device needs a deliberate press. A seen
		/// one, or any pad while m_AllowAnyInputToStart is set, is claimed by any activity.
		/// </summary>
		private bool CheckDevice(PlayerInputDevice expected, ref PlayerInputDevice res)
		{
			if (!IsDeviceAssigned(expected))
			{
				int id = GetGamePadID(expected);
				
				if (id >= 0)
				{
					// Example: a Gamepad1 that was swapped out earlier is reclaimed by any stick
					// or button change, while a fresh Gamepad1 needs Start or A.
					if (EverSeenDevice(expected) || m_AllowAnyInputToStart)
					{
						if (XInput.AnyPadStateChange(id))
						{
							m_EverSeenDevice[id] = true;
							res = expected;
							return true;
						}
					}
					else
					{
						if (XInput.PadButtonPressed(id, GamepadButton.Button_Start) || XInput.PadButtonPressed(id, GamepadButton.Button_A))
						{
							m_EverSeenDevice[id] = true;
							res = expected;
							return true;
						}
					}
				}
				else
				{
					// Slot 4 is mouse/keyboard in both arrays.
					id = 4;
					
					// This claims mouse/keyboard on every check while it is free. In single-player
					// mode, a pad that takes player 0 loses it to mouse/keyboard on the next
					// frame.
					if (m_AssumeMouseKeyDevice)
					{
						m_EverSeenDevice[id] = true;
						res = expected;
						return true;
					}
					
					if (EverSeenDevice(expected))
					{
						bool result = false;
						
						// Mouse motion counts only outside the editor and only for a device
						// already seen; a reading above 2 on either axis is needed.
						if (!Application.isEditor)
						{
							if (XInput.GetMouseAxisFromEnum(MouseAxis.Mouse_X) > 2) result = true;
							else if (XInput.GetMouseAxisFromEnum(MouseAxis.Mouse_Y) > 2) result = true;
						}
						
						// Return counts on release; the other keys count on press.
						if (UnityEngine.Input.GetKeyUp(KeyCode.Return)) result = true;
						else if (UnityEngine.Input.GetKeyDown(KeyCode.Space)) result = true;
						else if (UnityEngine.Input.GetKeyDown(KeyCode.Escape)) result = true;
						else if (UnityEngine.Input.GetKeyDown(KeyCode.UpArrow)) result = true;
						else if (UnityEngine.Input.GetKeyDown(KeyCode.DownArrow)) result = true;
						else if (UnityEngine.Input.GetKeyDown(KeyCode.LeftArrow)) result = true;
						else if (UnityEngine.Input.GetKeyDown(KeyCode.RightArrow)) result = true;
						else if (UnityEngine.Input.GetKeyDown(KeyCode.W)) result = true;
						else if (UnityEngine.Input.GetKeyDown(KeyCode.A)) result = true;
						else if (UnityEngine.Input.GetKeyDown(KeyCode.S)) result = true;
						else if (UnityEngine.Input.GetKeyDown(KeyCode.D)) result = true;
						
						if (result)
						{
							m_EverSeenDevice[id] = true;
							res = expected;
							return true;
						}
					}
					else
					{
						bool result = false;
						
						// A first claim can't come from mouse motion. It needs a release of Return
						// or the left mouse button, or a press of Escape, Space, an arrow key or
						// WASD.
						if (UnityEngine.Input.GetKeyUp(KeyCode.Return)) result = true;
						else if (UnityEngine.Input.GetKeyUp(KeyCode.Mouse0)) result = true;
						else if (UnityEngine.Input.GetKeyDown(KeyCode.Escape)) result = true;
						else if (UnityEngine.Input.GetKeyDown(KeyCode.Space)) result = true;
						else if (UnityEngine.Input.GetKeyDown(KeyCode.UpArrow)) result = true;
						else if (UnityEngine.Input.GetKeyDown(KeyCode.DownArrow)) result = true;
						else if (UnityEngine.Input.GetKeyDown(KeyCode.LeftArrow)) result = true;
						else if (UnityEngine.Input.GetKeyDown(KeyCode.RightArrow)) result = true;
						else if (UnityEngine.Input.GetKeyDown(KeyCode.W)) result = true;
						else if (UnityEngine.Input.GetKeyDown(KeyCode.A)) result = true;
						else if (UnityEngine.Input.GetKeyDown(KeyCode.S)) result = true;
						else if (UnityEngine.Input.GetKeyDown(KeyCode.D)) result = true;
						
						if (result)
						{
							m_EverSeenDevice[id] = true;
							res = expected;
							return true;
						}
					}
				}
			}
			
			// Also reached when the device is already assigned.
			res = PlayerInputDevice.None;
			return false;
		}
		
		/// <summary>
		/// Checks in fixed order, Gamepad0–3 then mouse/keyboard, and returns the first device
		/// claimed, so at most one device is taken per frame. If pad 2 and the keyboard fire
		/// together, pad 2 wins and the keyboard needs fresh input later.
		/// </summary>
		private PlayerInputDevice AnyNewDeviceInput()
		{
			PlayerInputDevice res = PlayerInputDevice.None;
			
			if (CheckDevice(PlayerInputDevice.Gamepad0, ref res))			return res;
			if (CheckDevice(PlayerInputDevice.Gamepad1, ref res))			return res;
			if (CheckDevice(PlayerInputDevice.Gamepad2, ref res))			return res;
			if (CheckDevice(PlayerInputDevice.Gamepad3, ref res))			return res;
			if (CheckDevice(PlayerInputDevice.MouseKeyboard, ref res))		return res;
			
			return res;
		}
		
		private void InvokeNewPlayerCalls(int player, PlayerInputDevice device)
		{
			if (m_OnNewPlayerDevice != null)
			{
				m_OnNewPlayerDevice(player, device);
			}
		}

		private void InvokePlayerDeviceCalls(int player, PlayerInputDevice device)
		{
			if (m_OnPlayerDeviceChange != null)
			{
				m_OnPlayerDeviceChange(player, device);
			}
		}
		
		/// <summary>
		/// Only unassigned devices are offered, so a player's current device never triggers a swap
		/// to itself.
		/// </summary>
		private void CheckForNewPlayerDevice()
		{
			PlayerInputDevice device = AnyNewDeviceInput();
			
			if (device != PlayerInputDevice.None)
			{
				if (m_MaxLocalPlayers == 1)
				{
					if (m_PlayerCount == 0)
					{
						AssignDevice(device, 0);
						m_PlayerCount = 1;
						
						InvokeNewPlayerCalls(0, device);
					}
					else
					{
						// Example: player 0 is on Gamepad0 and a key is pressed. Gamepad0 is
						// freed, mouse/keyboard goes to player 0, and change listeners get (0,
						// MouseKeyboard).
						UnAssignPlayerDevice(0);
						AssignDevice(device, 0);
						
						InvokePlayerDeviceCalls(0, device);
					}
				}
				else
				{
					// Example with a maximum of 2: pad 1 becomes player 0, the keyboard becomes
					// player 1, and any later device is ignored.
					if (m_PlayerCount < m_MaxLocalPlayers)
					{
						AssignDevice(device, m_PlayerCount);
						m_PlayerCount = m_PlayerCount + 1;
						
						InvokeNewPlayerCalls(m_PlayerCount - 1, device);
					}
				}
			}
		}
		

		void Update()
		{
			if (BootLoader.Booted)
			{
				// The thread is made on the first booted frame and again after OnDisable nulls it.
				// The exit flag is reset before Start so the new thread doesn't quit at once.
				if (m_UpdateThread == null)
				{
					m_ExpectingExit = false;
					m_FrameSync = new AutoResetEvent(false);
					m_UpdateThread = new Thread(ThreadUpdate);
					m_UpdateThread.Start();
				}
				
				// Signals only if no FixedUpdate did so this frame, so the worker gets one signal
				// per frame.
				if (!m_FixedSynced)
				{
					m_FrameSync.Set();
				}
				
				// Polled every frame; for example, switching layout changes the handle and
				// triggers a rebuild of the name.
				long currLayout = User32.GetKeyboardLayout();
				if (currLayout != m_KeyboardLayout)
				{
					m_KeyboardLayout = currLayout;
					
					m_StringBuilder.Length = 0;
					m_StringBuilder.Append("K");
					
					m_StringBuilder.Append(User32.GetKeyboardLayoutName());
					
					m_KeyboardLayoutName = m_StringBuilder.ToString();
				}

				XInput.SyncToMainThread(this);
				// Cleared after the sync so the next frame's first FixedUpdate signals the worker
				// again.
				m_FixedSynced = false;
				
				if (m_CheckForNewDevice)
				{
					CheckForNewPlayerDevice();
				}
				
				// next is read before InputUpdate so an item that disables or unregisters itself
				// during its own update doesn't break the walk.
				DObjRefNode<InputMonoBehaviour> iter = m_ActiveItems.Root;
				DObjRefNode<InputMonoBehaviour> next = iter;
				
				while (iter != null)
				{
					next = iter.Next;
					
					if ((iter.m_Ref != null))
					{
						iter.m_Ref.InputUpdate();				
					}
					
					iter = next;
				}
			
				
				// The rules apply in order. With mouse/keyboard assigned and menu selectables
				// present, the cursor is free and shown; with neither, it is free and hidden.
				// Otherwise it is locked and hidden only while m_LockAndHideCursor is set, the
				// game isn't paused and mouse motion isn't allowed, and is free and shown in every
				// other case. Example: a keyboard player in play with no menu is locked; pausing
				// frees the cursor and shows it.
				if (IsDeviceAssigned(PlayerInputDevice.MouseKeyboard) && MenuManager.ContainsSelectables)
				{
					UnityEngine.Cursor.lockState = CursorLockMode.None;
					UnityEngine.Cursor.visible = true;
				}
				else if (!IsDeviceAssigned(PlayerInputDevice.MouseKeyboard) && !MenuManager.ContainsSelectables)
				{
					UnityEngine.Cursor.lockState = CursorLockMode.None;
					UnityEngine.Cursor.visible = false;
				}
				else if (m_LockAndHideCursor && !PauseManager.IsGamePaused && !m_AllowMouseMotionAndCursor)
				{
					UnityEngine.Cursor.lockState = CursorLockMode.Locked;
					UnityEngine.Cursor.visible = false;
				}
				else
				{
					UnityEngine.Cursor.lockState = CursorLockMode.None;
					UnityEngine.Cursor.visible = true;
				}

				if (UnityEngine.Cursor.lockState == CursorLockMode.Locked)
				{
					UnityEngine.Cursor.visible = false;
				}
			}
		}
	}
	
	
	/// <summary>
	/// Base for one named mapped input. Subclasses read m_ChannelX, plus m_ChannelY for the 2D
	/// case, in UpdateState; press and release edges come from comparing IsHeld with WasHeld.
	/// </summary>
	public abstract class InputView
	{
		private StringDelegate m_OnPressed;
		private StringDelegate m_OnReleased;

		public InputChannel m_ChannelX;
		public InputChannel m_ChannelY;
		public string m_Name;
		public InputMapDefinition m_Definition;


		/// <summary>
		/// True only on the update where the state stops being held.
		/// </summary>
		public bool WasJustReleased
		{
			get { return !IsHeld && WasHeld; }
		}

		public bool WasJustPressed
		{
			get { return IsHeld && !WasHeld; }
		}

		public abstract float HoldTime
		{
			get;
		}

		public abstract bool IsHeld
		{
			get;
		}

		public abstract bool WasHeld
		{
			get;
		}

		/// <summary>
		/// Removing before adding keeps a listener from being called twice.
		/// </summary>
		public void ListenForPressed(StringDelegate call)
		{
			m_OnPressed -= call;
			m_OnPressed += call;
		}

		public void StopListeningForPressed(StringDelegate call)
		{
			m_OnPressed -= call;
		}

		public void ListenForReleased(StringDelegate call)
		{
			m_OnReleased -= call;
			m_OnReleased += call;
		}

		public void StopListeningForReleased(StringDelegate call)
		{
			m_OnReleased -= call;
		}

		public abstract ChannelType GetInputType();

		public abstract void UpdateState(int playerID);

		public abstract void Disable();
		
		public abstract void Enable();

		/// <summary>
		/// Subclasses call this after every state write. At most one event fires, since the two
		/// edges exclude each other, and listeners receive m_Name.
		/// </summary>
		protected void InvokeStateChangeCalls()
		{
			if (m_OnReleased != null && WasJustReleased) 	m_OnReleased(m_Name);
			if (m_OnPressed != null && WasJustPressed)		m_OnPressed(m_Name);
		}
		
		
	}

	public class InputButton : InputView
	{
		bool m_PreviousState;
		bool m_CurrentState;
		float m_HoldTime;


		public override bool IsHeld
		{
			get { return m_CurrentState; }
		}

		public override bool WasHeld
		{
			get { return m_PreviousState; }
		}

		public override float HoldTime
		{
			get { return m_HoldTime; }
		}

		public bool Value
		{
			get { return m_CurrentState; }
		}

		public override ChannelType GetInputType()
		{
			return ChannelType.Button;
		}

		/// <summary>
		/// Hold time uses IsHeld from before the new read, so it lags one update. The press frame
		/// leaves it at 0, the next frame adds deltaTime, the release frame adds one more, and it
		/// drops to 0 the update after.
		/// </summary>
		public override void UpdateState(int playerID)
		{
			m_HoldTime = IsHeld ? m_HoldTime += UnityEngine.Time.deltaTime : 0f;

			m_PreviousState = m_CurrentState;
			m_CurrentState = m_ChannelX.GetAsButton(playerID);

			InvokeStateChangeCalls();
		}
		
		/// <summary>
		/// Forcing the state to false fires a release to listeners if the button was held in the
		/// last update.
		/// </summary>
		public override void Disable()
		{
			m_PreviousState = m_CurrentState;
			m_CurrentState = false;
			
			InvokeStateChangeCalls();
		}
		
		/// <summary>
		/// Does nothing; state picks up again on the next UpdateState.
		/// </summary>
		public override void Enable()
		{
		}
	}

	/// <summary>
	/// Counted as held when the value's magnitude exceeds 0.1 in either direction, so -0.3 is held
	/// and 0.05 is not.
	/// </summary>
	public class InputAxis : InputView
	{
		private float m_CurrentValue;
		private float m_PreviousValue;
		private float m_HoldTime;

		public float Value { get { return m_CurrentValue; } }
		
		public static implicit operator float(InputAxis val) { return val.Value; }

		public override bool IsHeld { get { return UnityEngine.Mathf.Abs(m_CurrentValue) > 0.1f; } }

		public override bool WasHeld { get { return UnityEngine.Mathf.Abs(m_PreviousValue) > 0.1f; } }

		public override float HoldTime { get { return m_HoldTime; } }

		public override ChannelType GetInputType() { return ChannelType.Axis; }

		/// <summary>
		/// Same one-update hold-time lag as InputButton.
		/// </summary>
		public override void UpdateState(int playerID)
		{
			m_HoldTime = IsHeld ? m_HoldTime += UnityEngine.Time.deltaTime : 0f;

			m_PreviousValue = m_CurrentValue;
			m_CurrentValue = m_ChannelX.GetAsAxis(playerID);

			InvokeStateChangeCalls();
		}
		
		/// <summary>
		/// Zeroing fires a release to listeners if the last value was past the 0.1 threshold.
		/// </summary>
		public override void Disable()
		{
			m_PreviousValue = m_CurrentValue;
			m_CurrentValue = 0f;
			
			InvokeStateChangeCalls();
		}
		
		public override void Enable()
		{
		}
	}

	/// <summary>
	/// Follows the same threshold and edge rules as InputAxis, but reads the channel through
	/// GetAsValue.
	/// </summary>
	public class InputValue : InputView
	{
		private float m_CurrentValue;
		private float m_PreviousValue;
		private float m_HoldTime;

		public float Value	{ get { return m_CurrentValue; } }

		public static implicit operator float(InputValue val) { return val.Value; }

		public override bool IsHeld { get { return UnityEngine.Mathf.Abs(m_CurrentValue) > 0.1f; } }

		public override bool WasHeld { get { return UnityEngine.Mathf.Abs(m_PreviousValue) > 0.1f; } }

		public override float HoldTime { get { return m_HoldTime; } }

		public override ChannelType GetInputType() { return ChannelType.Value; }

		public override void UpdateState(int playerID)
		{
			m_HoldTime = IsHeld ? m_HoldTime += UnityEngine.Time.deltaTime : 0f;

			m_PreviousValue = m_CurrentValue;
			m_CurrentValue = m_ChannelX.GetAsValue(playerID);

			InvokeStateChangeCalls();
		}
		
		public override void Disable()
		{
			m_PreviousValue = m_CurrentValue;
			m_CurrentValue = 0f;
			
			InvokeStateChangeCalls();
		}
		
		public override void Enable()
		{
		}
	}

	/// <summary>
	/// Held uses the vector's length, so (0.08, 0.08), with a length of about 0.113, is held even
	/// though each component is below 0.1.
	/// </summary>
	public class InputAxis2D : InputView
	{
		private UnityEngine.Vector2 m_CurrentValue;
		private UnityEngine.Vector2 m_PreviousValue;
		private float m_HoldTime;

		public UnityEngine.Vector2 Value { get { return m_CurrentValue; } }

		public static implicit operator UnityEngine.Vector2(InputAxis2D val) { return val.Value; }

		public override bool IsHeld { get { return m_CurrentValue.magnitude > 0.1f; } }

		public override bool WasHeld { get { return m_PreviousValue.magnitude > 0.1f; } }

		public override float HoldTime { get { return m_HoldTime; } }

		public override ChannelType GetInputType() { return ChannelType.Axis2D; }

		public override void UpdateState(int playerID)
		{
			m_HoldTime = IsHeld ? m_HoldTime += UnityEngine.Time.deltaTime : 0f;

			// Vector2 is a struct, so this keeps a copy, and the field writes below don't alter
			// it.
			m_PreviousValue = m_CurrentValue;
			m_CurrentValue.x = m_ChannelX.GetAsAxis(playerID);
			m_CurrentValue.y = m_ChannelY.GetAsAxis(playerID);

			InvokeStateChangeCalls();
		}
		
		public override void Disable()
		{
			m_PreviousValue = m_CurrentValue;
			m_CurrentValue = VectorUtils.zero2;
			
			InvokeStateChangeCalls();
		}
		
		public override void Enable()
		{
		}
	}
}

namespace Discord.Extern
{
	/// <summary>
	/// P/Invoke wrappers over the keyboard-layout functions of user32.dll.
	/// </summary>
	public static class User32
	{
		/// <summary>
		/// The Win32 layout-name length: eight identifier characters plus the terminator.
		/// </summary>
		private const int KL_NAMELENGTH = 9;

		[DllImport("user32.dll")]
		private static extern long GetKeyboardLayoutName(StringBuilder pwszKLID);
		
		[DllImport("user32.dll")]
		private static extern long GetKeyboardLayout(uint threadId);
		
		/// <summary>
		/// Thread ID 0 asks for the calling thread's layout; Update calls this on the main thread.
		/// </summary>
		public static long GetKeyboardLayout()
		{
			return GetKeyboardLayout(0);
		}
		
		/// <summary>
		/// Shared buffer, overwritten by every call.
		/// </summary>
		private static StringBuilder s_StringBuilder = new StringBuilder(KL_NAMELENGTH);
		
		/// <summary>
		/// Hands the filled buffer and char.ToUpperInvariant to StringUtils.ExecuteOnCharacters and
		/// returns its string; InputSystem then prefixes it with K.
		/// </summary>
		public static string GetKeyboardLayoutName()
		{
			GetKeyboardLayoutName(s_StringBuilder);
			return StringUtils.ExecuteOnCharacters(s_StringBuilder, char.ToUpperInvariant);
		}
	}
}
