/*
 * Turns a light on while matching colliders (by default bubbles with genus 0) are inside its
 * trigger, and keeps it on for m_ActiveTime after the last one leaves unless m_Permanent is set.
 * Entering a trigger starts a coroutine that holds the first bubble, reports on and off to a
 * LightCounter, signals events, flashes the nearest player and sets oscillators, pop lights and
 * look-at targets. The run ends when the counter reports completion or the timer runs out.
 * OnEnable resolves the counter, oscillators, magnet and pop lights and stamps child attractors
 * with this light's genus, and OnDisable ends the run and releases any held bubble.
 */
using Discord;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LightActivator : ExtendedMonoBehaviour
{
	/// <summary>
	/// Shared genus source starting at 1000; each constructor call takes the current value and
	/// advances it through MathUtils.CycleFence with bounds 1000 and 2000.
	/// </summary>
	private static int s_NextGenus = 1000;
	/// <summary>
	/// Stamped onto child attractors and onto the held bubble; OnTriggerExit matches it so the held
	/// bubble is still counted out.
	/// </summary>
	private int m_MyGenus = -1;

	[System.Serializable]
	public class FlashSetup
	{
		/// <summary>
		/// Upper bound on the remaining active time for which this entry's oscillator frequency
		/// applies, as used by GetFlashSetup.
		/// </summary>
		public float m_Time = 1.0f;
		public BeatQuantisation m_Frequency = BeatQuantisation.Beat;
	}

	public List<FlashSetup> m_FlashSetups = new List<FlashSetup>();
	public GameObject m_CounterObject = null;
	public float m_ActiveTime = 0.5f;
	public string m_ActivationTag = "Bubble";
	public bool m_Permanent = false;
	public bool m_KeepPlayerFlash = false;
	public BubbleHolder m_BubbleHolder = null;
	public GameObject m_DefaultLookAt = null;
	public bool m_Popper = false;

	/// <summary>
	/// These three are passed unchanged to OverridePlayerMapping on each flash.
	/// </summary>
	private float m_PlayerFlashDuration = 0.4f;
	private float m_PlayerFlashLerpMul = 2.0f;
	private int m_PlayerFlashChangesPF = 300;
	private LightActivatorPop[] m_PopLights = null;

	/// <summary>
	/// Seconds left before the light times out, or -1 when idle; set back to m_ActiveTime on every
	/// entry and on every frame a bubble is present.
	/// </summary>
	private float m_ActiveTimer = -1.0f;
	private LightCounter m_LightCounter = null;
	/// <summary>
	/// Net count of matching colliders inside, raised on enter and lowered on exit; reset to 0 on
	/// enable.
	/// </summary>
	private int m_CurrentBubbles = 0;
	/// <summary>
	/// Set once the counter reports completion; it blocks further activation and keeps the run loop
	/// from timing out until Deactivate clears it.
	/// </summary>
	private bool m_Complete = false;
	private bool m_Running = false;
	private Bubble m_HeldBubble = null;
	private int m_HeldBubbleGenus = -1;
	/// <summary>
	/// Genus and wind values saved on first hold and written back on release.
	/// </summary>
	private float m_HeldBubbleWind = 0;
	private float m_HeldBubbleOwnedWind = 0;

	private MaterialChanger[] m_MaterialChangers = null;
	/// <summary>
	/// Single-slot list reused so MaterialChanger 0 can target just the held bubble.
	/// </summary>
	private List<GameObject> m_MaterialChangerHeld = null;
	private List<GameObject> m_MaterialChangerTargets = null;

	private string m_CachedName = null;
	private GameEvent m_OnActivated = new GameEvent();
	private GameEvent m_OnDeactivated = new GameEvent();
	private GameEvent m_OnCompleted = new GameEvent();
	private GameEvent m_AllLightsOn = new GameEvent();
	private GameEvent m_OnDone = new GameEvent();
	private bool m_Registered = false;
	private PlayerMagnet m_Magnet = null;
	private LightOscillator[] m_Oscillators = null;

	private LightActivator()
	{
		m_MyGenus = s_NextGenus;
		s_NextGenus = MathUtils.CycleFence(s_NextGenus + 1, 1000, 2000);
	}

	public LightCounter Counter { get { return m_LightCounter; } }
	/// <summary>
	/// Cached object name, used as the key for MusicStemGroundEffects AddLight and RemoveLight; a
	/// later rename is not picked up.
	/// </summary>
	public string Name
	{
		get
		{
			if (string.IsNullOrEmpty(m_CachedName))
			{
				m_CachedName = this.gameObject.name;
			}
			return m_CachedName;
		}
	}
	/// <summary>
	/// Stays true after completion, which is what LightActivatorPop and LightConnectionArc read.
	/// </summary>
	public bool IsOn { get { return m_Running || m_Complete; } }

	public void SignalCompleted()
	{
		m_OnCompleted.Signal();
	}

	public void SignalDone()
	{
		m_OnDone.Signal();
		MusicStemGroundEffects.RemoveLight(Name);
	}

	/// <summary>
	/// Fires only the events; running state and the counter are left untouched.
	/// </summary>
	public void ToggleLayerOn(bool isOn)
	{
		if (isOn == true)
		{
			m_OnActivated.Signal();
		}
		else
		{
			m_OnDeactivated.Signal();
		}
	}

	private void OnDisable()
	{
		if (BootLoader.Booted)
		{
			if (m_Running == true)
			{
				Deactivate();
			}
			// Releasing the hold restores the bubble's genus and wind before this object goes
			// inactive.
			StopAllCoroutines();
			HoldBubble(null);
			UpdateLookAts(m_DefaultLookAt);
		}
	}

	private void OnEnable()
	{
		if (BootLoader.Booted)
		{
			// Pop lights are gathered once, from all LightActivatorPop under the nearest
			// LightAggregator parent.
			if (m_Popper == true && m_PopLights == null)
			{
				LightAggregator aggregator = GetComponentInParent<LightAggregator>();
				if (aggregator != null)
				{
					m_PopLights = aggregator.GetComponentsInChildren<LightActivatorPop>();
				}
			}
			UpdateLookAts(m_DefaultLookAt);

			// Pooled temp list; it is cleared before release so the pool gets it back empty.
			var attractors = TempObjects.Get<List<BubbleAttractor>>();
			GetComponentsInChildren<BubbleAttractor>(true, attractors);
			int numAtts = attractors.Count;
			for (int i = 0; i < numAtts; ++i)
			{
				attractors[i].m_Genus = m_MyGenus;
			}
			attractors.Clear();
			TempObjects.Release(attractors);

			// Counter lookup order is the assigned object, then a LightCounter at the branch root,
			// then the parent chain of a MusicStemRepeller at the branch root.
			if (m_CounterObject == null)
			{
				m_LightCounter = BranchRootMarker.GetComponentFromBranchRoot<LightCounter>(transform, false);
				if (m_LightCounter != null)
				{
					m_CounterObject = m_LightCounter.gameObject;
				}
				else
				{
					MusicStemRepeller repeller = BranchRootMarker.GetComponentFromBranchRoot<MusicStemRepeller>(transform, false);
					if (repeller != null)
					{
						m_LightCounter = repeller.GetComponentInParent<LightCounter>();
					}
				}
			}
			else
			{
				m_LightCounter = m_CounterObject.GetComponent<LightCounter>();
			}
			// The flag keeps RegisterLight to a single call across repeated enable cycles.
			if (m_Registered == false && m_LightCounter != null)
			{
				m_CounterObject = m_LightCounter.gameObject;
				m_LightCounter.RegisterLight(this);
				m_Registered = true;
			}
			m_CurrentBubbles = 0;
			m_ActiveTimer = -1.0f;

			// Looked up once; when no child oscillators exist, the parent's children are searched,
			// which needs a parent transform.
			if (m_Oscillators == null)
			{
				m_Oscillators = GetComponentsInChildren<LightOscillator>(true);
				if (m_Oscillators.Length == 0)
				{
					m_Oscillators = transform.parent.GetComponentsInChildren<LightOscillator>(true);
				}
			}
			if (m_Magnet == null)
			{
				m_Magnet = transform.parent.GetComponentInChildren<PlayerMagnet>();
			}
			// NumQuantisations with amplitude 0 is the idle oscillator state, also used by
			// Deactivate.
			UpdateOscillators(BeatQuantisation.NumQuantisations, 0.0f);
		}
	}

	private void TriggerPops(bool activating)
	{
		if (m_Popper == true && m_PopLights != null)
		{
			int popperCount = m_PopLights.Length;
			for (int i = 0; i < popperCount; ++i)
			{
				if (activating)
				{
					m_PopLights[i].TriggerPopUp();
				}
				else
				{
					m_PopLights[i].TriggerPopDown();
				}
			}
		}
	}

	/// <summary>
	/// Does nothing once complete; a true result from LightOn means this light completed the set,
	/// so m_AllLightsOn fires.
	/// </summary>
	private void Activate()
	{
		if (m_Complete == false)
		{
			if (m_LightCounter == null)
			{
				m_LightCounter = GetComponentInParent<LightCounter>();
			}
			m_OnActivated.Signal();

			if (m_KeepPlayerFlash == true)
			{
				StartCoroutine(KeepFlashingCharacter());
			}
			else
			{
				FlashCharacter();
			}

			if (m_LightCounter != null)
			{
				MusicStemGroundEffects.AddLight(Name);
				if (m_LightCounter.LightOn(this) == true)
				{
					m_AllLightsOn.Signal();
				}
			}
			TriggerPops(true);
		}
	}

	/// <summary>
	/// Repeats the flash while the magnet holds, waiting the flash duration minus two maximum frame
	/// times, for example 0.4 - 2 × 0.1 = 0.2 s, so the next flash starts before the last one ends.
	/// </summary>
	private IEnumerator KeepFlashingCharacter()
	{
		while (m_Running && m_Magnet != null && m_Magnet.IsHolding)
		{
			FlashCharacter();
			yield return YieldUtils.Seconds(Mathf.Max(0, m_PlayerFlashDuration - Time.maximumDeltaTime * 2.0f));
		}
	}

	/// <summary>
	/// Uses the first and last MaterialChanger as start and end mappings, with empty lists as the
	/// end when there is only one. m_MaterialChangers is filled by HoldBubble, which the run
	/// coroutine calls before Activate.
	/// </summary>
	private void FlashCharacter()
	{
		PlayerSession session = PlayerSessionManager.GetNearestPlayer(transform.position);
		if (session)
		{
			GameObject playerRoot = session.PlayerRoot;
			if (playerRoot)
			{
				BubbleTransformChanger changer = session.PlayerRoot.GetComponentInChildren<BubbleTransformChanger>();
				if (changer)
				{
					if (m_MaterialChangers.Length > 1)
					{
						int finalChanger = m_MaterialChangers.Length - 1;
						changer.OverridePlayerMapping(m_MaterialChangers[0].m_Colours, m_MaterialChangers[0].m_Values, m_MaterialChangers[finalChanger].m_Colours, m_MaterialChangers[finalChanger].m_Values, m_PlayerFlashDuration, m_PlayerFlashLerpMul, m_PlayerFlashChangesPF);
					}
					else
					{
						changer.OverridePlayerMapping(m_MaterialChangers[0].m_Colours, m_MaterialChangers[0].m_Values, new List<MaterialChanger.SetupColour>(), new List<MaterialChanger.SetupValue>(), m_PlayerFlashDuration, m_PlayerFlashLerpMul, m_PlayerFlashChangesPF);
					}
				}
			}
		}
	}

	/// <summary>
	/// Reverses Activate and resets timer, completion, oscillators and pop lights.
	/// StopAllCoroutines also ends the run coroutine when that coroutine is the caller.
	/// </summary>
	private void Deactivate()
	{
		if (m_LightCounter == null)
		{
			m_LightCounter = GetComponentInParent<LightCounter>();
		}
		if (m_LightCounter != null)
		{
			m_LightCounter.LightOff(this);
		}

		UpdateOscillators(BeatQuantisation.NumQuantisations, 0.0f);

		m_ActiveTimer = -1.0f;
		m_Complete = false;

		MusicStemGroundEffects.RemoveLight(Name);

		m_OnDeactivated.Signal();
		m_Running = false;
		StopAllCoroutines();

		TriggerPops(false);
	}

	/// <summary>
	/// Scans from the start, returning the first setup whose m_Time is not below the remaining time,
	/// so the list is expected in rising m_Time order; returns null when time exceeds every entry.
	/// </summary>
	private FlashSetup GetFlashSetup(float time)
	{
		int setupCount = m_FlashSetups.Count;
		for(int i=0; i<setupCount; ++i)
		{
			FlashSetup setup = m_FlashSetups[i];
			if(time <= setup.m_Time)
			{
				return setup;
			}
		}
		return null;
	}

	private void UpdateOscillators(BeatQuantisation quant, float defaultAmplitude)
	{
		int count = m_Oscillators.Length;
		for(int i=0; i<count; ++i)
		{
			m_Oscillators[i].m_Frequency = quant;
			m_Oscillators[i].m_DefaultAmplitude = defaultAmplitude;
		}
	}

	private void UpdateCurrentFlashSetup()
	{
		// Steady oscillation at amplitude 1 when complete or when the timer is full because a
		// bubble is present; otherwise the frequency follows remaining time, e.g. setups at 0.2
		// and 0.5 give the 0.5 entry for 0.3 s left and the 0.2 entry for 0.1 s. Above every entry
		// nothing changes.
		if(m_Complete || (m_LightCounter && m_LightCounter.IsComplete) || m_ActiveTime == m_ActiveTimer)
		{
			UpdateOscillators(BeatQuantisation.NumQuantisations, 1.0f);
		}
		else
		{
			FlashSetup setup = GetFlashSetup(m_ActiveTimer);
			if (setup != null)
			{
				UpdateOscillators(setup.m_Frequency, 0.0f);
			}
		}
	}

	private BubbleLookAt[] m_LookAts = null;

	private void UpdateLookAts(GameObject target)
	{
		if (m_LookAts == null)
		{
			m_LookAts = GetComponentsInChildren<BubbleLookAt>(true);
			if (m_LookAts.Length == 0)
			{
				m_LookAts = transform.parent.GetComponentsInChildren<BubbleLookAt>(true);
			}
		}
		int lim = m_LookAts.Length;
		for (int i = 0; i < lim; ++i)
		{
			m_LookAts[i].LookAtObject(target);
		}
	}

	/// <summary>
	/// Only the first bubble is taken while nothing is held, and null releases it. Every call then
	/// refreshes the changer targets and the BubbleHolder to match the current hold.
	/// </summary>
	private void HoldBubble(Bubble bubble)
	{
		if (m_HeldBubble == null && bubble != null)
		{
			//first hold
			m_HeldBubble = bubble;
			m_HeldBubbleGenus = m_HeldBubble.m_Genus;
			m_HeldBubbleWind = m_HeldBubble.m_WindStrength;
			m_HeldBubbleOwnedWind = m_HeldBubble.m_OwnedWindStrength;
			
			// With this genus the bubble no longer passes the genus-0 check in OnTriggerEnter, and
			// zero wind keeps it in place while held.
			m_HeldBubble.m_Genus = m_MyGenus;
			m_HeldBubble.m_WindStrength = 0;
			m_HeldBubble.m_OwnedWindStrength = 0;

			UpdateLookAts(m_HeldBubble.gameObject);
		}
		else if (m_HeldBubble != null && bubble == null)
		{
			//remove hold
			m_HeldBubble.m_WindStrength = m_HeldBubbleWind;
			m_HeldBubble.m_OwnedWindStrength = m_HeldBubbleOwnedWind;
			m_HeldBubble.m_Genus = m_HeldBubbleGenus;
			m_HeldBubble = null;
		}


		if(m_MaterialChangers == null)
		{
			m_MaterialChangers = GetComponents<MaterialChanger>();
		}

		if(m_MaterialChangerHeld == null)
		{
			m_MaterialChangerHeld = new List<GameObject>();
			m_MaterialChangerHeld.Add(null);
		}

		if(m_MaterialChangerTargets == null)
		{
			m_MaterialChangerTargets = new List<GameObject>();
			MaterialChangerTarget target = GetComponentInParent<MaterialChangerTarget>();
			
			if(target)
			{
				m_MaterialChangerTargets.AddRange(target.m_Targets);
			}
		}

		// Changer 0 targets the held bubble and changer 1 the MaterialChangerTarget objects, both
		// only while something is held; null clears them.
		if(m_MaterialChangers != null)
		{
			if(m_MaterialChangers.Length > 0)
			{
				if(m_HeldBubble != null)
				{
					m_MaterialChangerHeld[0] = m_HeldBubble.gameObject;
					m_MaterialChangers[0].SetTargets(m_MaterialChangerHeld);
				}
				else
				{
					m_MaterialChangers[0].SetTargets(null);
				}
			}

			if(m_MaterialChangers.Length > 1)
			{
				if(m_HeldBubble != null)
				{
					m_MaterialChangers[1].SetTargets(m_MaterialChangerTargets);
				}
				else
				{
					m_MaterialChangers[1].SetTargets(null);
				}
			}
		}

		if(m_BubbleHolder == null)
		{
			m_BubbleHolder = GetComponentInChildren<BubbleHolder>(true);
		}
		if(m_BubbleHolder != null)
		{
			m_BubbleHolder.Hold(m_HeldBubble);
		}
	}

	/// <summary>
	/// The loop runs while the timer lasts before completion, or while any bubble is present even
	/// after completion. m_Permanent keeps the timer full, so an incomplete permanent light never
	/// times out.
	/// </summary>
	private IEnumerator LightActivator_HandleRunning(Bubble bubble)
	{
		m_Running = true;
		HoldBubble(bubble);
		Activate();
		while((m_Complete == false && m_ActiveTimer > 0.0f) || m_CurrentBubbles > 0)//has active requirement before complete
		{
			UpdateCurrentFlashSetup();
			if (m_CurrentBubbles == 0 && m_Permanent == false)
			{
				m_ActiveTimer -= Time.deltaTime;
			}
			else
			{
				m_ActiveTimer = m_ActiveTime; //requires a live bubble always to be active
			}

			// When the magnet is stuck to this light and every pop light reports on, the child
			// ForceTransformTrigger is switched off and the magnet drops.
			if(m_Popper == true && m_Magnet && m_PopLights != null && m_Magnet.m_StuckEnable == gameObject)
			{
				bool allOn = true;
				int popSize = m_PopLights.Length;
				for (int i = 0; i < popSize; ++i)
				{
					allOn &= m_PopLights[i].IsOn();
				}
				if (allOn == true)
				{
					ForceTransformTrigger trigger = GetComponentInChildren<ForceTransformTrigger>();
					if (trigger != null)
					{
						trigger.gameObject.SetActive(false);
					}
					m_Magnet.m_StuckEnable = null;
					m_Magnet.DropAndDisable(true, false);
				}
			}

			// Each pass after completion waits 0.5 s and removes the ground light again, for as
			// long as bubbles stay inside.
			if(m_LightCounter != null && m_LightCounter.IsComplete)
			{
				m_Complete = true;
				UpdateCurrentFlashSetup();
				yield return YieldUtils.Seconds(0.5f);
				MusicStemGroundEffects.RemoveLight(Name);
			}
			else
			{
				yield return null;
			}
		}
		// A completed light stays lit and keeps holding its bubble.
		if (m_Complete == false)
		{
			HoldBubble(null);
			Deactivate();
		}
		m_Running = false;
	}

	/// <summary>
	/// Every entry refreshes the timer, but a new run starts only when idle and not complete; a
	/// second bubble just raises the count.
	/// </summary>
	private void AddBubble(Bubble bubble)
	{
		++m_CurrentBubbles;
		m_ActiveTimer = m_ActiveTime;
		if(m_Running == false && m_Complete == false)
		{
			StopAllCoroutines();
			StartCoroutine(LightActivator_HandleRunning(bubble));
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if(other.CompareTag(m_ActivationTag) == true)
		{
			// With the "Bubble" tag only free bubbles (genus 0) count; with any other tag every
			// tagged collider counts.
			if(m_ActivationTag == "Bubble")
			{
				Bubble bubble = other.gameObject.GetComponent<Bubble>();
				if(bubble != null && bubble.m_Genus == 0)
				{
					AddBubble(bubble);
				}
			}
			else
			{
				AddBubble(null);
			}
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if(other.CompareTag(m_ActivationTag) == true)
		{
			if(m_ActivationTag == "Bubble")
			{
				Bubble bubble = other.gameObject.GetComponent<Bubble>();
				// The held bubble leaves with this light's genus, so it is counted out too.
				if (bubble != null && (bubble.m_Genus == 0 || bubble.m_Genus == m_MyGenus))
				{
					// There is no lower clamp, so the count relies on entries and exits pairing
					// up.
					--m_CurrentBubbles;
				}
			}
			else
			{
				--m_CurrentBubbles;
			}
		}
	}
}
