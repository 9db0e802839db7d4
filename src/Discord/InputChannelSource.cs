/*
 * Describes one input binding and reads it at runtime as a button, a one-sided value or a signed
 * axis. The binding is a device, a source kind, one or two element IDs and a scale. One of the
 * InitAs methods fills the fields for a binding. GetAsButton, GetAsValue and GetAsAxis then pass
 * them to the static GetButton and GetAxis helpers. Those helpers switch on device type, then
 * source type, and poll XInput only when InputSystem reports the player on that device.
 * GetMappingHash packs each bound element into an integer key and adds it to the caller's set.
 */
using UnityEngine;
using Discord;
using Discord.DInput;

namespace Discord
{
    [System.Serializable]
    public class InputChannelSource
    {
        /// <summary>
        /// Multiplier applied to each reading in GetAxis. The button-only InitAs methods never
        /// assign it, so it keeps its default of 1 or whatever an earlier init or serialized value
        /// left.
        /// </summary>
        public float m_Scale = 1.0f;
        /// <summary>
        /// Selects which read method returns data: GetAsValue answers only Value channels, and
        /// GetAsAxis only Axis or Axis2D channels. GetAsButton ignores it.
        /// </summary>
        public Discord.DInput.ChannelType m_ChannelType;
        public Discord.DInput.DeviceType m_DeviceType;
        public Discord.DInput.DeviceSourceType m_SourceType;
        /// <summary>
        /// Element read as the positive side. For single-source channels it is the only element
        /// read.
        /// </summary>
        public int m_PosElementID;
        /// <summary>
        /// Read only when m_DualSource is true; GetAsAxis then subtracts its reading from the
        /// positive reading.
        /// </summary>
        public int m_NegElementID;
        public bool m_DualSource;
        /// <summary>
        /// Checked through InputSystem.MatchesLayout for keyboard channels only. Mouse and gamepad
        /// reads ignore it.
        /// </summary>
        public string m_LayoutName = string.Empty;
        /// <summary>
        /// For keyboard channels, a held key with a hand other than None passes this value to
        /// InputSystem.SetHandedness on every read.
        /// </summary>
        public InputSystem.Handedness m_Hand;

        public InputChannelSource() { }

        /// <summary>
        /// Adds one hash per element: the positive element, and the negative one too for
        /// dual-source channels.
        /// </summary>
        public void GetMappingHash(IntValueSet dest)
        {
            dest.Add(BuildMappingHash(m_DeviceType, m_SourceType, m_PosElementID));
            if (m_DualSource)
            {
                dest.Add(BuildMappingHash(m_DeviceType, m_SourceType, m_NegElementID));
            }
        }

        // CREATION METHODS ---
        public void InitAsMouseAxis(Discord.DInput.MouseAxis axis, float scale)
        {
            m_DeviceType = Discord.DInput.DeviceType.Mouse;
            m_ChannelType = Discord.DInput.ChannelType.Axis;
            m_SourceType = Discord.DInput.DeviceSourceType.Axis;
            m_DualSource = false;
            m_PosElementID = (int)axis;
            m_Scale = scale;
        }

        public void InitAsMouseButton(Discord.DInput.MouseButton button)
        {
            m_DeviceType = Discord.DInput.DeviceType.Mouse;
            m_ChannelType = Discord.DInput.ChannelType.Button;
            m_SourceType = Discord.DInput.DeviceSourceType.Button;
            m_PosElementID = (int)button;
            m_DualSource = false;
        }

        /// <summary>
        /// Two mouse buttons form one axis. GetAsAxis gives +scale for the positive button alone,
        /// -scale for the negative alone, and 0 when both or neither are held.
        /// </summary>
        public void InitAsMouseButtonAxis(Discord.DInput.MouseButton negButton, Discord.DInput.MouseButton posButton, float scale)
        {
            m_DeviceType = Discord.DInput.DeviceType.Mouse;
            m_ChannelType = ChannelType.Axis;
            m_SourceType = DeviceSourceType.Button;
            m_DualSource = true;
            m_NegElementID = (int)negButton;
            m_PosElementID = (int)posButton;
            m_Scale = scale;
        }

        /// <summary>
        /// The key is stored as its KeyCode integer. If the layout does not match at read time, the
        /// key reads as released.
        /// </summary>
        public void InitAsKeyboardButton(KeyCode key, string layout, InputSystem.Handedness hand = InputSystem.Handedness.None)
        {
            m_DeviceType = Discord.DInput.DeviceType.Keyboard;
            m_ChannelType = Discord.DInput.ChannelType.Button;
            m_SourceType = Discord.DInput.DeviceSourceType.Button;
            m_PosElementID = (int)key;
            m_DualSource = false;
            m_LayoutName = layout;
            m_Hand = hand;
        }

