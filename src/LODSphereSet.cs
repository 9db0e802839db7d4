/*
 * Tracks up to 32768 responders as bounding spheres in a Unity CullingGroup and passes their
 * visibility and distance-band changes on to them. Adding a responder appends a sphere and returns
 * a handle with the set index in the top 8 bits and the slot in the low 24. Removal swaps the last
 * slot into the hole and gives the moved responder its new handle. Culling callbacks are only
 * queued: UpdateCamera drains the queue within about a millisecond per call, and ApplyNewIndexes
 * sends newly added responders their first state. OnEnable must run first, since it creates the
 * group and the state nodes.
 */
using Discord;
using UnityEngine;
using System.Diagnostics;
using System.Collections.Generic;

[System.Serializable]
public class LODSphereSet 
{
	const int	c_SphereLimit = 32768;
	
	public class ExpectedState : DListNode<ExpectedState>
	{
		public int				m_Index;
		public bool				m_Visible;
		/// <summary>
		/// Stays at -1 until the first culling event for the slot arrives.
		/// </summary>
		public int				m_DistanceBand = -1;
	};

	public float[]				m_DistanceBands;

	CullingGroup				m_Group;
	/// <summary>
	/// Sized to the limit and handed to the group once. m_Count tells the group how many leading
	/// entries are live.
	/// </summary>
	BoundingSphere[]			m_Spheres = new BoundingSphere[c_SphereLimit];
	ILODResponder[]				m_Responders = new ILODResponder[c_SphereLimit];
	int							m_Count = 0;
	uint						m_SetIndex = 0;
	public float				m_MaxObjectSize = 10000.0f;

	ExpectedState[]				m_ExpectedState = new ExpectedState[c_SphereLimit];
	DList<ExpectedState>		m_StateJobs = new DList<ExpectedState>();

	/// <summary>
	/// Holds slots added since the last ApplyNewIndexes. The working copy lets delivery run over a
	/// snapshot while callbacks add or remove responders.
	/// </summary>
	List<int>					m_NewIndexes = new List<int>();
	List<int>					m_WorkingNewIndexes = new List<int>();

		
	
	public void OnEnable(int setIndex)
	{
		// Falls back to bands at 20, 80 and 130 when fewer than three are configured.
		if (m_DistanceBands == null || m_DistanceBands.Length < 3)
		{
			m_DistanceBands = new float[3];
			m_DistanceBands[0] = 20;
			m_DistanceBands[1] = 80;
			m_DistanceBands[2] = 130;
		}

		for (int i=0; i<c_SphereLimit; i++)
		{
			m_ExpectedState[i] = new ExpectedState();
			m_ExpectedState[i].m_Index = i;
		}

		m_SetIndex = (uint)setIndex;

		m_Group = new CullingGroup ();

		m_Group.SetBoundingSpheres (m_Spheres);
		m_Group.SetBoundingSphereCount (0);
		m_Group.onStateChanged = HandleStateChanged;
		m_Group.SetBoundingDistances(m_DistanceBands);
	}

	public void OnDisable()
	{
		if (m_Group != null)
		{
			m_Group.Dispose ();
			m_Group = null;
		}

		m_Count = 0;
		m_SetIndex = 0;
	}

	public void UpdateCamera( Camera cam )
	{
		m_Group.SetBoundingDistances(m_DistanceBands);

		m_Group.targetCamera = cam;
		m_Group.SetDistanceReferencePoint(cam.transform);

		if (m_StateJobs.Count > 0)
		{
			Stopwatch sw = Stopwatch.StartNew();
			long budgetMicroseconds = 1000;

			// The budget converts 1000 microseconds into stopwatch ticks. For example, a frequency
			// of 10,000,000 gives 10 ticks per microsecond, so 10,000 ticks.
			long budgetTicks = Stopwatch.Frequency / 1000000 * budgetMicroseconds;

			long start = sw.ElapsedTicks;
			long elapsed = start;
			// Elapsed time is read before each job, so at least one job runs and the last one may
			// run past the budget.
			while(elapsed - start < budgetTicks && m_StateJobs.Count > 0)
			{
				elapsed = sw.ElapsedTicks;
				ExpectedState s = m_StateJobs.Root;

				s.Remove();

				if (m_Responders[s.m_Index] != null)
				{
					m_Responders[s.m_Index].OnVisibilityStateChanged(s.m_Visible, s.m_DistanceBand);
				}
			}
		}
	}

