/*
 * Defines a property attribute that holds a label and a line thickness, by default an empty label
 * and a thickness of 1.
 */
using UnityEngine;

public class HorizontalLineAttribute : PropertyAttribute
{
	public float m_thickness = 1.0f;
	public string m_label = string.Empty;

	public HorizontalLineAttribute()
	{
		m_thickness = 1.0f;
		m_label = string.Empty;
	}

	public HorizontalLineAttribute(string label, float thickness = 1.0f)
	{
		m_label = label;
		m_thickness = thickness;
	}
}
