/*
 * Moves an avatar's look and its bubbles toward the TransformChangerMapping chosen for the active
 * transform prefab, easing each property by a fraction per frame. Update lerps the eye and body
 * materials, light, eye scale, wind, floatiness and mass directly. Bubble changes go into a
 * per-bubble ChangerSet queue, which ProcessQueue drains a capped number at a time, recycling
 * finished sets through a static pool. Update also detects ownership flips, raising drop and
 * absorb events and delaying each bubble's next change. Override colours replace the mapping for a
 * set time, and a coroutine periodically requeues owned bubbles.
 */
using Discord;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BubbleTransformChanger : ExtendedMonoBehaviour
{
	/// <summary>
	/// Loaded in Awake only when BootLoader.Booted; supplies the prefab mappings, the fallback
	/// mapping and the default body colours and values.
	/// </summary>
	[NonSerialized]
	public TransformChangerSettings m_Settings;

	public float m_RadiusCheck = 5.0f;

	public float m_LerpMaxDistance = 2.0f;

	/// <summary>
	/// Multiplied by Time.deltaTime to give the per-frame lerp factor: at 5 and 60 fps, each
	/// property covers about 8% of its remaining gap per frame.
	/// </summary>
	public float m_ChangeSpeed = 5.0f;

	/// <summary>
	/// Delay ceiling in seconds for GetRandomChangeTime; at 0.01 or below, owned bubbles change
	/// with no delay.
	/// </summary>
	public float m_RandomDelayMax = 1.0f;

	/// <summary>
	/// Reshapes a uniform 0..1 roll into the fraction of the maximum delay that is used.
	/// </summary>
	public AnimationCurve m_PopCurve = new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 1.0f));

	/// <summary>
	/// Evaluated at the owned-bubble count to scale the delay ceiling; by default it rises from 0
	/// with no bubbles to 1 at 300.
	/// </summary>
	public AnimationCurve m_MaxDelayCurve = new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(300.0f, 1.0f));

	public GameObject m_EffectPrefab;

	/// <summary>
	/// Scales the mapping's m_Scale for the eye only; bubbles use the unscaled value.
	/// </summary>
	public float m_EyeScaleMultiplier = 1.0f;

	/// <summary>
	/// Caps the dropped, reverse-dropped and orphan-absorb signals sent per frame.
	/// </summary>
	public float m_MaxEventsPerFrame = 5;
	/// <summary>
	/// Dropped is signalled only while BubbleManager.HasAttractorsTime is below this many seconds.
	/// </summary>
	public float m_DropCheckTime = 1.0f;

	/// <summary>
	/// Number of queued ChangerSets that ProcessQueue applies per frame when no override count is
	/// set; the rest wait for later frames.
	/// </summary>
	public int m_MaxChangesPerFrame = 50;

	private Avatar m_Avatar;

	private BlownByTheWind m_BlownAvatar;

	/// <summary>
	/// A re-owned bubble that was loose for longer than this counts as an orphan absorb.
	/// </summary>
	private float _timeToOrphan = 10f;
	/// <summary>
	/// A re-owned bubble that was loose for longer than this, but is not an orphan, counts as a
	/// reverse drop.
	/// </summary>
	private float _timeToReverse = 0.4f;

	/// <summary>
	/// Scratch block reused by every material update: each call reads a renderer's block into it,
	/// changes it and writes it back, so these calls run one after another.
	/// </summary>
	private MaterialPropertyBlock m_MaterialBlock;

	/// <summary>
	/// Refreshed by each Update and cleared by OnValidate; RequeueOwned does nothing while it is
	/// null.
	/// </summary>
	private TransformChangerMapping m_CurrentMapping;

	GameEvent m_Dropped = new GameEvent();

	GameEvent m_ReverseDropped = new GameEvent();

	GameEvent m_OrphanAbsorb = new GameEvent();

	GameEvent m_AbsorbOnAttract = new GameEvent();


	/// <summary>
	/// Per-frame signal counters, reset at the start of Update and compared with
	/// m_MaxEventsPerFrame.
	/// </summary>
	int m_DroppedEvents = 0;
	int m_ReverseDroppedEvents = 0;

	private List<MaterialChanger.SetupColour> m_OverridenColours;
	private List<MaterialChanger.SetupValue> m_OverridenValues;
	private List<MaterialChanger.SetupColour> m_OverridenBodyColours;
	private List<MaterialChanger.SetupValue> m_OverridenBodyValues;
	/// <summary>
	/// Time.time when the override began. Any positive value means an override is active, and
	/// RequeueOwned sets it back to 0 once m_OverrideDuration has passed.
	/// </summary>
	private float m_OverrideDuration;
	private float m_OverrideStart;
	private float m_OverrideLerpMul;
	/// <summary>
	/// When nonzero, replaces m_MaxChangesPerFrame in ProcessQueue until the queue empties with no
	/// override active.
	/// </summary>
	private int m_OverrideChangesPF;

	/// <summary>
	/// Last size state sent to MusicSync; starting at true means a first Normal mapping sends a
	/// state change.
	/// </summary>
	private bool m_minisize = true;

	/// <summary>
	/// Together with _clusterAudioTime, limits large orphan-absorb bursts to one capped burst per
	/// 0.3 seconds.
	/// </summary>
	private float _timeLastClusterAudio;
	private float _clusterAudioTime = 0.3f;

	/// <summary>
	/// Switches eye, body and owned-bubble materials to the given lists for duration seconds. Owned
	/// bubbles are queued at once with lerpMul and no scale, gravity, wind or mass targets. While
	/// m_OverrideStart is positive, Update reads the stored lists, and ProcessQueue ignores bubble
	/// change delays and uses changesPF as its per-frame cap.
	/// </summary>
	public void OverridePlayerMapping(List<MaterialChanger.SetupColour> colours, List<MaterialChanger.SetupValue> values, List<MaterialChanger.SetupColour> bodyColours, 
							   List<MaterialChanger.SetupValue> bodyValues, float duration, float lerpMul, int changesPF)
	{
		m_OverrideStart = Time.time;
		m_OverrideDuration = duration;
		m_OverridenColours = colours;
		m_OverridenValues = values;
		m_OverridenBodyColours = bodyColours;
		m_OverridenBodyValues = bodyValues;
		m_OverrideLerpMul = lerpMul;
		m_OverrideChangesPF = changesPF;

		QueueBubbleChanges(colours, values, OwnershipCheck.Owned, lerpMul);

		StartCoroutine(RequeueAfterOverride(duration));
	}

	/// <summary>
	/// Runs RequeueOwned once the override has expired. The extra frame lets the elapsed time pass
	/// the duration, since RequeueOwned ends the override only when elapsed time is strictly
	/// greater.
	/// </summary>
	IEnumerator RequeueAfterOverride(float duration)
	{
		yield return YieldUtils.Seconds(duration);
		yield return null;

		RequeueOwned();
	}

	/// <summary>
	/// Without a completed boot nothing is set up, m_Avatar stays null and Update returns at once.
	/// </summary>
	void Awake()
	{
		if (BootLoader.Booted)
		{
			m_Settings = SettingsObject.GetSettings<TransformChangerSettings>();

			m_MaterialBlock = new MaterialPropertyBlock();

			m_Avatar = GetComponentInParent<Avatar>();
			m_BlownAvatar = m_Avatar.m_Eye.GetComponent<BlownByTheWind>();

			StartCoroutine(BubbleTransformChanger_UpdateTracking());
			StartCoroutine(BubbleTransformChanger_OccasionalBubbleRequeue());
		}
	}

	/// <summary>
	/// Recounted every Update, skipping genus 1000 and above; feeds m_MaxDelayCurve.
	/// </summary>
	int m_TotalBubblesOwned = 0;

	/// <summary>
	/// Ownership flips counted by Update and zeroed by the tracking coroutine about every two
	/// seconds.
	/// </summary>
	int m_TrackingAbsorbed = 0;

	int m_TrackingDropped = 0;

	/// <summary>
	/// Loops while the avatar exists, waiting 1.9 to 2.1 seconds between resets.
	/// </summary>
	IEnumerator BubbleTransformChanger_UpdateTracking()
	{
		var interval = 2f;

		while (m_Avatar != null)
		{
			if (m_TrackingAbsorbed > 0 || m_TrackingDropped > 0)
			{
				m_TrackingAbsorbed = 0;
				m_TrackingDropped = 0;
			}

			yield return YieldUtils.Seconds(interval + UnityEngine.Random.Range(-0.1f, 0.1f));
		}
	}

	/// <summary>
	/// Moves the light colour a lerp fraction toward the target and treats it as reached within a
	/// Vector4 distance of 0.01; returns whether it moved.
	/// </summary>
	bool UpdateLightColour(Light light, Vector4 targetColor, float lerp)
	{
		var modified = false;

		var currentColor = light.color;
		var currentVector = new Vector4(currentColor.r, currentColor.g, currentColor.b, currentColor.a);

		if (Vector4.Distance(currentVector, targetColor) > 0.01f)
		{
			light.color = Color.Lerp(light.color, targetColor, lerp);
			modified = true;
		}

		return modified;
	}

	/// <summary>
	/// Applies value changes to each body renderer through m_MaterialBlock, writing the block back
	/// only to renderers that MaterialChanger reports as changed; returns true if any changed. The
	/// eye and colour variants below follow the same pattern, with eye renderers held in an array.
	/// </summary>
	bool UpdateBodyValues(List<MaterialChanger.SetupValue> values, float lerp)
	{
		var bodyRends = m_Avatar.m_BodyRenderers;
		var modified = false;

		if (bodyRends != null)
		{
			for (int i = 0, ic = bodyRends.Count; i < ic; ++i)
			{
				var rend = bodyRends[i];
				rend.GetPropertyBlock(m_MaterialBlock);
				if (MaterialChanger.ApplyMaterialValueChanges(rend, values, m_MaterialBlock, lerp))
				{
					rend.SetPropertyBlock(m_MaterialBlock);
					modified = true;
				}
			}
		}

		return modified;
	}

	bool UpdateEyeValues(List<MaterialChanger.SetupValue> values, float lerp)
	{
		var eyeRends = m_Avatar.m_EyeRenderers;
		var modified = false;

		if (eyeRends != null)
		{
			for (int i = 0, ic = eyeRends.Length; i < ic; ++i)
			{
				var rend = eyeRends[i];
				rend.GetPropertyBlock(m_MaterialBlock);
				if (MaterialChanger.ApplyMaterialValueChanges(rend, values, m_MaterialBlock, lerp))
				{
					rend.SetPropertyBlock(m_MaterialBlock);
					modified = true;
				}
			}
		}

		return modified;
	}

	bool UpdateBodyColours(List<MaterialChanger.SetupColour> colours, float lerp)
	{
		var bodyRends = m_Avatar.m_BodyRenderers;
		var modified = false;

		if (bodyRends != null)
		{
			for (int i = 0, ic = bodyRends.Count; i < ic; ++i)
			{
				var rend = bodyRends[i];
				rend.GetPropertyBlock(m_MaterialBlock);
				if (MaterialChanger.ApplyMaterialColourChanges(rend, colours, m_MaterialBlock, lerp))
				{
					rend.SetPropertyBlock(m_MaterialBlock);
					modified = true;
				}
			}
		}

		return modified;
	}

	bool UpdateEyeColours(List<MaterialChanger.SetupColour> colours, float lerp)
	{
		var eyeRends = m_Avatar.m_EyeRenderers;
		var modified = false;

		if (eyeRends != null)
		{
			for (int i = 0, ic = eyeRends.Length; i < ic; ++i)
			{
				var rend = eyeRends[i];
				rend.GetPropertyBlock(m_MaterialBlock);
				if (MaterialChanger.ApplyMaterialColourChanges(rend, colours, m_MaterialBlock, lerp))
				{
					rend.SetPropertyBlock(m_MaterialBlock);
					modified = true;
				}
			}
		}

		return modified;
	}

	/// <summary>
	/// Single-renderer form, used by ProcessQueue for a bubble's own material.
	/// </summary>
	bool UpdateChangerColours(Renderer renderer, List<MaterialChanger.SetupColour> colours, float lerp)
	{
		var modified = false;

		renderer.GetPropertyBlock(m_MaterialBlock);
		if (MaterialChanger.ApplyMaterialColourChanges(renderer, colours, m_MaterialBlock, lerp))
		{
			renderer.SetPropertyBlock(m_MaterialBlock);
			modified = true;
		}

		return modified;
	}

	bool UpdateChangerValues(Renderer renderer, List<MaterialChanger.SetupValue> values, float lerp)
	{
		var modified = false;

		renderer.GetPropertyBlock(m_MaterialBlock);
		if (MaterialChanger.ApplyMaterialValueChanges(renderer, values, m_MaterialBlock, lerp))
		{
			renderer.SetPropertyBlock(m_MaterialBlock);
			modified = true;
		}

		return modified;
	}

	/// <summary>
	/// Lerps toward the target scale and stops within 0.01. The current size comes from
	/// m_UnmodifiedScale when a Bubble is given, otherwise from the object's x scale. Example: 1.0
	/// toward 2.0 at lerp 0.08 gives 1.08.
	/// </summary>
	bool UpdateBubbleScale(Bubble bubble, GameObject gameObject, float scale, float lerp)
	{
		bool modified = false;

		var currentScale = bubble != null ? bubble.m_UnmodifiedScale : gameObject.transform.localScale.x;

		if (Mathf.Abs(currentScale - scale) > 0.01f)
		{
			var newScale = Mathf.Lerp(currentScale, scale, lerp);

			if (bubble)
			{
				bubble.UpdateScale(newScale);
			}
			else
			{
				gameObject.transform.localScale = new Vector3(newScale, newScale, newScale);
			}

			modified = true;
		}

		return modified;
	}



	bool UpdateEyeScale(Avatar avatar, float scale, float lerp)
	{
		bool modified = false;

		var eyegameObject = avatar.m_Eye;

		float currentScale = eyegameObject.transform.localScale.x;
		float toScaleBy = scale - currentScale;

		float localYOffset = 0.0f;

		if (Mathf.Abs(toScaleBy) > 0.01f)
		{
			var newScale = Mathf.Lerp(currentScale, scale, lerp);

			// Shift in local y if we are scaling up to raise
			// the eye off the ground
			if (newScale > currentScale)
			{
				var pos = eyegameObject.transform.localPosition;
                // Raises the eye by its growth times the collider radius: growing from 1.0 to 1.08
                // with radius 0.5 lifts it 0.04. Shrinking does not lower it.
                localYOffset = (newScale - currentScale) * avatar.SphereCollider.radius;
				eyegameObject.transform.localPosition = new Vector3(pos.x, pos.y + localYOffset, pos.z);
			}
			eyegameObject.transform.localScale = new Vector3(newScale, newScale, newScale);

			modified = true;
		}

		return modified;
	}

	/// <summary>
	/// Lerps the owned wind strength and rescales m_WindStrength by its previous ratio to it.
	/// Example: owned 2 with strength 3 gives ratio 1.5; moving owned halfway to 4 gives 3, so
	/// strength becomes 4.5.
	/// </summary>
	bool UpdateBubbleWind(Bubble bubble, float wind, float lerp)
	{
		var currentWind = bubble.m_OwnedWindStrength;
		var multi = bubble.m_WindStrength / bubble.m_OwnedWindStrength;

		if (Mathf.Abs(currentWind - wind) > 0.01f)
		{
			bubble.m_OwnedWindStrength = Mathf.Lerp(currentWind, wind, lerp);
			bubble.m_WindStrength = bubble.m_OwnedWindStrength * multi;
			return true;
		}

		return false;
	}

	/// <summary>
	/// The target is world gravity times value; the squared-distance test of 0.0001 equals a
	/// distance of 0.01.
	/// </summary>
	bool UpdateBubbleGravity(Bubble bubble, float value, float lerp)
	{
		var toGrav = Physics.gravity * value;
		if (VectorUtils.DistanceSq(bubble.m_Gravity, toGrav) > 0.0001f)
		{
			bubble.m_Gravity = Vector3.Lerp(bubble.m_Gravity, toGrav, lerp);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Stops once mass is within 0.01 of the target.
	/// </summary>
	bool UpdateBubbleMass(Bubble bubble, float value, float lerp)
	{
		if (Mathf.Abs(bubble.m_Mass - value) > 0.01f)
		{
			bubble.m_Mass = Mathf.Lerp(bubble.m_Mass, value, lerp);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Dropping the cached mapping after an inspector edit makes RequeueOwned skip until Update
	/// looks it up again.
	/// </summary>
	void OnValidate()
	{
		m_CurrentMapping = null;
	}

	/// <summary>
	/// Linear search that matches the prefab by reference; falls back to the settings' default
	/// mapping.
	/// </summary>
	TransformChangerMapping GetMapping(GameObject transformPrefab)
	{
		for (int i = 0, ic = m_Settings.m_TransformMappings.Count; i < ic; ++i)
		{
			var mapping = m_Settings.m_TransformMappings[i];

			if (transformPrefab == mapping.m_Transform)
			{
				return mapping;
			}
		}

		return m_Settings.m_DefaultMapping;
	}

	/// <summary>
	/// Pending changes for one bubble. A null renderer, or a zero scale, wind, gravity or mass,
	/// means nothing is pending for that property; ProcessQueue clears each one as it reaches its
	/// target.
	/// </summary>
	class ChangerSet
	{
		public Bubble bub;
		public Renderer renderer = null;
		public List<MaterialChanger.SetupColour> colours = null;
		public List<MaterialChanger.SetupValue> values = null;
		public float scale = 0.0f;
		public float wind = 0.0f;
		public float gravity = 0.0f;
		public float mass = 0.0f;
		public float lerpMul = 1.0f;
	}

	/// <summary>
	/// Pool of finished sets, static so every instance shares it; ProcessQueue pushes sets and
	/// AddBubbleToQueue pops them.
	/// </summary>
	static Stack<ChangerSet> s_ChangerStack = new Stack<ChangerSet>();

	/// <summary>
	/// Double buffer: ProcessQueue swaps the two, iterates the old one and writes surviving sets
	/// into the new one, so the dictionary being enumerated is never modified.
	/// </summary>
	Dictionary<Bubble, ChangerSet> m_QueueOld = new Dictionary<Bubble, ChangerSet>();
	Dictionary<Bubble, ChangerSet> m_Queue = new Dictionary<Bubble, ChangerSet>();

	bool ProcessQueue(float lerpValue)
	{
		var modified = false;

		// With no override running and nothing queued, any leftover override cap is dropped.
		if (m_OverrideStart == 0 && m_Queue.Count == 0)
		{
			m_OverrideChangesPF = 0;
		}

		var totalChanges = m_OverrideChangesPF == 0 ? m_MaxChangesPerFrame : m_OverrideChangesPF;

		// Swap the queues
		var tempQueue = m_QueueOld;
		m_QueueOld = m_Queue;
		m_Queue = tempQueue;

		// To fix up issues that arise from modifying a collection while looping over it
		// we make sure to clear and modifications done on the new queue *not* the old one
		// which is being looped over

		var processedCount = 0;

		foreach (var keypairs in m_QueueOld)
		{
			var set = keypairs.Value;

			if (processedCount < totalChanges)
			{
				// HACK: Hack, hack. m_ChangeTime does not currently get reset if you
				// actually change the transform changer you are using while next to a bubble
				if (set.bub.m_ChangeTime < Time.time || m_OverrideStart > 0)
				{
					// lerpMul speeds up or slows down material, wind, gravity and mass changes;
					// scale below uses the plain lerpValue.
					var scaledLerp = lerpValue * set.lerpMul;
					var anyModifications = false;

					// Counts every set attempted, including ones that finish this frame.
					++processedCount;

					if (set.renderer != null)
					{
						// Material changes apply only to genus 0 bubbles. For other genera, or
						// once nothing changed, the renderer is cleared so later passes skip
						// material work.
						if (set.bub.m_Genus == 0)
						{
							anyModifications |= UpdateChangerColours(set.renderer, set.colours, scaledLerp);
							anyModifications |= UpdateChangerValues(set.renderer, set.values, scaledLerp);
						}

						if (!anyModifications)
						{
							set.renderer = null;
						}
					}

					if (set.scale > 0.0f)
					{
						if (UpdateBubbleScale(set.bub, set.bub.gameObject, set.scale, lerpValue))
						{
							anyModifications = true;
						}
						else
						{
							set.scale = 0.0f;
						}
					}

					if (set.wind > 0.0f)
					{
						if (UpdateBubbleWind(set.bub, set.wind, scaledLerp))
						{
							anyModifications = true;
						}
						else
						{
							set.wind = 0.0f;
						}
					}

					if (set.gravity > 0.0f)
					{
						if (UpdateBubbleGravity(set.bub, set.gravity, scaledLerp))
						{
							anyModifications = true;
						}
						else
						{
							set.gravity = 0.0f;
						}
					}

					if (set.mass > 0.0f)
					{
						if (UpdateBubbleMass(set.bub, set.mass, scaledLerp))
						{
							anyModifications = true;
						}
						else
						{
							set.mass = 0.0f;
						}
					}

					// A set reaches the pool only after every property has finished or was never
					// set, which is why AddBubbleToQueue does not reset scale, wind, gravity or
					// mass.
					if (anyModifications)
					{
						m_Queue[set.bub] = set;
					}
					else
					{
						s_ChangerStack.Push (set);
					}
				}
				else
				{
					// Keep it around
					m_Queue[set.bub] = set;
				}
			}
			else
			{
				// Sets beyond this frame's cap carry over unchanged.
				m_Queue[set.bub] = set;
			}
		}

		// Emptied now so it is ready to be the write target after the next swap.
		m_QueueOld.Clear();

		return modified;
	}

	/// <summary>
	/// Returns the bubble's existing set, so repeated queueing merges into one entry, or else a
	/// pooled or new set. Bubbles of genus 1000 and above are never queued and get null.
	/// </summary>
	ChangerSet AddBubbleToQueue(Bubble bub)
	{
		if (bub.m_Genus >= 1000)
		{
			return null;
		}

		ChangerSet set = null;
		if (!m_Queue.TryGetValue(bub, out set))
		{
			if (s_ChangerStack.Count > 0)
			{
				set = s_ChangerStack.Pop();
			}
			else
			{	
				set = new ChangerSet();
			}
			set.colours = null;
			set.renderer = null;
			set.values = null;
			set.lerpMul = 1.0f;

			set.bub = bub;

			m_Queue[bub] = set;
		}

		return set;
	}

	public enum OwnershipCheck
	{
		DontCare,
		Owned,
		Loose
	}

	/// <summary>
	/// Queues the listed bubbles toward the prefab's mapping at lerpMul 1.
	/// </summary>
	public void QueueBubbleChanges(GameObject transformPrefab, List<Bubble> bubbles, OwnershipCheck check)
	{
		var change = GetMapping(transformPrefab);
		if (change != null)
		{
			QueueBubbleChanges(change.m_BubColours, change.m_BubValues, check, bubbles,
							   change.m_Scale, change.m_BubbleGravity, change.m_BubbleWind, change.m_BubbleMass);
		}
	}

	/// <summary>
	/// Applies a mapping's bubble targets to every managed bubble that passes the ownership check.
	/// </summary>
	public void QueueBubbleChanges(TransformChangerMapping mapping, OwnershipCheck check, float lerpMul)
	{
		QueueBubbleChanges(mapping.m_BubColours, mapping.m_BubValues, check, lerpMul, mapping.m_Scale, mapping.m_BubbleGravity, mapping.m_BubbleWind, mapping.m_BubbleMass);
	}

	/// <summary>
	/// Any other enum value fails the check.
	/// </summary>
	bool IsOwnershipCheckOK(bool own, OwnershipCheck check)
	{
		switch (check)
		{
		case OwnershipCheck.DontCare:
			return true;
		case OwnershipCheck.Owned:
			return own == true;
		case OwnershipCheck.Loose:
			return own == false;
		}

		return false;
	}

	/// <summary>
	/// Walks BubbleManager.Bubbles, whose entries wrap the Bubble in m_Bubble; a null list queues
	/// nothing.
	/// </summary>
	public void QueueBubbleChanges(List<MaterialChanger.SetupColour> colours, List<MaterialChanger.SetupValue> values, OwnershipCheck ownership, float lerpMul,
								   float scale = 0.0f, float gravity = 0.0f, float wind = 0.0f, float mass = 0)
	{
		var bubbles = BubbleManager.Bubbles;

		var count = bubbles != null ? bubbles.Count : 0;
		for (int i = 0; i < count; ++i)
		{
			var bub = bubbles[i].m_Bubble;

			if (IsOwnershipCheckOK(bub.m_Owned, ownership))
			{
				QueueBubbleChanges(colours, values, lerpMul, bub, scale, gravity, wind, mass);
			}
		}
	}

	public void QueueBubbleChanges(List<MaterialChanger.SetupColour> colours, List<MaterialChanger.SetupValue> values, OwnershipCheck ownership, List<Bubble> bubbles,
								   float scale = 0.0f, float gravity = 0.0f, float wind = 0.0f, float mass = 0)
	{
		var count = bubbles != null ? bubbles.Count : 0;
		for (int i = 0; i < count; ++i)
		{
			var bub = bubbles[i];

			if (IsOwnershipCheckOK(bub.m_Owned, ownership))
			{
				QueueBubbleChanges(colours, values, 1.0f, bub, scale, gravity, wind, mass);
			}
		}
	}

	/// <summary>
	/// Colours, values and lerpMul always overwrite the set, but scale, mass, wind and gravity
	/// overwrite it only when positive, so a zero argument keeps a target already pending.
	/// Resetting m_ChangeTime to 0 lets ProcessQueue apply the set on its next pass.
	/// </summary>
	public void QueueBubbleChanges(List<MaterialChanger.SetupColour> colours, List<MaterialChanger.SetupValue> values, float lerpMul, Bubble bub,
								   float scale = 0.0f, float gravity = 0.0f, float wind = 0.0f, float mass = 0)
	{
		var set = AddBubbleToQueue(bub);

		if (set == null)
		{
			return;
		}

		// Resync time on change
		bub.m_ChangeTime = 0.0f;

		set.colours = colours;
		set.values = values;
		set.lerpMul = lerpMul;

		if (scale > 0.0f) set.scale = scale;
		if (mass > 0.0f) set.mass = mass;
		if (wind > 0.0f) set.wind = wind;
		if (gravity > 0.0f) set.gravity = gravity;

		// Only genus 0 bubbles get material changes, applied to their first renderer.
		if (bub.m_Genus == 0)
		{
			set.renderer = bub.m_Renderers[0];
		}
	}

	/// <summary>
	/// Returns Time.time plus a random delay. With the default curves, 150 owned bubbles and
	/// m_RandomDelayMax 1, maxRand is 0.5, and a roll of 0.5 yields a 0.25 second delay. With no
	/// owned bubbles there is no delay.
	/// </summary>
	float GetRandomChangeTime()
	{
		var randomDelay = 0.0f;

		if (m_RandomDelayMax > 0.01f)
		{
			var maxRand = m_MaxDelayCurve.Evaluate(m_TotalBubblesOwned) * m_RandomDelayMax;

			if (maxRand > 0.01f)
			{
				randomDelay = m_PopCurve.Evaluate(UnityEngine.Random.Range(0, 1.0f)) * maxRand;
			}
		}

		return Time.time + randomDelay;
	}

	/// <summary>
	/// Requeues owned bubbles toward the current mapping. While an override lasts, its colours and
	/// values replace the mapping's; once it has expired, the override ends and m_OverrideLerpMul
	/// is used for the return.
	/// </summary>
	void RequeueOwned()
	{
		if (m_CurrentMapping != null)
		{
			var colours = m_CurrentMapping.m_BubColours;
			var values = m_CurrentMapping.m_BubValues;

			var mul = 1.0f;

			if (m_OverrideStart > 0)
			{
				var timePassed = Time.time - m_OverrideStart;

				if (timePassed > m_OverrideDuration)
				{
					m_OverrideStart = 0;

					mul = m_OverrideLerpMul;
				}
				else
				{
					colours = m_OverridenColours;
					values = m_OverridenValues;
				}
			}

			QueueBubbleChanges(colours, values, OwnershipCheck.Owned, mul, m_CurrentMapping.m_Scale, m_CurrentMapping.m_BubbleGravity, m_CurrentMapping.m_BubbleWind, m_CurrentMapping.m_BubbleMass);
		}
	}

	/// <summary>
	/// Each pass resets m_ChangeTime of owned bubbles to 0 through QueueBubbleChanges.
	/// </summary>
	IEnumerator BubbleTransformChanger_OccasionalBubbleRequeue()
	{
		// This is a backup and should not be required - specifically it picks
		// up on bubbles that are changing TransformChangerMapping

		while (true)
		{
			RequeueOwned();

			yield return YieldUtils.Seconds(0.4f,0.6f);
		}
	}

	void Update()
	{

		// Null when Awake skipped setup.
		if (m_Avatar == null)
		{
			return;
		}

		m_DroppedEvents = 0;
		m_ReverseDroppedEvents = 0;

		// Looked up every frame; without a TransformManager or an active prefab, no change
		// happens.
		var transformManager = m_Avatar.GetComponentInParent<TransformManager>();
		if(transformManager == null)
		{
			return;
		}

		var transformPrefab = transformManager.ActiveTransformPrefab;

		if (transformPrefab == null)
		{
			return;
		}

		m_CurrentMapping = GetMapping(transformPrefab);

		// A mapping value of zero or less leaves the matching eye property unchanged further down.
		var eyeScale = m_CurrentMapping.m_Scale * m_EyeScaleMultiplier;

		var eyeWind = m_CurrentMapping.m_EyeWind;

		var floatiness = m_CurrentMapping.m_EyeFloatiness;

		var eyeMass = m_CurrentMapping.m_EyeMass;

		var colsEye = m_CurrentMapping.m_EyeColours;
		var changesEye = m_CurrentMapping.m_EyeValues;

		// Body
		var colsBody = m_Settings.m_DefaultBodyColours;
		var changesBody = m_Settings.m_DefaultBodyValues;

		// Override
		if (m_OverrideStart > 0)
		{
			colsEye = m_OverridenColours;
			changesEye = m_OverridenValues;

			colsBody = m_OverridenBodyColours;
			changesBody = m_OverridenBodyValues;
		}

		// Per-frame local counters; reverseDroppedEvents counts only signals actually sent.
		var orphanAbsorbEvents = 0;
		var reverseDroppedEvents = 0;
		var changedEvents = 0;

		var lerp = m_ChangeSpeed * Time.deltaTime;

		var bubbles = BubbleManager.Bubbles;

		var count = bubbles != null ? bubbles.Count : 0;

        // Compute m_totalBubblesOwned
        m_TotalBubblesOwned = 0;
        for (int i=0; i<count; ++i)
        {
            var bub = bubbles[i].m_Bubble;

            if (bub.m_Genus >= 1000)
            {
                continue;
            }

            if (bubbles[i].m_Bubble.m_Owned)
            {
                m_TotalBubblesOwned++;
            }
        }

        // Loop through all the bubbles we have (including loose ones) to look for changes
		for (int i = 0; i < count; ++i)
		{
			var bub = bubbles[i].m_Bubble;

			if (bub.m_Genus >= 1000)
			{
				continue;
			}

			// m_ChangeOwned holds the ownership last seen here, so each flip is handled once and
			// then recorded below.
			if (bub.m_Owned != bub.m_ChangeOwned)
			{
				if (bub.m_Owned)
				{
					m_TrackingAbsorbed++;
				}
				else
				{
					m_TrackingDropped++;
				}

				// Work out next change time based on whether we now own it,
				// we no longer own it, or it is loose

				if (bub.m_Owned == true)
				{
					// Seconds since the bubble was dropped. m_orphanDropTime is 0 for a bubble
					// never dropped or already absorbed as an orphan, which makes this equal
					// Time.time. Example: dropped at 10.0 and re-owned at 10.6 gives 0.6, a
					// reverse drop; re-owned at 25.0 gives 15, an orphan absorb.
					var timeOrphaned = Time.time - bub.m_orphanDropTime;

					if ((bub.m_orphan || timeOrphaned > _timeToOrphan) && timeOrphaned > 1.0f)
					{
						++orphanAbsorbEvents;

						bub.m_orphan = false;
						bub.m_orphanDropTime = 0.0f;
					}
					else if (timeOrphaned > _timeToReverse)
					{
						// The post-increment compares the count from before this bubble, so at
						// most m_MaxEventsPerFrame signals go out.
						if (m_ReverseDroppedEvents++ < m_MaxEventsPerFrame)
						{
							m_ReverseDropped.Signal();
							++reverseDroppedEvents;
						}
					}

					// If were converting from a loose to a owned then we want
					// to wait a while before choosing to converting (so that it
					// doesn't affect the count)

					bub.m_ChangeTime = GetRandomChangeTime();
				}
				else
				{
					// It happens to the best of us
					if (BubbleManager.HasAttractorsTime < m_DropCheckTime)
					{
						if (m_DroppedEvents++ < m_MaxEventsPerFrame)
						{
							m_Dropped.Signal();
						}
					}
					// Parking m_ChangeTime at float.MaxValue keeps ProcessQueue from applying this
					// bubble's set until it is requeued or an override runs.
					bub.m_orphanDropTime = Time.time;

					bub.m_ChangeTime = float.MaxValue;

				}
				bub.m_ChangeOwned = bub.m_Owned;
			}
		}

        var currTime = Time.time;
        bool playOrphanSignal = (currTime - _timeLastClusterAudio) > _clusterAudioTime;

		// More than the cap plays a capped burst only if 0.3 seconds have passed since the last
		// one, otherwise none. At or below the cap, all play without touching the timer. Example:
		// 8 absorbs, cap 5 and the last burst 1 second ago gives 5 signals.
		if (orphanAbsorbEvents > m_MaxEventsPerFrame && playOrphanSignal)
		{
			orphanAbsorbEvents = (int) m_MaxEventsPerFrame;
            _timeLastClusterAudio = currTime;
		}
        else if (orphanAbsorbEvents > m_MaxEventsPerFrame && !playOrphanSignal)
        {
            orphanAbsorbEvents = 0;
        }

		for (int i = 0; i < orphanAbsorbEvents; ++i)
		{
			m_OrphanAbsorb.Signal();
		}

		// Signalled at most once per frame, and only while the avatar is attracting.
		if (orphanAbsorbEvents > 0 || reverseDroppedEvents > 0)
		{
			if (m_Avatar.State.Check(AvatarStateFlag.Attracting))
			{
				m_AbsorbOnAttract.Signal();
			}
		}

		// Queued bubble work runs before the eye and body updates, each using m_MaterialBlock in
		// turn.
		ProcessQueue(lerp);
		UpdateEyeColours(colsEye, lerp);
		UpdateEyeValues(changesEye, lerp);
		UpdateBodyColours(colsBody, lerp);
		UpdateBodyValues(changesBody, lerp);

		// Scale separately

		if (m_CurrentMapping.m_LightColour != Color.black)
		{
			UpdateLightColour(m_Avatar.m_Light, m_CurrentMapping.m_LightColour, lerp);
		}

		if (eyeScale > 0.0f)
		{
			UpdateEyeScale(m_Avatar, eyeScale, lerp);
		}

		if (m_BlownAvatar != null && eyeWind > 0)
		{
			m_BlownAvatar.m_WindStrength = Mathf.Lerp(m_BlownAvatar.m_WindStrength, eyeWind, lerp);
		}

		if (floatiness > 0)
		{
			m_Avatar.m_Floatiness = Mathf.Lerp(m_Avatar.m_Floatiness, floatiness, lerp);
		}

		if (eyeMass > 0)
		{
			// Looked up every frame; an eye without a Rigidbody keeps its mass.
			var body = m_Avatar.m_Eye.GetComponent<Rigidbody>();
			if (body)
			{
				body.mass = Mathf.Lerp(body.mass, eyeMass, lerp);
			}
		}


		// Any m_SizeStateValue other than Normal, ignoring case, counts as small. MusicSync is
		// told only when this flips between small and normal, so moving between two non-Normal
		// values sends nothing.
		if (Singleton<MusicSync>.Exists &&
			string.IsNullOrEmpty(this.m_CurrentMapping.m_SizeStateValue) == false)
		{
			var isSmall = this.m_CurrentMapping.m_SizeStateValue.Equals("Normal", StringComparison.InvariantCultureIgnoreCase) == false;
			if ((isSmall == true && this.m_minisize == false)
				||
				(isSmall == false && this.m_minisize == true))
			{
				this.m_minisize = isSmall;
				Singleton<MusicSync>.Instance.SetState("Size", this.m_CurrentMapping.m_SizeStateValue, true);
			}
		}
	}
}