	void HandleStateChanged(CullingGroupEvent evt)
	{
		// Only the latest state is stored, and delivery waits for UpdateCamera.
		m_ExpectedState[evt.index].m_DistanceBand = evt.currentDistance;
		m_ExpectedState[evt.index].m_Visible = evt.isVisible; 
		
		// Delay calls...

		m_StateJobs.InsertAtEnd(m_ExpectedState[evt.index]);
	}

	uint CalcHandle (int index)
	{
		// For example, set 2 and slot 5 give 2 << 24 plus 5, which is 33554437.
		return (uint)index + (m_SetIndex << 24);
	}

	int CalcSlot (uint handle)
	{
		return (int)(handle & 0x00ffffff);
	}

	public uint AddResponder(ILODResponder responder)
	{
		if (m_Count < c_SphereLimit)
		{
			m_Spheres[m_Count] = new BoundingSphere(responder.GetPositionAndRadius()); 
			m_Responders[m_Count] = responder;

			uint retHandle = CalcHandle(m_Count);

			m_NewIndexes.Add(m_Count);

			m_Count++;

			m_Group.SetBoundingSpheres (m_Spheres);
			m_Group.SetBoundingSphereCount (m_Count);

			return retHandle;
		}

		// When the set is full, uint.MaxValue is returned. Its slot part, 16777215, exceeds any
		// count, so later remove and update calls ignore it.
		return uint.MaxValue;
	}

	public void RemoveResponder(uint handle)
	{
		int slot = CalcSlot (handle);
		
		if (slot < m_Count && m_Count >= 0 && m_Responders[slot] != null)
		{
			if (m_Count > 1)
			{
				// Swap...

				m_Count--;

				if (slot != m_Count)
				{
					// The last responder and its state node move into the freed slot, and the
					// freed node goes to the old last index. The removed handle carries this set
					// and the freed slot, so it serves as the moved responder's new handle.
					// EraseSwapBack repeats the same move in the group's spheres.
					m_Responders [slot] = m_Responders [m_Count];
					ExpectedState movedState = m_ExpectedState [m_Count];
					m_ExpectedState [m_Count] = m_ExpectedState [slot];
					m_ExpectedState [m_Count].m_Index = m_Count;
					m_ExpectedState [slot] = movedState;
					movedState.m_Index = slot;
					m_Responders [slot].OnIndexChanged (handle);
					m_Group.EraseSwapBack (slot);
				}
				else
				{
					m_Group.EraseSwapBack (m_Count);
				}

				m_Responders [m_Count] = null;
			}
			else
			{
				m_Responders[slot] = null;
				// Removing the only responder just empties the set.
				m_Count = 0;
			}

			m_Group.SetBoundingSphereCount (m_Count);

			// Pending new indexes past the shrunken count are dropped, except the moved responder's,
			// which follows it to its new slot.
			for (int i=m_NewIndexes.Count - 1; i>= 0; i--)
			{
				if (m_NewIndexes[i] == m_Count && slot < m_Count)
				{
					m_NewIndexes[i] = slot;
				}
				else if (m_NewIndexes[i] >= m_Count)
				{
					m_NewIndexes.RemoveAt(i);
				}
			}
		}
	}

	public void UpdatePosition(uint handle)
	{
		int slot = CalcSlot (handle);
		
		if (slot < m_Count && m_Count >= 0 && m_Responders[slot] != null)
		{
			// The sphere is rewritten in place, and the group reads it from the shared array.
			m_Spheres[slot] = new BoundingSphere(m_Responders[slot].GetPositionAndRadius()); 
		}
	}

	public void ApplyNewIndexes()
	{
		int count = m_NewIndexes.Count;

		m_WorkingNewIndexes.Clear();
		m_WorkingNewIndexes.AddRange(m_NewIndexes);
		m_NewIndexes.Clear();

		for (int i=0; i<count; i++)
		{
			int index = m_WorkingNewIndexes[i];

			// Slots removed since they were queued are skipped.
			if (index < m_Count)
			{
				bool isVis = m_Group.IsVisible(index);
				int distance = m_Group.GetDistance(index);

				m_Responders[index].OnVisibilityStateChanged(isVis, distance);
			}
		}
	}
}
