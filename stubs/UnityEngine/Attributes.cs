// Stand-in for the Unity engine: inspector/serialisation attributes, ISerializationCallbackReceiver, AOT and placeholder namespaces.
using System;

namespace UnityEngine
{
	/// <summary>Marks a non-public field as serialised: Instantiate copies it.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute
	{
	}

	public sealed class RangeAttribute : PropertyAttribute
	{
		public readonly float min;
		public readonly float max;
		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
	}

	public class HeaderAttribute : PropertyAttribute
	{
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}

	public class TooltipAttribute : PropertyAttribute
	{
		public readonly string tooltip;
		public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
	}

	public sealed class TextAreaAttribute : PropertyAttribute
	{
		public TextAreaAttribute() { }
		/// <summary>
		/// The line counts are dropped here, while Unity keeps them in minLines and maxLines.
		/// </summary>
		public TextAreaAttribute(int minLines, int maxLines) { }
	}

	public sealed class ColorUsageAttribute : PropertyAttribute
	{
		/// <summary>
		/// Arguments are ignored here, while Unity keeps showAlpha and hdr in fields.
		/// </summary>
		public ColorUsageAttribute(bool showAlpha) { }
		public ColorUsageAttribute(bool showAlpha, bool hdr) { }
		public ColorUsageAttribute(bool showAlpha, bool hdr, float minBrightness, float maxBrightness, float minExposureValue, float maxExposureValue) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		/// <summary>
		/// The name and order are dropped here, while Unity keeps them on the attribute.
		/// </summary>
		public AddComponentMenu(string menuName) { }
		public AddComponentMenu(string menuName, int order) { }
	}

	/// <summary>AddComponent adds the required component first if the object lacks it.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ContextMenu : Attribute
	{
		/// <summary>
		/// The item name is dropped here, while Unity keeps it in menuItem.
		/// </summary>
		public ContextMenu(string itemName) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CreateAssetMenuAttribute : Attribute
	{
		public string menuName { get; set; }
		public string fileName { get; set; }
		public int order { get; set; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ImageEffectOpaque : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ImageEffectAllowedInSceneView : Attribute
	{
	}

	/// <summary>Instantiate calls OnBeforeSerialize on the original and OnAfterDeserialize on the copy.</summary>
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}
}

namespace AOT
{
	[AttributeUsage(AttributeTargets.Method)]
	public class MonoPInvokeCallbackAttribute : Attribute
	{
		public MonoPInvokeCallbackAttribute(Type type) { }
	}
}

namespace UnityEngine.Assertions
{
	// Placeholder so `using UnityEngine.Assertions;` compiles; src uses nothing from it.
	internal static class AssertionsPlaceholder
	{
	}
}

namespace UnityEngine.Animations
{
	// Placeholder so `using UnityEngine.Animations;` compiles; src uses nothing from it.
	internal static class AnimationsPlaceholder
	{
	}
}
