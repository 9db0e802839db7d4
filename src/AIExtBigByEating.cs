/*
 * Scales the object up with the number of items in its Stomach. The count goes through a curve, is
 * multiplied by the initial scale, is eased through a SmoothFloat and is applied as a uniform
 * local scale. Update finds the Stomach lazily. OnEnable records the collider radius so that the
 * CameraFocus radius grows in step.
 */
using UnityEngine;
using Discord;

public class AIExtBigByEating : ExtendedMonoBehaviour
{
	Stomach m_Stomach;

	public AnimationCurve m_ScaleByFoodCount = new AnimationCurve(new Keyframe(0, 1f), new Keyframe(200, 10f));

	public float m_InitialScale = 1f;

	public float m_InitialRadius = 2f;

	SmoothFloat m_SmoothScale = new SmoothFloat(1.5f, 0f);

	void OnEnable()
	{
		if (BootLoader.Booted)
		{
			SphereCollider collider = GetComponent<SphereCollider>();
			if (collider)
			{
				m_InitialRadius = collider.radius;
			}

			UpdateScale();
		}
	}

	void UpdateScale()
	{
		if (m_Stomach != null)
		{
			// With the default curve, 0 items gives 1 × m_InitialScale and 200 items gives 10 ×
			// m_InitialScale.
			float new_scale = m_ScaleByFoodCount.Evaluate(m_Stomach.Count) * m_InitialScale;
			m_SmoothScale.Value = new_scale;
			m_SmoothScale.Update(Time.deltaTime);

			new_scale = m_SmoothScale;

			transform.localScale = new Vector3(new_scale, new_scale, new_scale);

			// XXX - This is a bit dirty, but is a pretty safe bet 
			CameraFocus focus = GetComponent<CameraFocus>();
			if (focus)
			{
				// The collider radius recorded in OnEnable times the eased scale, e.g. 2 × 3 = 6.
				focus.m_radius = m_InitialRadius * new_scale;
			}
		}
	}

	void Update()
	{
		if (m_Stomach == null)
		{
			m_Stomach = GetComponent<Stomach>();
		}

		UpdateScale();
	}
}
