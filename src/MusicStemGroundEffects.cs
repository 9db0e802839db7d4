/*
 * Feeds shader inputs for the meshes under this object from music timing and the local player's
 * state. After boot, each frame Update caches child renderers once and scrolls a beat-driven pulse
 * into a texture. It also smooths the player's bubble count into a fresnel strength, blends sky
 * colours toward the previous or next level, and writes all of it into every renderer's shared
 * material. Static toggles and a light-name list are shared across instances.
 */
using System.Collections.Generic;
using UnityEngine;
using Discord;

public class MusicStemGroundEffects : MusicSyncMonoBehaviour
{				
	public Texture2D m_PulseTexture;		
	public Transform m_ExitLocation;
	public Color m_LightCol1;
	public Color m_CompLightCol1;
	public Color m_CompLightSecondaryCol1;
	
	public AnimationCurve m_PulseMapping = new AnimationCurve(new Keyframe(-48.0f, 0.0f), new Keyframe(0.0f, 1.0f));
	public float m_SkyEffectRange = 70.0f;

	[Tooltip("Colour for the horizon of the sky near active light 1")]
	public Color m_lightHorizonColour1 = Color.black;

	[Tooltip("Colour for the top of the sky")]
	public Color m_skyTopColour = Color.black;	
	[Tooltip("Colour for the horizon of the sky")]
	public Color m_skyHorizonColour = Color.black;

	[Tooltip("Colour for the top of the sky in the next level")]
	public Color m_nextSkyTopColour = Color.black;	
	[Tooltip("Colour for the horizon of the sky in the next level")]
	public Color m_nextSkyHorizonColour = Color.black;

	[Tooltip("Colour for the top of the sky in the next level")]
	public Color m_prevSkyTopColour = Color.black;	
	[Tooltip("Colour for the horizon of the sky in the next level")]
	public Color m_prevSkyHorizonColour = Color.black;

	
	
	public AnimationCurve m_MeterMapping = new AnimationCurve(new Keyframe(-48.0f, 0.0f), new Keyframe(0.0f, 1.0f));	
	public AnimationCurve m_FresnelEffectWithBubbleCount = new AnimationCurve(new Keyframe(0.0f, 10.0f), new Keyframe(600.0f, 120.0f));
	public float m_FresnelEffectMinDistFraction = 0.1f;
	public float m_FresnelEffectPowerCurve = 1.0f;
	
	[HideInInspector]
	public float m_SkyColourBlend = 0.0f;

	public Color m_OverrideEmmision = Color.white;
	
	/// <summary>
	/// Set only when enabled after boot. It is cleared on disable only if it still points at this
	/// object, so another instance being disabled leaves it alone.
	/// </summary>
	static MusicStemGroundEffects s_Instance = null;
	public static MusicStemGroundEffects Instance
	{
		get {
			return s_Instance;
		}
	}

	/// <summary>
	/// One colour per pulse texture column. Index 0 holds the newest sample, and older samples
	/// shift right each frame.
	/// </summary>
	Color[] m_PulseCols = null;

	MeshRenderer[] m_MaterialOverrides = null;
	MeshRenderer[] m_Meshes = null;
	MusicStemSource m_Stem1 = null;
	/// <summary>
	/// Once true, child renderers are never re-scanned, so meshes added later get no updates.
	/// </summary>
	bool m_Valid = false;
	float m_CurrPulseValue = 0.0f;
	/// <summary>
	/// Rotating start offset for the mesh loop. Every mesh is still written each frame; only the
	/// order shifts.
	/// </summary>
	int m_ApplyPos = 0;
	Transform m_SpawnPosition = null;
	Discord.SmoothFloat m_SmoothBubbleCount = new Discord.SmoothFloat(1.0f, 0.0f);
	/// <summary>
	/// Static, so the console commands below pause or resume the pulse for every instance at once.
	/// </summary>
	static bool s_UpdatePulseTexture = true;

	public static List<string> s_ActiveLights;
	
	private void OnEnable () {
		if(Discord.BootLoader.Booted) {
			s_Instance = this;
		}
	}
	
	private void OnDisable () {
		if(s_Instance == this) {
			s_Instance = null;
		}
	}	
	
	void ValidateReferences () {
		if(m_Valid == false) {
			m_Meshes = GetComponentsInChildren<MeshRenderer>();
			m_MaterialOverrides = null;
			GameObject overrideObject = GetChildGameObject("Override");
			if(overrideObject != null) {
				m_MaterialOverrides = overrideObject.GetComponentsInChildren<MeshRenderer>();
			}
			if(m_ExitLocation == null) {
				m_ExitLocation = transform;
			}
			// The stem is looked up only under a separate exit transform, so falling back to this
			// object leaves stem activation at zero.
			if(m_Stem1 == null && m_ExitLocation != transform) {
				m_Stem1 = m_ExitLocation.GetComponentInChildren<MusicStemSource>();
			}
			
			m_Valid = true;
		}
	}
	