        /// <summary>
        /// With scale 1, holding only posKey gives 1, only negKey gives -1, and both or neither
        /// give 0.
        /// </summary>
        public void InitAsKeyboardAxis(KeyCode negKey, KeyCode posKey, float scale, string layout, InputSystem.Handedness hand = InputSystem.Handedness.None)
        {
            m_DeviceType = Discord.DInput.DeviceType.Keyboard;
            m_ChannelType = ChannelType.Axis;
            m_SourceType = DeviceSourceType.Button;
            m_PosElementID = (int)posKey;
            m_NegElementID = (int)negKey;
            m_DualSource = true;
            m_Scale = scale;
            m_LayoutName = layout;
            m_Hand = hand;
        }

        public void InitAsGamepadButton(Discord.DInput.GamepadButton button)
        {
            m_DeviceType = Discord.DInput.DeviceType.Gamepad;
            m_ChannelType = Discord.DInput.ChannelType.Button;
            m_SourceType = Discord.DInput.DeviceSourceType.Button;
            m_PosElementID = (int)button;
            m_DualSource = false;
        }

        public void InitAsGamepadButtonAxis(Discord.DInput.GamepadButton negButton, Discord.DInput.GamepadButton posButton, float scale)
        {
            m_DeviceType = Discord.DInput.DeviceType.Gamepad;
            m_ChannelType = ChannelType.Axis;
            m_SourceType = DeviceSourceType.Button;
            m_NegElementID = (int)negButton;
            m_PosElementID = (int)posButton;
            m_DualSource = true;
            m_Scale = scale;
        }

        /// <summary>
        /// Value channel with no scale assignment, so GetAsValue returns the absolute axis reading
        /// times whatever m_Scale already holds.
        /// </summary>
        public void InitAsGamepadAxisButton(Discord.DInput.GamepadAxis axis)
        {
            m_DeviceType = Discord.DInput.DeviceType.Gamepad;
            m_ChannelType = ChannelType.Value;
            m_SourceType = DeviceSourceType.Axis;
            m_PosElementID = (int)axis;
            m_DualSource = false;
        }

        /// <summary>
        /// Signed axis: GetAsAxis returns the reading times scale with its sign kept.
        /// </summary>
        public void InitAsGamepadAxis(Discord.DInput.GamepadAxis axis, float scale)
        {
            m_DeviceType = Discord.DInput.DeviceType.Gamepad;
            m_ChannelType = ChannelType.Axis;
            m_SourceType = DeviceSourceType.Axis;
            m_PosElementID = (int)axis;
            m_DualSource = false;
            m_Scale = scale;
        }

        /// <summary>
        /// Same source as InitAsGamepadAxis, but as a Value channel. Reads go through GetAsValue
        /// and lose their sign.
        /// </summary>
        public void InitAsGamepadValue(Discord.DInput.GamepadAxis axis, float scale)
        {
            m_DeviceType = Discord.DInput.DeviceType.Gamepad;
            m_ChannelType = ChannelType.Value;
            m_SourceType = DeviceSourceType.Axis;
            m_PosElementID = (int)axis;
            m_DualSource = false;
            m_Scale = scale;
        }

        /// <summary>
        /// A button read as a value: GetAsValue gives the absolute scale while pressed and 0
        /// otherwise.
        /// </summary>
        public void InitAsGamepadValueButton(Discord.DInput.GamepadButton button, float scale)
        {
            m_DeviceType = Discord.DInput.DeviceType.Gamepad;
            m_ChannelType = ChannelType.Value;
            m_SourceType = DeviceSourceType.Button;
            m_PosElementID = (int)button;
            m_DualSource = false;
            m_Scale = scale;
        }

        // RUNTIME VALUE ACCESS
        public bool GetAsButton(int playerID)
        {
            // Every channel is read as a button through its own source, so a gamepad axis counts
            // as pressed above 0.5, a mouse axis above zero, and a button pair by its positive button.
            return GetButton(playerID, m_DeviceType, m_SourceType, m_PosElementID, m_LayoutName, m_Hand);
        }

        public float GetAsValue(int playerID)
        {
            if (m_ChannelType == ChannelType.Value)
            {
                // The absolute value turns this into a half-axis read. An axis at -0.7 with scale
                // 1 gives 0.7, the same as +0.7.
                return Mathf.Abs(GetAxis(playerID, m_DeviceType, m_SourceType, m_PosElementID, m_Scale, m_LayoutName, m_Hand));
            }
            // Axis and Button channels return 0 here rather than a reading.
            return 0.0f;
        }

