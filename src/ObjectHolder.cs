using Discord;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps captured rigidbodies in a list and, each physics step, pulls them toward a point
/// m_liftHeight above this transform, scaled by curves of distance over the sphere collider radius.
/// </summary>
public class ObjectHolder : ExtendedMonoBehaviour
{
	public delegate void OnObjectEntertHolder(ObjectHolder objectHolder);

	private SphereCollider m_Collider;

	private List<HolderItem> m_Items = new List<HolderItem>();

	private List<HolderItem> m_Scratch = new List<HolderItem>();

	public float m_liftHeight = 3f;

	public float m_liftForce = 12f;

	public float m_movingForce = 8f;

	public float m_turnForce = 2f;

	public float m_liftDrag = 0.3f;

	public float m_turnDrag = 0.3f;

	public LayerMask m_layermask;

	public float m_moveStartTime = 2f;

	public float m_moveFulPowerTime = 4f;

	public float m_closeHoldDistance = 2f;

	private float m_Age;

	public Transform m_ignore;

	public bool m_ForceEnabled = true;

	public int m_ItemLimit = 1;

	public AnimationCurve m_PullCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

	public AnimationCurve m_YPullCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

	public AnimationCurve m_DragCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

	private float m_AnimTime = 1f;

	private bool m_Changed = true;

	private bool m_HoldingAnythingCached;

	public OnObjectEntertHolder m_onObjectEnterHolder;

	public Vector3 CenterPoint => base.transform.position + new Vector3(0f, m_liftHeight, 0f);

	public List<HolderItem> Items => m_Items;

	public void EnableForces()
	{
		if (m_Collider == null)
		{
			m_Collider = GetComponent<SphereCollider>();
		}
		m_ForceEnabled = true;
		int maxColliders;
		// Searches twice the trigger radius, so bodies already overlapping when forces are
		// switched on are captured without waiting for a trigger enter.
		Collider[] array = PhysicsUtils.OverlapSphereNonAlloc(base.transform.position, m_Collider.radius * 2f, m_layermask, out maxColliders);
		for (int i = 0; i < maxColliders; i++)
		{
			Collider other = array[i];
			if ((bool)other)
			{
				ObjectHolderItem component = other.GetComponent<ObjectHolderItem>();
				if ((bool)component)
				{
					AddItem(component);
				}
			}
		}
	}

	public void RequestCacheUpdate()
	{
		m_Changed = true;
	}

	public void UpdateIsHoldingAnything()
	{
		m_HoldingAnythingCached = false;
		if (m_Items.Count > 0)
		{
			int count = m_Items.Count;
			for (int i = 0; i < count; i++)
			{
				HolderItem holderItem = m_Items[i];
				if (holderItem.IsHeldClose())
				{
					m_HoldingAnythingCached = true;
				}
			}
		}
	}

	public bool IsHoldingAnything()
	{
		// The cached flag is only recomputed after m_Changed is set, so callers must use
		// RequestCacheUpdate when held-close state may have changed.
		UpdateCache();
		return m_HoldingAnythingCached;
	}

	private void UpdateCache()
	{
		if (m_Changed)
		{
			m_Changed = false;
			UpdateIsHoldingAnything();
		}
	}

	/// <summary>
	/// Copies references into target after clearing it; returns false and leaves target empty when
	/// nothing is held.
	/// </summary>
	public bool GetHeldObjects(ref List<HolderItem> target)
	{
		target.Clear();
		if (m_Items.Count > 0)
		{
			int count = m_Items.Count;
			for (int i = 0; i < count; i++)
			{
				HolderItem item = m_Items[i];
				target.Add(item);
			}
			return true;
		}
		return false;
	}

	private void Start()
	{
		if (m_Collider == null)
		{
			m_Collider = GetComponent<SphereCollider>();
		}
		// The parent transform is stored as m_ignore on start, replacing any value set in the
		// inspector.
		m_ignore = base.transform.parent;
	}

	private void ClearScratchObjects()
	{
		// Items are collected in m_Scratch during iteration and removed here, so m_Items is never
		// modified while it is being looped over.
		if (m_Scratch.Count > 0)
		{
			int count = m_Scratch.Count;
			for (int i = 0; i < count; i++)
			{
				HolderItem item = m_Scratch[i];
				item.m_Object = null;
				m_Items.Remove(item);
			}
			m_Scratch.Clear();
		}
	}