	[Discord.CommandLine("StopPlayerPulse", "Stop the player pulse effect", null)]
	public static void StopPlayerPulse() {
		s_UpdatePulseTexture = false;
	}
	
	[Discord.CommandLine("StartPlayerPulse", "Start the player pulse effect again", null)]
	public static void StartPlayerPulse() {
		s_UpdatePulseTexture = true;
	}
	
	void UpdatePulseTexture()
	{
		if (m_PulseTexture != null)
		{
			
			// quantise
			float pulseBasic = 0.0f;
			// Only even beats pulse, ramping with the ratio of time before the beat to beat length
			// and sharpened by the sixth power. A ratio of 0.9 gives about 0.53, 0.5 gives about
			// 0.016, and odd beats give zero.
			if(Discord.Singleton<MusicSync>.Instance.CurrentBeat % 2 == 0) {
				float pulseFade = 1.0f;
				pulseBasic = pulseFade * Mathf.Clamp01(Discord.Singleton<MusicSync>.Instance.TimeBeforeBeat/ Discord.Singleton<MusicSync>.Instance.BeatTimeLength);
			}
			pulseBasic = Mathf.Pow(pulseBasic, 6.0f);
			
			float pulse2 = 0.0f;
			
			// At 60 fps this factor is about 0.998, so the lerp leans almost entirely on the new
			// value and the smoothing is very slight.
			float pulsMod = Mathf.Exp(Time.deltaTime * 0.1f * -1.0f);
			pulseBasic = Mathf.Lerp(m_CurrPulseValue, pulseBasic, pulsMod);
			
			// Stored before the stop check, so smoothing keeps running while the pulse is stopped
			// and only the written value is zeroed.
			m_CurrPulseValue = pulseBasic;
			
			if(s_UpdatePulseTexture == false) {
				pulseBasic = 0.0f;
				pulse2 = 0.0f;
			}
			
			// A new array starts all black, so the history resets whenever the texture width
			// changes.
			if(m_PulseCols == null || m_PulseCols.Length != m_PulseTexture.width) {
				m_PulseCols = new Color[m_PulseTexture.width];
			}
			
			for(int i=m_PulseTexture.width-1; i>0; i--) {
				m_PulseCols[i] = m_PulseCols[i-1];
			}
									
			
			float r = Mathf.Clamp01(pulseBasic);
			float gb = Mathf.Clamp01(pulse2);
			m_PulseCols[0] = new Color(r, gb, gb);
			
			// SetPixels over the whole texture expects width times height colours, so this single
			// row fits only a texture one pixel high.
			m_PulseTexture.SetPixels(m_PulseCols);			
			m_PulseTexture.Apply();
		}
	}
	
