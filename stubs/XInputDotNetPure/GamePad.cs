// Stand-in for XInputDotNetPure (XInput gamepads): a pad's state is what the host or a test last set with GamePad.SetState.
namespace XInputDotNetPure
{
	public enum PlayerIndex { One, Two, Three, Four }

	public enum ButtonState { Released, Pressed }

	public struct GamePadButtons
	{
		public ButtonState A, B, X, Y, Back, Start, LeftShoulder, RightShoulder, LeftStick, RightStick;
	}

	public struct GamePadDPad
	{
		public ButtonState Up, Down, Left, Right;
	}

	public struct GamePadStick
	{
		public float X, Y;
	}

	public struct GamePadThumbSticks
	{
		public GamePadStick Left, Right;
	}

	public struct GamePadTriggers
	{
		public float Left, Right;
	}

	// PacketNumber changes each time the pad's state is set.
	public struct GamePadState
	{
		public bool IsConnected;
		public uint PacketNumber;
		public GamePadButtons Buttons;
		public GamePadDPad DPad;
		public GamePadThumbSticks ThumbSticks;
		public GamePadTriggers Triggers;
	}

	// Safe to read from the input worker thread while the main thread sets states.
	public static class GamePad
	{
		static readonly GamePadState[] s_States = new GamePadState[4];

		public static GamePadState GetState(PlayerIndex playerIndex)
		{
			lock (s_States)
				return s_States[(int)playerIndex];
		}

		public static void SetState(PlayerIndex playerIndex, GamePadState state)
		{
			lock (s_States)
			{
				state.PacketNumber = s_States[(int)playerIndex].PacketNumber + 1;
				s_States[(int)playerIndex] = state;
			}
		}
	}
}