	private void FixedUpdate()
	{
		if (m_Items.Count > 0)
		{
			// m_Age ramps between 0 and m_AnimTime (1 second) depending on whether anything is
			// held.
			m_Age = Mathf.Min(m_AnimTime, m_Age + Time.fixedDeltaTime);
		}
		else
		{
			m_Age = Mathf.Max(0f, m_Age - Time.fixedDeltaTime);
		}
		for (int i = 0; i < m_Items.Count; i++)
		{
			HolderItem holderItem = m_Items[i];
			if (m_Collider == null)
			{
				// Without a collider radius the curve inputs cannot be computed, so the whole
				// step, including scratch cleanup, is skipped.
				return;
			}
			if (!holderItem.m_Object)
			{
				m_Scratch.Add(holderItem);
				continue;
			}
			holderItem.CalcMajorAxis();
			Vector3 position = base.transform.position;
			position.y += m_liftHeight;
			Vector3 vector = position - holderItem.m_LiftPoint;
			Vector3 vector2 = vector;
			float num = Mathf.Abs(vector.y);
			vector2.y = 0f;
			// Horizontal and vertical pulls use separate curves; e.g. radius 2 and horizontal
			// offset 1 evaluates m_PullCurve at 0.5.
			float t = m_PullCurve.Evaluate(vector2.magnitude / m_Collider.radius);
			float t2 = m_YPullCurve.Evaluate(num / m_Collider.radius);
			float t3 = m_DragCurve.Evaluate(vector.magnitude / m_Collider.radius);
			holderItem.rigidbody.drag = Mathf.Lerp(holderItem.m_OriginalDrag, m_liftDrag, t3);
			holderItem.rigidbody.angularDrag = Mathf.Lerp(holderItem.m_OriginalAngDrag, m_turnDrag, t3);
			Vector3 vector3 = Vector3.zero;
			Vector3 a = new Vector3(t, t2, t);
			if (vector.magnitude <= m_closeHoldDistance)
			{
				holderItem.m_NearHoldTime += Time.fixedDeltaTime;
			}
			else
			{
				holderItem.m_NearHoldTime = 0f;
			}
			// Releases bodies farther than ten radii from the hold point, e.g. beyond 20 units for
			// radius 2, restoring their original drag.
			float num2 = m_Collider.radius * 10f;
			if (vector.sqrMagnitude > num2 * num2)
			{
				holderItem.m_RigidBody.drag = holderItem.m_OriginalDrag;
				holderItem.m_RigidBody.angularDrag = holderItem.m_OriginalAngDrag;
				m_Scratch.Add(holderItem);
				continue;
			}
			// Skips the force near the exact hold point, where normalizing would be unstable.
			if (vector.sqrMagnitude > 1E-05f)
			{
				Vector3 normalized = vector.normalized;
				a.x *= normalized.x * m_movingForce;
				a.y *= normalized.y * m_liftForce;
				a.z *= normalized.z * m_movingForce;
				vector3 = a;
				// Total acceleration is capped at m_liftForce even though horizontal components
				// scale by m_movingForce.
				VectorUtils.LimitLength(ref vector3, m_liftForce);
				holderItem.rigidbody.AddForce(vector3, ForceMode.Acceleration);
			}
			// Torque turns the item's major axis toward world up; it is zero once they are
			// parallel.
			Vector3 vector4 = Vector3.Cross(holderItem.m_MajorAxis, VectorUtils.up3);
			holderItem.rigidbody.AddTorque(vector4 * m_turnForce, ForceMode.Acceleration);
		}
		ClearScratchObjects();
	}

	private void AddItem(ObjectHolderItem obj)
	{
		if (m_Items.Count >= m_ItemLimit)
		{
			return;
		}
		int count = m_Items.Count;
		for (int i = 0; i < count; i++)
		{
			HolderItem holderItem = m_Items[i];
			if (holderItem.m_Object == obj)
			{
				return;
			}
		}
		// A layer must be in m_layermask and the object must have a Rigidbody; the enter callback
		// still fires even when neither holds.
		if ((bool)obj && ((1 << obj.gameObject.layer) & m_layermask) > 0)
		{
			Rigidbody component = obj.GetComponent<Rigidbody>();
			if ((bool)component)
			{
				HolderItem holderItem2 = new HolderItem();
				holderItem2.m_Object = obj;
				holderItem2.m_OriginalDrag = component.drag;
				holderItem2.m_OriginalAngDrag = component.angularDrag;
				holderItem2.rigidbody.drag = m_liftDrag;
				holderItem2.rigidbody.angularDrag = m_turnDrag;
				holderItem2.CalcMajorAxis();
				m_Items.Add(holderItem2);
				m_Changed = true;
			}
		}
		if (m_onObjectEnterHolder != null)
		{
			m_onObjectEnterHolder(this);
		}
	}

	private void RemoveItem(Transform obj)
	{
		int count = m_Items.Count;
		for (int i = 0; i < count; i++)
		{
			HolderItem holderItem = m_Items[i];
			// Matching compares transforms, so a collider on a child object will not match and the
			// item stays held.
			if (holderItem.m_Object.transform == obj)
			{
				holderItem.m_RigidBody.drag = holderItem.m_OriginalDrag;
				holderItem.m_RigidBody.angularDrag = holderItem.m_OriginalAngDrag;
				holderItem.m_Object = null;
				m_Scratch.Add(holderItem);
				m_Changed = true;
			}
		}
		ClearScratchObjects();
	}

	private void OnTriggerEnter(Collider other)
	{
		if (m_ForceEnabled)
		{
			ObjectHolderItem component = other.GetComponent<ObjectHolderItem>();
			if ((bool)component)
			{
				AddItem(component);
			}
		}
	}

	private void OnTriggerExit(Collider other)
	{
		RemoveItem(other.transform);
	}
}