	void Update () {
		// Frames with near-zero delta time, such as when the time scale is zero, skip every
		// update.
		if(Discord.BootLoader.Booted && Time.deltaTime > 0.001f) {		
			ValidateReferences();		
			UpdatePulseTexture();			
			
			Vector3 playerPos = VectorUtils.zero3;
			int numPlayerBubbles = 0;
			Discord.PlayerSession ownerSesh = Discord.PlayerSessionManager.GetPlayer(0);
			float bubbleRadius = 0.0f;
			if(m_SpawnPosition == null)
			{
				// A random spawn point is picked once and cached as the fallback position.
				SpawnLocation spawn = SpawnLocation.GetRandomSpawnLocation();
				m_SpawnPosition = spawn.transform;
			}
			// The session is used only if its position is away from the origin and the play
			// instance has an avatar. Otherwise the cached spawn point stands in; with neither,
			// the origin and zero bubbles are sent.
			if(ownerSesh && ownerSesh.Position.magnitude > 0.01f && BubblesGame.BubblesInstance.GetPlayInstance().m_Avatar != null) {
				playerPos = ownerSesh.Position;				
				numPlayerBubbles = ownerSesh.Data.GetInt("CurrentBubbleCount");
				bubbleRadius = ownerSesh.Data.GetFloat("CurrentBubbleRadius");
			} else if(m_SpawnPosition != null) {
				playerPos = m_SpawnPosition.position;				
			}			
			
			m_SmoothBubbleCount.SetAndUpdate(Time.deltaTime, numPlayerBubbles);						
			// With the default curve, a smoothed count of 0 gives 10, 300 gives 65 and 600 gives
			// 120.
			float fresnelPower = m_FresnelEffectWithBubbleCount.Evaluate(m_SmoothBubbleCount.Value);			
			
			if(m_Valid)	{
				Color skyTopColour = Color.white;
				Color skyHorizonColour = Color.white;
				
				if(m_SkyColourBlend < 0.0f) {
					skyTopColour = Color.Lerp(m_skyTopColour, m_prevSkyTopColour, -m_SkyColourBlend);
					skyHorizonColour = Color.Lerp(m_skyHorizonColour, m_prevSkyHorizonColour, -m_SkyColourBlend);
				} else {
					skyTopColour = Color.Lerp(m_skyTopColour, m_nextSkyTopColour, m_SkyColourBlend);
					skyHorizonColour = Color.Lerp(m_skyHorizonColour, m_nextSkyHorizonColour, m_SkyColourBlend);
				}
				
				float stemMix1 = 0.0f;
				
				if(m_Stem1 != null) {
					stemMix1 = m_Stem1.Activation;
				}													
				
				int numMatOverrides = 0;
				// Writing to sharedMaterial changes every renderer that uses that material, not
				// just these children.
				if(m_MaterialOverrides != null && m_MaterialOverrides.Length > 0) {
					numMatOverrides = m_MaterialOverrides.Length;
					for(int i=0; i<numMatOverrides; i++) {
						m_MaterialOverrides[i].sharedMaterial.SetColor("_EmissionOverride", m_OverrideEmmision);									
					}	
				}								
								
				
				int numMeshes = m_Meshes.Length;
				for(int i=0; i<numMeshes; i++) {										
					
					// With 3 meshes and m_ApplyPos at 4, the loop visits indices 1, 2, 0.
					int applyAtIndex = (i + m_ApplyPos) % numMeshes;
					
				
					if(m_Meshes[applyAtIndex].sharedMaterial != null) {
						m_Meshes[applyAtIndex].sharedMaterial.SetTexture("_PlayerPulse", m_PulseTexture);							
						
						Vector4 fresnelParam = new Vector4 (fresnelPower, m_FresnelEffectMinDistFraction, m_FresnelEffectPowerCurve, 0.0f);		
						m_Meshes[applyAtIndex].sharedMaterial.SetVector("_PlayerFresnelParams", fresnelParam);
																		
						
						// The w component carries the raw bubble count, not the smoothed value
						// used for the fresnel power.
						Vector4 posVect = new Vector4(playerPos.x, playerPos.y, playerPos.z, (float)numPlayerBubbles);
						m_Meshes[applyAtIndex].sharedMaterial.SetVector("_PlayerPosition", posVect);
																					
						// Light position goes in xyz, with the stem's activation in w.
						posVect = new Vector4(m_ExitLocation.position.x, m_ExitLocation.position.y, m_ExitLocation.position.z, stemMix1);
						m_Meshes[applyAtIndex].sharedMaterial.SetVector("_GroundLightPos1", posVect);
						posVect = new Vector4(m_LightCol1.r, m_LightCol1.g, m_LightCol1.b, 0.0f);
						m_Meshes[applyAtIndex].sharedMaterial.SetVector("_GroundLightCol1", posVect);
							
						posVect = new Vector4(Time.time, Time.time*0.1f, 0.0f, 0.0f);
						m_Meshes[applyAtIndex].sharedMaterial.SetVector("_GroundLightParams", posVect);

						posVect = new Vector4(m_CompLightCol1.r, m_CompLightCol1.g, m_CompLightCol1.b, m_SkyEffectRange);
						m_Meshes[applyAtIndex].sharedMaterial.SetVector("_SkyLightCol1", posVect);

						posVect = new Vector4(m_CompLightSecondaryCol1.r, m_CompLightSecondaryCol1.g, m_CompLightSecondaryCol1.b, 0.0f);
						m_Meshes[applyAtIndex].sharedMaterial.SetVector("_SkyLightSecondaryCol1", posVect);
							
						// This later write replaces the earlier _GroundLightParams value and adds
						// the bubble radius in z.
						posVect = new Vector4(Time.time, Time.time*0.1f, bubbleRadius, 0.0f);
						m_Meshes[applyAtIndex].sharedMaterial.SetVector("_GroundLightParams", posVect);							
							
						m_Meshes[applyAtIndex].sharedMaterial.SetColor("_SkyTopCol", skyTopColour);
						m_Meshes[applyAtIndex].sharedMaterial.SetColor("_SkyHorizonCol", skyHorizonColour);
						
						m_Meshes[applyAtIndex].sharedMaterial.SetColor("_LightHorizonCol1", m_lightHorizonColour1);
					}					
				}
				m_ApplyPos++;
			}
		}
	}
	
	/// <summary>
	/// Ignored before boot. The list is created on first use and keeps duplicates, while Remove
	/// drops only the first matching name, so a light added twice must be removed twice.
	/// </summary>
	public static void AddLight(string name)
	{
		if(Discord.BootLoader.Booted) {
			if(s_ActiveLights == null){
				s_ActiveLights = new List<string>();
			}
			s_ActiveLights.Add(name);			
		}
	}
	public static void RemoveLight(string name){
		if(Discord.BootLoader.Booted) {
			if(s_ActiveLights != null){
				s_ActiveLights.Remove(name);			
			}
		}
	}
}