        public float GetAsAxis(int playerID)
        {
            if (m_ChannelType == ChannelType.Axis || m_ChannelType == ChannelType.Axis2D)
            {
                if (m_DualSource)
                {
                    // Both sides are read with the same scale, layout and device checks. The
                    // negative element held alone gives 0 - scale.
                    float pos = GetAxis(playerID, m_DeviceType, m_SourceType, m_PosElementID, m_Scale, m_LayoutName, m_Hand);
                    float neg = GetAxis(playerID, m_DeviceType, m_SourceType, m_NegElementID, m_Scale, m_LayoutName, m_Hand);
                    return pos - neg;
                }

                // A single-source axis keeps the sign of its scaled reading.
                return GetAxis(playerID, m_DeviceType, m_SourceType, m_PosElementID, m_Scale, m_LayoutName, m_Hand);
            }
            // Value and Button channels give 0 through this path.
            return 0.0f;
        }

        // PRIVATE UTIL ---
        static int BuildMappingHash(Discord.DInput.DeviceType deviceType, DeviceSourceType sourceType, int elementID)
        {
            // Device type starts at bit 26, source type at bit 16, and the element ID is added
            // into the low bits. For example, device 2, source 1, element 5 gives 134217728 +
            // 65536 + 5 = 134283269. The fields stay apart only while element IDs are below 65536
            // and source values below 1024.
            int deviceBits = (int)deviceType << 26;
            int sourceBits = (int)sourceType << 16;
            return deviceBits + sourceBits + elementID;
        }

        static bool GetButton(int playerID, Discord.DInput.DeviceType deviceType, DeviceSourceType sourceType, int elementID, string layout, InputSystem.Handedness hand)
        {
            switch (deviceType)
            {
                case Discord.DInput.DeviceType.Gamepad:
                    {
                        // Gamepad elements are read only when InputSystem reports the player on a
                        // pad. Otherwise control reaches the break and the result is false.
                        if (InputSystem.IsPlayerUsingPad(playerID))
                        {
                            switch (sourceType)
                            {
                                case Discord.DInput.DeviceSourceType.Button:
                                    {
                                        // A non-negative player ID reads that player's assigned
                                        // pad. A negative ID polls pads 0 to 3 and returns true if
                                        // any of them has the button down.
                                        if (playerID >= 0)
                                        {
                                            int ctrlID = InputSystem.GetPlayerPadID(playerID);
                                            return XInput.GetButtonValueFromEnum(ctrlID, (Discord.DInput.GamepadButton)elementID);
                                        }
                                        else
                                        {
                                            for (int ctrlID = 0; ctrlID < 4; ++ctrlID)
                                            {
                                                if (XInput.GetButtonValueFromEnum(ctrlID, (Discord.DInput.GamepadButton)elementID)) return true;
                                            }
                                        }
                                    }
                                    return false;
                                case Discord.DInput.DeviceSourceType.Axis:
                                    {
                                        if (playerID >= 0)
                                        {
                                            int ctrlID = InputSystem.GetPlayerPadID(playerID);
                                            return XInput.GetAxisValueFromEnum(ctrlID, (Discord.DInput.GamepadAxis)elementID) > 0.5f;
                                        }
                                        else
                                        {
                                            // Sums the axis over pads 0 to 3 before applying the
                                            // threshold. Two pads at 0.3 each total 0.6 and count
                                            // as pressed, though neither passes 0.5 alone.
                                            float total = 0.0f;
                                            for (int ctrlID = 0; ctrlID < 4; ++ctrlID)
                                            {
                                                total += XInput.GetAxisValueFromEnum(ctrlID, (Discord.DInput.GamepadAxis)elementID);
                                            }

                                            // Clamp between -1.0f and 1.0f
                                            total = Mathf.Clamp(total, -1.0f, 1.0f);
                                            return total > 0.5f;
                                        }
                                    }
                            }
                        }
                    }
                    break;

                case Discord.DInput.DeviceType.Mouse:
                    {
                        // Mouse reads need the player on mouse and keyboard; no other use is made
                        // of the player ID.
                        if (InputSystem.IsPlayerUsingMouseKeyboard(playerID))
                        {
                            switch (sourceType)
                            {
                                case Discord.DInput.DeviceSourceType.Button:
                                    return XInput.GetMouseButton(elementID);
                                case Discord.DInput.DeviceSourceType.Axis:
                                    // Only a positive reading counts as pressed, so movement in
                                    // the negative direction reads false.
                                    return XInput.GetMouseAxisFromEnum((Discord.DInput.MouseAxis)elementID) > 0.0f;
                            }
                        }
                    }
                    break;

                case Discord.DInput.DeviceType.Keyboard:
                    {
                        // Keyboard channels also need the stored layout to match. Only Button
                        // sources are handled, so an Axis source ends at false.
                        if (InputSystem.IsPlayerUsingMouseKeyboard(playerID) && InputSystem.MatchesLayout(layout))
                        {
                            switch (sourceType)
                            {
                                case Discord.DInput.DeviceSourceType.Button:
                                    {
                                        bool keyValue = XInput.GetKey((KeyCode)elementID);
                                        // Reading a held key with a hand set updates InputSystem
                                        // handedness as a side effect of the query.
                                        if (keyValue && hand != InputSystem.Handedness.None)
                                        {
                                            InputSystem.SetHandedness(hand);
                                        }
                                        return keyValue;
                                    }
                            }
                        }
                    }
                    break;
            }
            // Reached when the player is not on the channel's device or the source type is not
            // handled.
            return false;
        }

