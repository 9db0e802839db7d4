/*
 * Drives material properties and light colours between two configured endpoints by one amplitude
 * from 0 to 1, applied just before each camera draws. With a beat frequency set, the amplitude
 * follows m_Curve across each beat period read from MusicSync; otherwise it eases toward
 * m_DefaultAmplitude. Start-up waits until the scene has loaded, applies colour overrides from a
 * parent ComponentOverride, then caches target renderers, lights and shader property ids; nothing
 * is applied before that.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Discord;
using UnityEngine;

public class LightOscillator : CameraRelativeMonoBehaviour
{
	[SerializeField] public float m_LightIntensity0;

	[Serializable]
	public class SetupColour
	{
		/// <summary>
		/// Shader id for m_Name, filled in by Validate.
		/// </summary>
		[NonSerialized] public int m_AttributeId;
		public string m_Name = "_EmissionColor";
		[ColorUsageAttribute(true, true, 0f, 8f, 0.125f, 3f)] public Color m_Color0 = Color.green;
		[ColorUsageAttribute(true, true, 0f, 8f, 0.125f, 3f)] public Color m_Color1 = Color.red;
	}

	[Serializable]
	public class SetupValue
	{
		public float m_Value0;
		[NonSerialized] public int m_AttributeId;
		public string m_Name = "_Metallic";
		public float m_Value1 = 1f;
	}

	private MaterialPropertyBlock m_MaterialBlock;
	private bool m_StartedUp;

	[SerializeField] public float m_DefaultAmplitude;
	[SerializeField] public bool m_AddChildrenRenderers;

	[SerializeField] public BeatQuantisation m_Frequency = BeatQuantisation.NumQuantisations;
	[SerializeField] public AnimationCurve m_Curve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.5f, 0f), new Keyframe(1f, 1f));
	[SerializeField] public List<SetupColour> m_Colours = new List<SetupColour>();
	[SerializeField] public List<SetupValue> m_Values = new List<SetupValue>();
	[SerializeField] public Color m_LightColour0 = Color.black;
	[SerializeField] public Color m_LightColour1 = Color.black;
	[SerializeField] public float m_LightIntensity1 = 5f;
	[SerializeField] public float m_LerpSpeed = 5.0f;

	[SerializeField] public List<GameObject> m_TargetObjects = new List<GameObject>();

	[NonSerialized] public bool m_IsDirty = true; //Is true if this needs constant update

	private List<Renderer> m_Renderers = new List<Renderer>();
	private List<Renderer> m_TempRenderers = new List<Renderer>();
	private List<Light> m_Lights = new List<Light>();

	/// <summary>
	/// Below the valid range; after Validate resets it, Clamp01 on the first Lerp brings it back
	/// into 0 to 1.
	/// </summary>
	private float m_Amplitude = -1f;

	private void ApplyOverrides()
	{
		ComponentOverride r_CompOverride = GetComponentInParent<ComponentOverride>();
		if (r_CompOverride != null)
		{
			int colourCount = m_Colours.Count;
			for (int i = 0; i < colourCount; i++)
			{
				Color col;
				// Override keys join the endpoint prefix with the property name, for example
				// OscillateColour0_EmissionColor for the default property.
				if (r_CompOverride.GetOverrideColour("OscillateColour0" + m_Colours[i].m_Name, out col))
				{
					m_Colours[i].m_Color0 = col;
				}

				if (r_CompOverride.GetOverrideColour("OscillateColour1" + m_Colours[i].m_Name, out col))
				{
					m_Colours[i].m_Color1 = col;
				}
			}
		}
	}
	
	public override void OnEnable()
	{
		base.OnEnable();
		if (BootLoader.Booted)
		{
			StartCoroutine(HandleStartUp());
		}
	}

	private IEnumerator HandleStartUp()
	{
		while (Singleton<SceneLoader>.Instance.IsLoading)
		{
			// Polling at random intervals under a second spreads the start-up of many oscillators
			// over different frames.
			yield return new WaitForSecondsRealtime(UnityEngine.Random.value);//Return between a random time
		}
		ApplyOverrides();		
		if (m_MaterialBlock == null)
		{
			m_MaterialBlock = new MaterialPropertyBlock();
		}
		Validate();
		m_StartedUp = true;
	}

	private void FetchRenderers()
	{
		m_Renderers.Clear();
		int lim = m_TargetObjects.Count;
		if (lim > 0)
		{
			for (int j = 0; j < lim; j++)
			{
				if (m_TargetObjects[j])
				{
					m_TargetObjects[j].GetComponentsInChildren<Renderer>(true, m_TempRenderers);
					int l = m_TempRenderers.Count;
					for (int k = 0; k < l; k++)
					{
						// With target objects, only renderers on each target itself are used
						// unless m_AddChildrenRenderers is set; inactive ones are included. With
						// no targets, every renderer under this object is used.
						if (m_AddChildrenRenderers || (m_TempRenderers[k].gameObject == m_TargetObjects[j]))
						{
							m_Renderers.Add(m_TempRenderers[k]);
						}
					}
				}
			}
		}
		else
		{
			GetComponentsInChildren<Renderer>(true, m_Renderers);
		}
	}

	private void FetchLights()
	{
		m_Lights.Clear();
		int lim = m_TargetObjects.Count;
		if (lim > 0)
		{
			// The temporary list is borrowed from TempObjects and cleared before it is handed
			// back.
			List<Light> lightsList = TempObjects.Get<List<Light>>();
			for (int j = 0; j < lim; j++)
			{
				if (m_TargetObjects[j])
				{
					m_TargetObjects[j].GetComponentsInChildren<Light>(true, lightsList);
					int l = lightsList.Count;
					for (int k = 0; k < l; k++)
					{
						if (m_AddChildrenRenderers || (lightsList[k].gameObject == m_TargetObjects[j]))
						{
							m_Lights.Add(lightsList[k]);
						}
					}
				}
			}
			lightsList.Clear();
			TempObjects.Release<List<Light>>(lightsList);
		}
		else
		{
			GetComponentsInChildren<Light>(true, m_Lights);
		}
	}

	private void Validate()
	{
		FetchRenderers();
		FetchLights();
		m_Amplitude = -1.0f;
		int lim = m_Colours.Count;
		for (int i = 0; i < lim; i++)
		{
			m_Colours[i].m_AttributeId = Shader.PropertyToID(m_Colours[i].m_Name);
		}
		lim = m_Values.Count;
		for (int i = 0; i < lim; i++)
		{
			m_Values[i].m_AttributeId = Shader.PropertyToID(m_Values[i].m_Name);
		}
	}

	private void OnValidate()
	{
		// Inspector edits re-run Validate only after start-up, since the cached data is first
		// built there.
		if (m_StartedUp)
		{
			Validate();
		}
	}

	protected override void BeforeDraw(Camera camera)
	{
		UpdateAmplitude();
	}

	private void UpdateAmplitude()
	{
		if (!m_StartedUp)
		{
			return;
		}
		float target = m_DefaultAmplitude;
		if (m_Frequency != BeatQuantisation.NumQuantisations)
		{
			float tempLength = Singleton<MusicSync>.Instance.GetQuantisationLength(m_Frequency);
			float time = Singleton<MusicSync>.Instance.GetTimeBeforeQuantisation(m_Frequency);
			// ratio is the share of the beat period still to come, so 1 − ratio runs from 0 to 1
			// through each period; with the default curve the amplitude is 1 on the beat and 0
			// halfway.
			float ratio = (tempLength > 0.0f) ? (time / tempLength) : 0.0f;
			target = m_Curve.Evaluate(1.0f - ratio);
		}

		if (m_IsDirty)
		{
			// Moves deltaTime × m_LerpSpeed of the way to the target each call; at 60 fps and
			// speed 5 that is about 8%.
			m_Amplitude = Mathf.Clamp01(Mathf.Lerp(m_Amplitude, target, Time.deltaTime * m_LerpSpeed));

			int lim = m_Colours.Count;
			for (int i = 0; i < lim; i++)
			{
				SetupColour col = m_Colours[i];
				m_MaterialBlock.SetColor(col.m_AttributeId, Color.Lerp(col.m_Color0, col.m_Color1, m_Amplitude));
			}
			lim = m_Values.Count;
			for (int i = 0; i < lim; i++)
			{
				SetupValue val = m_Values[i];
				float value = Mathf.Lerp(val.m_Value0, val.m_Value1, m_Amplitude);
				m_MaterialBlock.SetFloat(val.m_AttributeId, value);
			}
			lim = m_Renderers.Count;
			for (int i = 0; i < lim; i++)
			{
				if (m_Renderers[i] && m_Renderers[i].enabled)
				{
					m_Renderers[i].SetPropertyBlock(m_MaterialBlock);
				}
			}

			lim = m_Lights.Count;
			for (int i = 0; i < lim; i++)
			{
				if (m_Lights[i].isActiveAndEnabled)
				{
					m_Lights[i].color = Color.Lerp(m_LightColour0, m_LightColour1, m_Amplitude);
					m_Lights[i].intensity = Mathf.Lerp(m_LightIntensity0, m_LightIntensity1, m_Amplitude);
				}
			}
		}
		// Updates stop once no beat is set and the amplitude is within 0.01 of the default; this
		// is recomputed on every call, so a later change to either field turns updates back on
		// from the next call.
		m_IsDirty = (m_Frequency != BeatQuantisation.NumQuantisations) || (Mathf.Abs(m_DefaultAmplitude - m_Amplitude) > 0.01f);
	}
}
