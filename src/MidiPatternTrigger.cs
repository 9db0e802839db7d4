/*
 * Chooses which music pulse responders react for a MIDI pattern. Candidates are responders whose
 * ObjectName is in m_ResponderTypes, that are visible unless m_IgnoreVisibility is set, and that
 * lie within m_MaxDistance of this object. UpdateCandidates rebuilds the candidate lists and, when
 * the pulse state's Wwise unlock flips, claims or unclaims claimable objects under every responder
 * of those types. It runs on demand from GetResponders and once a second from the coroutine
 * started by StartUpdateCandidates. GetResponders then returns one candidate, a capped number of
 * them, or all of them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MidiPatternTrigger : MusicSyncMonoBehaviour
{
	/// <summary>
	/// Per-note record of responders; SetData clears both lists so a record popped from
	/// m_StackOfNotes starts empty.
	/// </summary>
	private class PlayingNote
	{
		public Discord.MidiNoteData m_Data;

		public List<MusicPulseResponder> m_Responders = new List<MusicPulseResponder>();

		public List<MusicPulseResponder> m_PreResponders = new List<MusicPulseResponder>();

		public void SetData(Discord.MidiNoteData data)
		{
			m_Data = data;
			m_PreResponders.Clear();
			m_Responders.Clear();
		}
	}

	public enum ResponderType
	{
		Random,
		Closest
	}

	public ResponderType m_ResponderPick;

	public bool m_dynamicResponderTypes;

	public string m_instrument = string.Empty;

	public Discord.StringIndexedSet m_ResponderTypes = new Discord.StringIndexedSet();

	public bool m_TriggerPositionalAudio;

	public bool m_UsePulses = true;

	public float m_MaxDistance = 20f;

	public bool m_IgnoreVisibility;

	public string m_MidiPattern = string.Empty;

	public string m_PulseState = string.Empty;

	public bool m_SinglePick = true;

	public int m_MaximumCandidates = 4;

	/// <summary>
	/// Last unlock state applied through ClaimUnlockedLayerObjects; it starts false, so the first
	/// unlocked update claims.
	/// </summary>
	private bool m_IsOn;

	private List<PlayingNote> m_PlayingNotes = new List<PlayingNote>();

	/// <summary>
	/// Pool of released records that GetOrAddPlayingNote reuses before allocating a new one.
	/// </summary>
	private Stack<PlayingNote> m_StackOfNotes = new Stack<PlayingNote>();

	/// <summary>
	/// GetCandidates fills both lists with the same responders; GetResponders selects only from
	/// m_PreCandidates.
	/// </summary>
	private List<MusicPulseResponder> m_PreCandidates = new List<MusicPulseResponder>();

	private List<MusicPulseResponder> m_Candidates = new List<MusicPulseResponder>();

	private Coroutine m_UpdateRoutine;

	/// <summary>
	/// True when any tracked note still has at least one responder of either kind; an empty
	/// m_PlayingNotes gives false.
	/// </summary>
	public bool IsPlayingNotes()
	{
		for (int i = 0; i < m_PlayingNotes.Count; i++)
		{
			if (m_PlayingNotes[i].m_PreResponders.Count > 0 || m_PlayingNotes[i].m_Responders.Count > 0)
			{
				return true;
			}
		}
		return false;
	}

	private void Start()
	{
		// Registration with MusicSync happens only once the boot loader has finished.
		if (Discord.BootLoader.Booted)
		{
			Discord.Singleton<MusicSync>.Instance.RegisterMidiPatternTrigger(this);
		}
	}

	public void AddResponderType(string type)
	{
		if (!m_ResponderTypes.Contains(type))
		{
			m_ResponderTypes.Add(type);
		}
	}

	public void RemoveResponderType(string type)
	{
		if (m_ResponderTypes.Contains(type))
		{
			// Cleared so responders of the removed type are not kept as candidates until the next
			// rebuild.
			m_Candidates.Clear();
			m_PreCandidates.Clear();
			m_ResponderTypes.Remove(type);
		}
	}

	public void StartUpdateCandidates()
	{
		// The handle is stored so StopUpdateCandidates can stop it; a second call replaces the
		// stored handle.
		m_UpdateRoutine = StartCoroutine(MidiPatternTrigger_OccasionalUpdate());
	}

	public void StopUpdateCandidates()
	{
		if (m_UpdateRoutine != null)
		{
			StopCoroutine(m_UpdateRoutine);
			m_UpdateRoutine = null;
		}
	}

	/// <summary>
	/// Appends, without clearing first, matching responders from every active pulse source: the
	/// true query feeds m_PreCandidates and the false query feeds m_Candidates. One temp list is
	/// reused for both queries and every source.
	/// </summary>
	private void GetPulseCandidates()
	{
		List<MusicPulseSource> activePulses = MusicPulseSource.ActivePulses;
		int count = activePulses.Count;
		List<MusicPulseResponder> list = Discord.TempObjects.Get<List<MusicPulseResponder>>();
		for (int i = 0; i < count; i++)
		{
			MusicPulseSource musicPulseSource = activePulses[i];
			musicPulseSource.GetCurrentResponders(ref list, true);
			int count2 = list.Count;
			for (int j = 0; j < count2; j++)
			{
				MusicPulseResponder musicPulseResponder = list[j];
				if (m_ResponderTypes.Contains(musicPulseResponder.ObjectName) && (m_IgnoreVisibility || musicPulseResponder.Visible))
				{
					m_PreCandidates.Add(musicPulseResponder);
				}
			}
			musicPulseSource.GetCurrentResponders(ref list, false);
			count2 = list.Count;
			for (int k = 0; k < count2; k++)
			{
				MusicPulseResponder musicPulseResponder2 = list[k];
				if (m_ResponderTypes.Contains(musicPulseResponder2.ObjectName) && (m_IgnoreVisibility || musicPulseResponder2.Visible))
				{
					m_Candidates.Add(musicPulseResponder2);
				}
			}
		}
		list.Clear();
		Discord.TempObjects.Release(list);
	}

	/// <summary>
	/// Collects responders of each listed type within radiusMax of position, then replaces both
	/// candidate lists with the non-null ones that pass the visibility rule.
	/// </summary>
	private void GetCandidates(Vector3 position, float radiusMin, float radiusMax)
	{
		List<MusicPulseResponder> list = Discord.TempObjects.Get<List<MusicPulseResponder>>();
		List<MusicPulseResponder> typeResponders = Discord.TempObjects.Get<List<MusicPulseResponder>>();
		int count = m_ResponderTypes.Count;
		for (int i = 0; i < count; i++)
		{
			MusicPulseResponder.GetResponders(m_ResponderTypes[i], position, radiusMax, ref typeResponders);
			list.AddRange(typeResponders);
		}
		typeResponders.Clear();
		Discord.TempObjects.Release(typeResponders);
		m_Candidates.Clear();
		m_PreCandidates.Clear();
		int count2 = list.Count;
		for (int j = 0; j < count2; j++)
		{
			MusicPulseResponder musicPulseResponder = list[j];
			// Unity's overloaded != also treats destroyed components as null, so those are
			// skipped.
			if (!(musicPulseResponder != null))
			{
				continue;
			}
			bool eligible = false;
			if (m_IgnoreVisibility || musicPulseResponder.Visible)
			{
				eligible = true;
			}
			if (eligible)
			{
				m_Candidates.Add(musicPulseResponder);
				m_PreCandidates.Add(musicPulseResponder);
			}
		}
		list.Clear();
		Discord.TempObjects.Release(list);
	}

	/// <summary>
	/// Walks all responders of each listed type, whatever their distance or visibility, and claims
	/// or unclaims each ClaimableObject on them or their children, with this GameObject as
	/// claimant.
	/// </summary>
	private void ClaimUnlockedLayerObjects(bool claim)
	{
		List<MusicPulseResponder> list = Discord.TempObjects.Get<List<MusicPulseResponder>>();
		List<ClaimableObject> claimables = Discord.TempObjects.Get<List<ClaimableObject>>();
		int count = m_ResponderTypes.Count;
		for (int i = 0; i < count; i++)
		{
			MusicPulseResponder.GetAllResponders(m_ResponderTypes[i], ref list);
			for (int j = 0; j < list.Count; j++)
			{
				// Unity fills claimables afresh for each responder, including components on the
				// responder's own object.
				list[j].GetComponentsInChildren(claimables);
				int count2 = claimables.Count;
				for (int k = 0; k < count2; k++)
				{
					if (claim)
					{
						claimables[k].Claim(base.gameObject, false);
					}
					else
					{
						claimables[k].Unclaim(base.gameObject, false);
					}
				}
			}
		}
		list.Clear();
		Discord.TempObjects.Release(list);
		claimables.Clear();
		Discord.TempObjects.Release(claimables);
	}

	private void UpdateCandidates(MusicSync musicSync)
	{
		// A missing MusicSync counts as locked, so an earlier claim is released.
		bool unlocked = musicSync != null && musicSync.WwiseStateUnlocked(m_PulseState);
		// Claims change only on a transition: false to true claims once, and repeated true calls
		// do nothing.
		if (unlocked != m_IsOn)
		{
			ClaimUnlockedLayerObjects(unlocked);
			m_IsOn = unlocked;
		}
		GetCandidates(base.transform.position, 0f, m_MaxDistance);
	}

	/// <summary>
	/// The int overload of Random.Range excludes its max, giving an index in [0, count); an empty
	/// list gives -1.
	/// </summary>
	private int GetRandomCandidate(ref List<MusicPulseResponder> candidates)
	{
		int count = candidates.Count;
		if (count > 0)
		{
			return Random.Range(0, count);
		}
		return -1;
	}

	/// <summary>
	/// Squared distances avoid square roots; the strict &lt; keeps the earliest index on a tie, and
	/// an empty list gives -1.
	/// </summary>
	private int GetClosestCandidate(ref List<MusicPulseResponder> candidates)
	{
		int count = candidates.Count;
		if (count > 0)
		{
			int result = -1;
			float closestDistSq = float.MaxValue;
			for (int i = 0; i < count; i++)
			{
				float distSq = Discord.VectorUtils.DistanceSq(base.transform.position, candidates[i].gameObject.transform.position);
				if (distSq < closestDistSq)
				{
					closestDistSq = distSq;
					result = i;
				}
			}
			return result;
		}
		return -1;
	}

	private PlayingNote GetPlayingNote(Discord.MidiNoteData data)
	{
		for (int i = 0; i < m_PlayingNotes.Count; i++)
		{
			// Matches by reference identity, so a separate but equal MidiNoteData instance is not
			// found.
			if ((object)m_PlayingNotes[i].m_Data == (object)data)
			{
				return m_PlayingNotes[i];
			}
		}
		return null;
	}

	private PlayingNote GetOrAddPlayingNote(Discord.MidiNoteData data)
	{
		PlayingNote playingNote = GetPlayingNote(data);
		if (playingNote == null)
		{
			if (m_StackOfNotes.Count == 0)
			{
				playingNote = new PlayingNote();
			}
			else
			{
				playingNote = m_StackOfNotes.Pop();
			}
			playingNote.SetData(data);
			m_PlayingNotes.Add(playingNote);
		}
		return playingNote;
	}

	public void GetResponders(MusicSync musicSync, ref List<MusicPulseResponder> candidates)
	{
		// Refreshing first makes the picks reflect current positions and unlock state.
		UpdateCandidates(musicSync);
		candidates.Clear();
		if (m_SinglePick)
		{
			int pick = -1;
			if (m_ResponderPick == ResponderType.Random)
			{
				pick = GetRandomCandidate(ref m_PreCandidates);
			}
			else if (m_ResponderPick == ResponderType.Closest)
			{
				pick = GetClosestCandidate(ref m_PreCandidates);
			}
			if (pick != -1)
			{
				candidates.Add(m_PreCandidates[pick]);
			}
		}
		else if (m_PreCandidates.Count > m_MaximumCandidates)
		{
			// With more candidates than the cap, copy them and draw m_MaximumCandidates times,
			// removing each pick so none repeats. For example, 6 candidates, a cap of 4 and
			// Closest give the 4 nearest in ascending distance. The copy never empties during the
			// loop.
			List<MusicPulseResponder> list = Discord.TempObjects.Get<List<MusicPulseResponder>>();
			list.AddRange(m_PreCandidates);
			for (int i = 0; i < m_MaximumCandidates; i++)
			{
				int pick = -1;
				if (m_ResponderPick == ResponderType.Random)
				{
					pick = GetRandomCandidate(ref list);
				}
				else if (m_ResponderPick == ResponderType.Closest)
				{
					pick = GetClosestCandidate(ref list);
				}
				MusicPulseResponder item = list[pick];
				candidates.Add(item);
				list.RemoveAt(pick);
			}
			list.Clear();
			Discord.TempObjects.Release(list);
		}
		else
		{
			// At or under the cap, every candidate is returned.
			candidates.AddRange(m_PreCandidates);
		}
	}

	public IEnumerator MidiPatternTrigger_OccasionalUpdate()
	{
		MusicSync musicSync = Discord.Singleton<MusicSync>.Instance;
		// The pattern is looked up once: if it is missing the coroutine ends at once, otherwise it
		// refreshes every second until stopped.
		MidiPattern pattern = musicSync.GetMidiPattern(m_MidiPattern);
		while (pattern != null)
		{
			yield return Discord.YieldUtils.Seconds(1f);
			UpdateCandidates(musicSync);
		}
	}
}