        static float GetAxis(int playerID, Discord.DInput.DeviceType deviceType, DeviceSourceType sourceType, int elementID, float scale, string layout, InputSystem.Handedness hand)
        {
            switch (deviceType)
            {
                case Discord.DInput.DeviceType.Gamepad:
                    {
                        // Follows the same device and player checks as GetButton, but returns
                        // scaled floats instead of booleans.
                        if (InputSystem.IsPlayerUsingPad(playerID))
                        {
                            switch (sourceType)
                            {
                                case Discord.DInput.DeviceSourceType.Button:
                                    {
                                        if (playerID >= 0)
                                        {
                                            int ctrlID = InputSystem.GetPlayerPadID(playerID);
                                            // A pressed button reads as scale, so a negative scale
                                            // flips its direction.
                                            return XInput.GetButtonValueFromEnum(ctrlID, (Discord.DInput.GamepadButton)elementID) ? scale : 0.0f;
                                        }
                                        else
                                        {
                                            for (int ctrlID = 0; ctrlID < 4; ++ctrlID)
                                            {
                                                if (XInput.GetButtonValueFromEnum(ctrlID, (Discord.DInput.GamepadButton)elementID)) return scale;
                                            }
                                        }
                                    }
                                    return 0.0f;
                                case Discord.DInput.DeviceSourceType.Axis:
                                    {
                                        if (playerID >= 0)
                                        {
                                            int ctrlID = InputSystem.GetPlayerPadID(playerID);
                                            // A single player's reading is scaled and returned
                                            // unclamped.
                                            return XInput.GetAxisValueFromEnum(ctrlID, (Discord.DInput.GamepadAxis)elementID) * scale;
                                        }
                                        else
                                        {
                                            // Each pad's reading is scaled before summing, and the
                                            // total is clamped to [-1, 1]. Two pads at 0.8 with
                                            // scale 1 give 1.6, which is clamped to 1.0.
                                            float total = 0.0f;
                                            for (int ctrlID = 0; ctrlID < 4; ++ctrlID)
                                            {
                                                total += XInput.GetAxisValueFromEnum(ctrlID, (Discord.DInput.GamepadAxis)elementID) * scale;
                                            }

                                            // Clamp between -1.0f and 1.0f
                                            total = Mathf.Clamp(total, -1.0f, 1.0f);
                                            return total;
                                        }
                                    }
                            }
                        }
                    }
                    break;

                case Discord.DInput.DeviceType.Mouse:
                    {
                        if (InputSystem.IsPlayerUsingMouseKeyboard(playerID))
                        {
                            switch (sourceType)
                            {
                                case Discord.DInput.DeviceSourceType.Button:
                                    // A held mouse button reads as scale and a released one as 0.
                                    return XInput.GetMouseButton(elementID) ? scale : 0.0f;
                                case Discord.DInput.DeviceSourceType.Axis:
                                    return XInput.GetMouseAxisFromEnum((Discord.DInput.MouseAxis)elementID) * scale;
                            }
                        }
                    }
                    break;

                case Discord.DInput.DeviceType.Keyboard:
                    {
                        if (InputSystem.IsPlayerUsingMouseKeyboard(playerID) && InputSystem.MatchesLayout(layout))
                        {
                            switch (sourceType)
                            {
                                case Discord.DInput.DeviceSourceType.Button:
                                    {
                                        float rtn = XInput.GetKey((KeyCode)elementID) ? scale : 0.0f;
                                        // The 0.001 threshold means a zero scale never changes
                                        // handedness, even while the key is held.
                                        if (Mathf.Abs(rtn) > 0.001f && hand != InputSystem.Handedness.None)
                                        {
                                            InputSystem.SetHandedness(hand);
                                        }
                                        return rtn;
                                    }
                            }
                        }
                    }
                    break;
            }
            // Unhandled device or source combinations, or a player not on that device, read as 0.
            return 0.0f;
        }
    }
}
