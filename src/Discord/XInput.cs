// Project type: gamepad, keyboard and mouse reads for InputSystem, pads through XInputDotNetPure.
using UnityEngine;
using XInputDotNetPure;
using Discord.DInput;

namespace Discord
{
    /// <summary>
    /// Pads 0-3 are polled into a back buffer, by the input worker (ThreadUpdate) and again by
    /// SyncToMainThread, which then makes that poll the frame's state and keeps the last frame's
    /// for edge checks. The sync's own poll means a frame always sees the pads as they are at its
    /// sync, whatever the worker's timing. Keys and mouse are read from UnityEngine.Input directly.
    /// </summary>
    public static class XInput
    {
        private const int k_PadCount = 4;
        private const int k_ButtonCount = (int)GamepadButton.None;
        private const int k_AxisCount = (int)GamepadAxis.None;
        // An axis must move further than this between frames to count as a state change.
        private const float k_AxisChange = 0.1f;

        private class PadState
        {
            public bool m_Connected;
            public bool[] m_Buttons = new bool[k_ButtonCount];
            public float[] m_Axes = new float[k_AxisCount];

            public void Read(GamePadState state)
            {
                m_Connected = state.IsConnected;
                m_Buttons[(int)GamepadButton.Button_A] = state.Buttons.A == ButtonState.Pressed;
                m_Buttons[(int)GamepadButton.Button_B] = state.Buttons.B == ButtonState.Pressed;
                m_Buttons[(int)GamepadButton.Button_X] = state.Buttons.X == ButtonState.Pressed;
                m_Buttons[(int)GamepadButton.Button_Y] = state.Buttons.Y == ButtonState.Pressed;
                m_Buttons[(int)GamepadButton.Button_Back] = state.Buttons.Back == ButtonState.Pressed;
                m_Buttons[(int)GamepadButton.Button_Start] = state.Buttons.Start == ButtonState.Pressed;
                m_Buttons[(int)GamepadButton.Button_LeftShoulder] = state.Buttons.LeftShoulder == ButtonState.Pressed;
                m_Buttons[(int)GamepadButton.Button_RightShoulder] = state.Buttons.RightShoulder == ButtonState.Pressed;
                m_Buttons[(int)GamepadButton.Button_LeftStick] = state.Buttons.LeftStick == ButtonState.Pressed;
                m_Buttons[(int)GamepadButton.Button_RightStick] = state.Buttons.RightStick == ButtonState.Pressed;
                m_Buttons[(int)GamepadButton.Button_DPad_Up] = state.DPad.Up == ButtonState.Pressed;
                m_Buttons[(int)GamepadButton.Button_DPad_Down] = state.DPad.Down == ButtonState.Pressed;
                m_Buttons[(int)GamepadButton.Button_DPad_Left] = state.DPad.Left == ButtonState.Pressed;
                m_Buttons[(int)GamepadButton.Button_DPad_Right] = state.DPad.Right == ButtonState.Pressed;
                m_Axes[(int)GamepadAxis.ThumbStick_Left_X] = state.ThumbSticks.Left.X;
                m_Axes[(int)GamepadAxis.ThumbStick_Left_Y] = state.ThumbSticks.Left.Y;
                m_Axes[(int)GamepadAxis.ThumbStick_Right_X] = state.ThumbSticks.Right.X;
                m_Axes[(int)GamepadAxis.ThumbStick_Right_Y] = state.ThumbSticks.Right.Y;
                m_Axes[(int)GamepadAxis.Triggers_Left] = state.Triggers.Left;
                m_Axes[(int)GamepadAxis.Triggers_Right] = state.Triggers.Right;
            }

            public void CopyFrom(PadState other)
            {
                m_Connected = other.m_Connected;
                System.Array.Copy(other.m_Buttons, m_Buttons, k_ButtonCount);
                System.Array.Copy(other.m_Axes, m_Axes, k_AxisCount);
            }
        }

        private static readonly object s_Lock = new object();
        private static PadState[] s_Polled = NewStates();
        private static PadState[] s_Current = NewStates();
        private static PadState[] s_Previous = NewStates();

        private static PadState[] NewStates()
        {
            PadState[] states = new PadState[k_PadCount];
            for (int i = 0; i < k_PadCount; ++i)
            {
                states[i] = new PadState();
            }
            return states;
        }

        private static void Poll()
        {
            lock (s_Lock)
            {
                for (int i = 0; i < k_PadCount; ++i)
                {
                    s_Polled[i].Read(GamePad.GetState((PlayerIndex)i));
                }
            }
        }

        public static void ThreadUpdate(InputSystem system)
        {
            Poll();
        }

        public static void SyncToMainThread(InputSystem system)
        {
            Poll();
            lock (s_Lock)
            {
                for (int i = 0; i < k_PadCount; ++i)
                {
                    s_Previous[i].CopyFrom(s_Current[i]);
                    s_Current[i].CopyFrom(s_Polled[i]);
                }
            }
        }

        private static bool ValidPad(int pad)
        {
            return pad >= 0 && pad < k_PadCount;
        }

        public static bool PadConnected(int pad)
        {
            return ValidPad(pad) && s_Current[pad].m_Connected;
        }

        /// <summary>
        /// False for a pad out of range or None.
        /// </summary>
        public static bool GetButtonValueFromEnum(int pad, GamepadButton button)
        {
            return ValidPad(pad) && button >= 0 && button < GamepadButton.None && s_Current[pad].m_Buttons[(int)button];
        }

        /// <summary>
        /// Sticks in [-1, 1], triggers in [0, 1]; 0 for a pad out of range or None.
        /// </summary>
        public static float GetAxisValueFromEnum(int pad, GamepadAxis axis)
        {
            if (!ValidPad(pad) || axis < 0 || axis >= GamepadAxis.None)
                return 0f;
            return s_Current[pad].m_Axes[(int)axis];
        }

        /// <summary>
        /// True on the frame a button goes down.
        /// </summary>
        public static bool PadButtonPressed(int pad, GamepadButton button)
        {
            return GetButtonValueFromEnum(pad, button) && !s_Previous[pad].m_Buttons[(int)button];
        }

        /// <summary>
        /// True when any button changed since the last frame, or any axis moved more than 0.1.
        /// </summary>
        public static bool AnyPadStateChange(int pad)
        {
            if (!ValidPad(pad))
                return false;

            PadState current = s_Current[pad];
            PadState previous = s_Previous[pad];
            for (int i = 0; i < k_ButtonCount; ++i)
            {
                if (current.m_Buttons[i] != previous.m_Buttons[i])
                    return true;
            }
            for (int i = 0; i < k_AxisCount; ++i)
            {
                if (Mathf.Abs(current.m_Axes[i] - previous.m_Axes[i]) > k_AxisChange)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Button 0 is left, 1 right, 2 middle (DInput.MouseButton).
        /// </summary>
        public static bool GetMouseButton(int button)
        {
            return Input.GetKey(KeyCode.Mouse0 + button);
        }

        /// <summary>
        /// The engine's "Mouse X", "Mouse Y" and "Mouse ScrollWheel" axes; 0 for None.
        /// </summary>
        public static float GetMouseAxisFromEnum(MouseAxis axis)
        {
            switch (axis)
            {
                case MouseAxis.Mouse_X: return Input.GetAxis("Mouse X");
                case MouseAxis.Mouse_Y: return Input.GetAxis("Mouse Y");
                case MouseAxis.Mouse_ScrollWheel: return Input.GetAxis("Mouse ScrollWheel");
            }
            return 0f;
        }

        public static bool GetKey(KeyCode key)
        {
            return Input.GetKey(key);
        }
    }
}
