/*
 * Holds animation keyframe data: a serializable record of time, position and orientation, and a
 * scene component with a time that draws itself as a yellow sphere with a line along its forward
 * axis.
 */
using UnityEngine;


[System.Serializable]
public class ModelAnimationKey {
	
	public float m_Time;
	public Vector3 m_Position;
	public Quaternion m_Orientation;
}

public class AnimationKey : MonoBehaviour {

	public float m_Time;
	
	void Start () {
	
	}
	
	void Update () {
	
	}
	
	void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawSphere(transform.position, 0.1f);
		Gizmos.DrawLine(transform.position, transform.position + transform.forward);
	}
}
