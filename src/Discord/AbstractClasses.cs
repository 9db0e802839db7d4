/*
 * Declares shared contracts with no behavior of their own: callback delegate signatures for jobs,
 * network requests, players, sounds and other events; small interfaces for screenshot upload,
 * serialization, procedural prefab building and transform handling; a menu opening mode; and,
 * under DInput, enums naming input channels, device kinds, gamepad and mouse controls and player
 * input slots.
 */
using System;
using UnityEngine;
using XInputDotNetPure;
namespace Discord {
    public delegate void JobDelegate(IJobInterface job);
    public interface IScreenshotUploader
    {
        void HandleScreenshot(UnityEngine.Texture2D tex);
        /// <summary>
        /// Overload for already-encoded image bytes, with the MIME format string passed alongside
        /// the data.
        /// </summary>
        void HandleScreenshot(byte[] imageData, string MimeFormat);
    }
    public interface ISerializable
    {
        void OnSerialize(Serializer serializer);
    }
    public interface IProceduralPrefabBuilder
    {
        void BuildProceduralPrefab(IJobInterface buildJob, NestedProceduralPrefab target);
    }
    public interface ITransformHandler
    {
        void Apply(Transform src);
    }
    
    /// <summary>
    /// Only replaceAll is pinned to 0; the rest count up implicitly to 5, so inserting or
    /// reordering members shifts every later numeric value.
    /// </summary>
    public enum MenuOpenBehavior
    {
        replaceAll = 0,
        addToNewLayer,
        addToCurrentLayer,
        replaceCurrentLayer,
        addToPreviousLayer,
        replacePreviousLayer,
    }
    public delegate void NetRequestCallback(NetRequest result);
    public delegate void ThreadDelegate(JobInterface job);
    public delegate void ObjectDelegate(UnityEngine.Object context);
    public delegate void PlayerDelegate(PlayerSession handle);
    public delegate void PlayerDeviceDelegate(int player, DInput.PlayerInputDevice device);
    public delegate void PlayerRootDelegate(GameObject obj);
    public delegate void TokenReaderDelegate(TokenReader scr);        
    public delegate void SoundEventDelegate(SoundHandle handle, SoundHandle.CallbackType callbackType);
    public delegate void SoundHandleDelegate(SoundHandle handle);
    public delegate void StringDelegate(string name);
    public delegate void UPlayDataOverlapDelegate(UPLAY_OverlappedResult result, Serializer data);        
    public delegate void UPlayOverlapDelegate(UPLAY_OverlappedResult result);
    public delegate void UPlayOverlapDelegateU32(UPLAY_OverlappedResult result, uint value);
    public delegate void VoidDelegate();
    
    namespace DInput {
        
        /// <summary>
        /// Button is pinned to 0, then Value 1, Axis 2, Axis2D 3.
        /// </summary>
        public enum ChannelType
        {
        	Button = 0,
        	Value,
            Axis,
            Axis2D
        }
        
        public enum DeviceSourceType
        {
        	Button,
        	Axis
        }
        
        public enum DeviceType
        {
        	Mouse,
        	Keyboard,
        	Gamepad
        }
        
        public enum GamepadAxis
        {
        	/// <summary>
        	/// Axes run 0 to 5 in stick-then-trigger order, and None lands on 6 as the member after
        	/// the last real axis.
        	/// </summary>
        	ThumbStick_Left_X = 0,
        	ThumbStick_Left_Y,
            ThumbStick_Right_X,
            ThumbStick_Right_Y,
            Triggers_Left,
            Triggers_Right,
            None
        }
        
        public enum GamepadButton
        {
            /// <summary>
            /// Button_A is 0 and the rest count up in order, so None ends up as 14.
            /// </summary>
            Button_A = 0,
            Button_B,
            Button_X,
            Button_Y,
            Button_Back,
            Button_Start,
            Button_LeftShoulder,
            Button_RightShoulder,
            Button_LeftStick,
            Button_RightStick,
            Button_DPad_Up,
            Button_DPad_Down,
            Button_DPad_Left,
            Button_DPad_Right,
            None
        }
        
        public enum MouseAxis
        {
        	Mouse_X = 0,
        	Mouse_Y,
        	Mouse_ScrollWheel,
        	None
        }
        
        public enum MouseButton
        {
            Mouse_Left = 0,
            Mouse_Right,
            Mouse_Middle,
            None
        }
        
        /// <summary>
        /// Gamepad0 through Gamepad3 equal 0 to 3, so a slot's value matches its gamepad index;
        /// MouseKeyboard is 4 and None 5.
        /// </summary>
        public enum PlayerInputDevice
		{
			Gamepad0 = 0,
			Gamepad1,
			Gamepad2,
			Gamepad3,
			MouseKeyboard,
			None
		}
    }
}
