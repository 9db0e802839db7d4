/*
 * Marks an object as collectable by ObjectHolder and stores its preferred axis.
 */
using UnityEngine;

public class ObjectHolderItem : MonoBehaviour
{
	public HolderItem.Axis m_PreferredAxis = HolderItem.Axis.zAxis;
}
