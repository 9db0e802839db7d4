/*
 * Pulls rigidbodies that carry an ObjectHolderItem, on a layer in m_layermask, toward a point
 * above this trigger sphere, holding at most m_ItemLimit of them. Items join through
 * OnTriggerEnter or the overlap scan in EnableForces, and leave on trigger exit, when their object
 * is destroyed, or when they stray beyond ten collider radii. Each FixedUpdate blends the item's
 * drag, applies a capped acceleration toward CenterPoint and adds a torque on its major axis.
 * Removals are queued in m_Scratch and applied after iteration. m_Changed marks the cached
 * "holding anything" answer for lazy recomputation.
 */
using Discord;
using System.Collections.Generic;
using UnityEngine;

public class ObjectHolder : ExtendedMonoBehaviour
{
	public delegate void OnObjectEntertHolder(ObjectHolder objectHolder);

	private SphereCollider m_Collider;

	private List<HolderItem> m_Items = new List<HolderItem>();

	/// <summary>
	/// Items queued for removal during a loop, then removed by ClearScratchObjects so m_Items is
	/// never shrunk while being indexed.
	/// </summary>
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

	/// <summary>
	/// AddItem refuses new items once m_Items.Count reaches this value.
	/// </summary>
	public int m_ItemLimit = 1;

	/// <summary>
	/// Evaluated at distance divided by collider radius, so with this default a point one radius
	/// away gets full pull and the centre gets none.
	/// </summary>
	public AnimationCurve m_PullCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

	public AnimationCurve m_YPullCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

	public AnimationCurve m_DragCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

	private float m_AnimTime = 1f;

	/// <summary>
	/// Dirty flag; IsHoldingAnything recomputes its cached answer only while this is set.
	/// </summary>
	private bool m_Changed = true;

	private bool m_HoldingAnythingCached;

	public OnObjectEntertHolder m_onObjectEnterHolder;

	/// <summary>
	/// The same target that FixedUpdate pulls each lift point toward.
	/// </summary>
	public Vector3 CenterPoint => base.transform.position + new Vector3(0f, m_liftHeight, 0f);

	public List<HolderItem> Items => m_Items;

	public void EnableForces()
	{
		// May run before Start, so the collider lookup is repeated here.
		if (m_Collider == null)
		{
			m_Collider = GetComponent<SphereCollider>();
		}
		m_ForceEnabled = true;
		int overlapCount;
		// Finds items already inside the sphere, which OnTriggerEnter ignored while forces were
		// disabled; the scan radius is twice the collider radius.
		Collider[] hits = PhysicsUtils.OverlapSphereNonAlloc(base.transform.position, m_Collider.radius * 2f, m_layermask, out overlapCount);
		for (int i = 0; i < overlapCount; i++)
		{
			Collider other = hits[i];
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
		// Recomputes only when m_Changed is set, otherwise returns the last result.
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

	public bool GetHeldObjects(ref List<HolderItem> target)
	{
		// Target is cleared even when false is returned because nothing is held.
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
		m_ignore = base.transform.parent;
	}

	private void ClearScratchObjects()
	{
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
			// m_Age climbs to m_AnimTime (1 second) while anything is held and falls back to 0
			// when empty.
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
				// Leaves the whole step early, so nothing is queued or removed.
				return;
			}
			// Destroyed objects are queued for removal instead of being pushed.
			if (!holderItem.m_Object)
			{
				m_Scratch.Add(holderItem);
				continue;
			}
			holderItem.CalcMajorAxis();
			Vector3 position = base.transform.position;
			position.y += m_liftHeight;
			Vector3 toHoldPoint = position - holderItem.m_LiftPoint;
			Vector3 horizontalOffset = toHoldPoint;
			float verticalDistance = Mathf.Abs(toHoldPoint.y);
			horizontalOffset.y = 0f;
			// For example, radius 2 and horizontal distance 1 evaluates the curve at 0.5, giving
			// 0.5 with the default curve.
			float horizontalPull = m_PullCurve.Evaluate(horizontalOffset.magnitude / m_Collider.radius);
			float verticalPull = m_YPullCurve.Evaluate(verticalDistance / m_Collider.radius);
			float dragBlend = m_DragCurve.Evaluate(toHoldPoint.magnitude / m_Collider.radius);
			// A blend of 0 keeps the item's original drag, 1 gives m_liftDrag.
			holderItem.rigidbody.drag = Mathf.Lerp(holderItem.m_OriginalDrag, m_liftDrag, dragBlend);
			holderItem.rigidbody.angularDrag = Mathf.Lerp(holderItem.m_OriginalAngDrag, m_turnDrag, dragBlend);
			Vector3 force = Vector3.zero;
			Vector3 pullScale = new Vector3(horizontalPull, verticalPull, horizontalPull);
			if (toHoldPoint.magnitude <= m_closeHoldDistance)
			{
				holderItem.m_NearHoldTime += Time.fixedDeltaTime;
			}
			else
			{
				holderItem.m_NearHoldTime = 0f;
			}
			float releaseDistance = m_Collider.radius * 10f;
			// With radius 2 the release distance is 20, compared as squared lengths (400) to avoid
			// a square root.
			if (toHoldPoint.sqrMagnitude > releaseDistance * releaseDistance)
			{
				holderItem.m_RigidBody.drag = holderItem.m_OriginalDrag;
				holderItem.m_RigidBody.angularDrag = holderItem.m_OriginalAngDrag;
				m_Scratch.Add(holderItem);
				continue;
			}
			// Skips the push when the lift point is essentially on target, avoiding normalising a
			// near-zero vector.
			if (toHoldPoint.sqrMagnitude > 1E-05f)
			{
				Vector3 normalized = toHoldPoint.normalized;
				// Horizontal parts use m_movingForce and the vertical part m_liftForce, then the
				// whole vector is capped at m_liftForce.
				pullScale.x *= normalized.x * m_movingForce;
				pullScale.y *= normalized.y * m_liftForce;
				pullScale.z *= normalized.z * m_movingForce;
				force = pullScale;
				VectorUtils.LimitLength(ref force, m_liftForce);
				holderItem.rigidbody.AddForce(force, ForceMode.Acceleration);
			}
			// The cross product is zero when the major axis is parallel to VectorUtils.up3 and
			// grows with the angle between them, turning the axis toward that direction.
			Vector3 torqueAxis = Vector3.Cross(holderItem.m_MajorAxis, VectorUtils.up3);
			holderItem.rigidbody.AddTorque(torqueAxis * m_turnForce, ForceMode.Acceleration);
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
		// Tests the object's layer bit against the mask.
		if ((bool)obj && ((1 << obj.gameObject.layer) & m_layermask) > 0)
		{
			Rigidbody body = obj.GetComponent<Rigidbody>();
			if ((bool)body)
			{
				HolderItem newItem = new HolderItem();
				newItem.m_Object = obj;
				newItem.m_OriginalDrag = body.drag;
				newItem.m_OriginalAngDrag = body.angularDrag;
				// Lift drag applies at once; the originals are kept so removal can restore them.
				newItem.rigidbody.drag = m_liftDrag;
				newItem.rigidbody.angularDrag = m_turnDrag;
				newItem.CalcMajorAxis();
				m_Items.Add(newItem);
				m_Changed = true;
			}
		}
		// Fires whenever the limit and duplicate checks pass, even if the layer or rigidbody check
		// then rejected the object.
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
			// Matches by transform, restores drag and queues every matching item.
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
		// Entries are ignored while forces are disabled; EnableForces picks them up later.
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
		// Exits always remove, whether forces are enabled or not.
		RemoveItem(other.transform);
	}
}
