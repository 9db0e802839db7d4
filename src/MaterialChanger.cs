/*
 * Moves shader colours and floats on every MeshRenderer under m_TargetObjects toward the values in
 * m_Colours and m_Values, one step per frame, through a single MaterialPropertyBlock shared by all
 * renderers. SetTargets drives it. A list stops any running change and starts ChangeIntoMaterial,
 * which runs until no property moves in a frame. Null stops it and, with m_CacheAndRevert, writes
 * back the values cached from the first target's shared material. OnEnable reapplies the current
 * targets and, when m_MaterialOverride is set, copies that material's values into the configured
 * entries it has.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Discord;

#pragma warning disable 0168
#pragma warning disable 0219 

public class MaterialChanger : MonoBehaviour
{
	public bool m_CacheAndRevert = false;
	
	public Material m_MaterialOverride;
	
	public float m_LerpSpeed = 1.0f;
	
	public List<GameObject> m_TargetObjects;
	
	public List<SetupColour> m_Colours = new List<SetupColour>();
	
	[System.Serializable]
	public class SetupColour
	{
		private int m_AttributeId = 0;
		
		public string m_Name = "_EmissionColor";
		[ColorUsage(true, true, 0, 8, 0.125f, 3)]
		public Color m_Colour = Color.red;
		
		/// <summary>
		/// The shader id is looked up on first read and kept, with 0 meaning not looked up yet;
		/// renaming m_Name afterwards keeps the old id.
		/// </summary>
		public int AttributeId
		{
			get
			{
				if(m_AttributeId == 0)
					m_AttributeId = Shader.PropertyToID(m_Name);
				return m_AttributeId;
			}
		}
	}
	
	public List<SetupValue> m_Values = new List<SetupValue>();
	
	[System.Serializable]
	public class SetupValue
	{
		private int m_AttributeId = 0;
		
		public string m_Name = "_Metallic";
		public float m_Value = 1.0f;

		/// <summary>
		/// Same lazy lookup as SetupColour.AttributeId.
		/// </summary>
		public int AttributeId
		{
			get
			{
				if(m_AttributeId == 0)
					m_AttributeId = Shader.PropertyToID(m_Name);
				return m_AttributeId;
			}
		}
	}
	
	/// <summary>
	/// These hold the first target's original values, only for listed properties its material has;
	/// a revert restores just these.
	/// </summary>
	private List<SetupColour> m_CachedColours = new List<SetupColour>();
	private List<SetupValue> m_CachedValues = new List<SetupValue>();
	
	/// <summary>
	/// Created lazily in both branches of SetTargets, before anything writes to it.
	/// </summary>
	private MaterialPropertyBlock m_MaterialBlock;
	
	public void SetTargets(List<GameObject> targets)
	{
		if(targets != null)
		{
			m_TargetObjects = targets;
			
			if(m_MaterialBlock == null)
				m_MaterialBlock = new MaterialPropertyBlock();
			
			// The cache is refilled on every non-null call, from the first target's first
			// MeshRenderer, with inactive ones included.
			if(m_CacheAndRevert)
			{
				m_CachedColours.Clear();
				m_CachedValues.Clear();
				
				if(m_TargetObjects.Count > 0)
				{
					GameObject firstObj = m_TargetObjects[0];
					if(firstObj != null)
					{
						// Cache first renderer
						MeshRenderer renderer = m_TargetObjects[0].GetComponentInChildren<MeshRenderer>(true);
						if(renderer != null)
						{
							Material cacheMat = renderer.sharedMaterial;
							int id;
							
							int lim = m_Colours.Count;
							for(int i = 0; i < lim; i++)
							{
								SetupColour colour = m_Colours[i];
								id = colour.AttributeId;
								if(cacheMat.HasProperty(id))
								{
									SetupColour cachedColour = new SetupColour();
									cachedColour.m_Name = colour.m_Name;
									// The Vector4 from GetVector converts to the Color field.
									cachedColour.m_Colour = cacheMat.GetVector(id);
									m_CachedColours.Add(cachedColour);
								}
							}
							
							lim = m_Values.Count;
							for(int i = 0; i < lim; i++)
							{
								SetupValue value = m_Values[i];
								id = value.AttributeId;
								if(cacheMat.HasProperty(id))
								{
									SetupValue cachedValue = new SetupValue();
									cachedValue.m_Name = value.m_Name;
									cachedValue.m_Value = cacheMat.GetFloat(id);
									m_CachedValues.Add(cachedValue);
								}
							}
						}
					}
				}
			}
			
			// Stopping first keeps a single coroutine writing to the shared block.
			StopAllCoroutines();
			StartCoroutine(ChangeIntoMaterial());
		}
		else
		{
			// Stopped before m_TargetObjects is cleared, because ChangeIntoMaterial reads the list
			// every frame.
			StopAllCoroutines();
			
			if(m_CacheAndRevert && (m_TargetObjects != null))
			{
				if(m_MaterialBlock == null)
					m_MaterialBlock = new MaterialPropertyBlock();
				
				// Properties missing from the cache keep whatever the shared block last held.
				RevertToCached();
			}
			
			m_TargetObjects = null;
		}
	}
	
	void OnEnable()
	{
		if(Discord.BootLoader.Booted)
		{
			// StartCoroutine runs ChangeIntoMaterial up to its first yield right away, so that
			// first step uses the configured values; the override values copied below apply from
			// the next frame.
			SetTargets(m_TargetObjects);

            if(m_MaterialOverride != null)
            {
                int lim = m_Colours.Count;
                for(int i = 0; i < lim; i++)
                {
                    SetupColour colour = m_Colours[i];
                    if(m_MaterialOverride.HasProperty(colour.AttributeId))
                        colour.m_Colour = m_MaterialOverride.GetVector(colour.AttributeId);
                }
                
                lim = m_Values.Count;
                for(int i = 0; i < lim; i++)
                {
                    SetupValue value = m_Values[i];
                    if(m_MaterialOverride.HasProperty(value.AttributeId))
                        value.m_Value = m_MaterialOverride.GetFloat(value.AttributeId);
                }
            }
		}
	}
	
	/// <summary>
	/// Steps oldValue toward newValue by the fraction lerp and returns true while they differ by
	/// more than 0.01; otherwise it writes newValue exactly. For example, 0.2 toward 1.0 with lerp
	/// 0.05 gives 0.24. Mathf.Lerp clamps lerp to 0..1, so a step of 1 or more reaches the target
	/// at once.
	/// </summary>
	static bool UpdateValue(Renderer renderer, int id, float newValue, MaterialPropertyBlock block, float lerp)
	{
		bool changed = false;
		
		float oldValue = block.GetFloat(id);
		
		// A block read of 0 is treated as unset, so a real 0 is replaced by the shared material's
		// value, unless 0 is the target the block has reached.
		if(oldValue == 0 && newValue != 0)
		{
			// If value is not set in the block, use the shared material directly
			Material sharedMat = renderer.sharedMaterial;
			if(sharedMat.HasProperty(id))
				oldValue = sharedMat.GetFloat(id);
		}
		
		if(Mathf.Abs(oldValue - newValue) > 0.01f)
		{
			block.SetFloat(id, Mathf.Lerp(oldValue, newValue, lerp));
			changed = true;
		}
		else
		{
			block.SetFloat(id, newValue);
		}
		
		return changed;
	}
	
	/// <summary>
	/// Same stepping as UpdateValue for a Vector4, where VectorUtils.DistanceSq above 0.0001 counts
	/// as still changing.
	/// </summary>
	static bool UpdateColour(Renderer renderer, int id, Vector4 newColour, MaterialPropertyBlock block, float lerp)
	{
		bool changed = false;
		
		Vector4 oldColour = block.GetVector(id);
		
		// A fully black, fully transparent colour is treated as unset and read from the shared
		// material, unless it is the target the block has reached.
		if(oldColour == Vector4.zero && newColour != Vector4.zero)
		{
			// If value is not set in the block, use the shared material directly
			Material sharedMat = renderer.sharedMaterial;
			if(sharedMat.HasProperty(id))
				oldColour = sharedMat.GetVector(id);
		}
		
		// Check distance between them
		if(VectorUtils.DistanceSq(oldColour, newColour) > 0.0001f)
		{
			block.SetVector(id, Vector4.Lerp(oldColour, newColour, lerp));
			changed = true;
		}
		else
		{
			block.SetVector(id, newColour);
		}
		
		return changed;
	}
	
	public static bool ApplyMaterialColourChanges(Renderer renderer, List<SetupColour> colours, MaterialPropertyBlock block, float lerpSpeed)
	{
		bool keepGoing = false;
		
		int lim = colours.Count;
		for(int i = 0; i < lim; i++)
		{
			SetupColour colour = colours[i];
			// |= rather than || makes every colour update even after one has reported a change.
			keepGoing |= UpdateColour(renderer, colour.AttributeId, colour.m_Colour, block, lerpSpeed);
		}
		return keepGoing;
	}
	
	public static bool ApplyMaterialValueChanges(Renderer renderer, List<SetupValue> values, MaterialPropertyBlock block, float lerpSpeed)
	{
		bool keepGoing = false;
		
		int lim = values.Count;
		for(int i = 0; i < lim; i++)
		{
			SetupValue value = values[i];
			keepGoing |= UpdateValue(renderer, value.AttributeId, value.m_Value, block, lerpSpeed);
		}
		return keepGoing;
	}
	
	IEnumerator ChangeIntoMaterial()
	{
		bool keepGoing = true;
		
		while(keepGoing)
		{
			// This is the fraction per frame: with m_LerpSpeed 1 and 0.02 s frames, each step
			// closes 2% of the remaining gap.
			float lerpSpeed = m_LerpSpeed * Time.deltaTime;
			
			List<MeshRenderer> listRenderers = TempObjects.Get<List<MeshRenderer>>();
			
			// Reset each frame; the loop ends after a frame in which no property on any renderer
			// moved.
			keepGoing = false;
			
			float startTime = Time.time;
			
			int lim = m_TargetObjects.Count;
			for(int i = 0; i < lim; i++)
			{
				GameObject obj = m_TargetObjects[i];
		
				if(obj != null)
				{
					obj.GetComponentsInChildren(true, listRenderers);
					
					int listCount = listRenderers.Count;
					for(int j = 0; j < listCount; j++)
					{
						MeshRenderer renderer = listRenderers[j];
						
						if(renderer)
						{
							keepGoing |= ApplyMaterialColourChanges(renderer, m_Colours, m_MaterialBlock, lerpSpeed);
							
							keepGoing |= ApplyMaterialValueChanges(renderer, m_Values, m_MaterialBlock, lerpSpeed);
							
							// Every renderer gets the same block, so all targets show the same
							// values.
							renderer.SetPropertyBlock(m_MaterialBlock);
							lerpSpeed = 0f; // the shared block steps once a frame, not once per renderer
						}
					}
				}
			}
			
			listRenderers.Clear();
			TempObjects.Release<List<MeshRenderer>>(listRenderers);
			
			yield return null;
		}
	}
	
	IEnumerator Revert()
	{
		bool keepGoing = true;
		
		while(keepGoing)
		{
			float lerpSpeed = m_LerpSpeed * Time.deltaTime;
			
			List<MeshRenderer> listRenderers = TempObjects.Get<List<MeshRenderer>>();
			
			keepGoing = false;
			
			float startTime = Time.time;
			
			int lim = m_TargetObjects.Count;
			for(int i = 0; i < lim; i++)
			{
				GameObject obj = m_TargetObjects[i];
		
				if(obj != null)
				{
					obj.GetComponentsInChildren(true, listRenderers);
					
					int listCount = listRenderers.Count;
					for(int j = 0; j < listCount; j++)
					{
						MeshRenderer renderer = listRenderers[j];
						
						if(renderer)
						{
							keepGoing |= ApplyMaterialColourChanges(renderer, m_CachedColours, m_MaterialBlock, lerpSpeed);
							
							keepGoing |= ApplyMaterialValueChanges(renderer, m_CachedValues, m_MaterialBlock, lerpSpeed);
							
							renderer.SetPropertyBlock(m_MaterialBlock);
						}
					}
				}
			}
			
			listRenderers.Clear();
			TempObjects.Release<List<MeshRenderer>>(listRenderers);
			
			yield return null;
		}
		
		m_TargetObjects = null;
	}
	
	/// <summary>
	/// Applies the cached values at lerp 1 to every renderer of every target.
	/// </summary>
	private void RevertToCached()
	{
		int lim = m_TargetObjects.Count;
		for(int i = 0; i < lim; i++)
		{
			GameObject obj = m_TargetObjects[i];
			if(obj != null)
			{
				foreach(MeshRenderer renderer in obj.GetComponentsInChildren<MeshRenderer>(true))
				{
					// With lerp 1, each property lands on its cached value in this single pass.
					ApplyMaterialColourChanges(renderer, m_CachedColours, m_MaterialBlock, 1.0f);

					ApplyMaterialValueChanges(renderer, m_CachedValues, m_MaterialBlock, 1.0f);
					
					renderer.SetPropertyBlock(m_MaterialBlock);
				}
			}
		}
	}
}
