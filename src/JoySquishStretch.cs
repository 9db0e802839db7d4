/*
 * Deforms meshes along their horizontal motion just before they render. Vertices ahead of the
 * centre stretch along the motion and all vertices shrink across it, blended in by speed divided
 * by m_MaxVelocity. Velocity comes from the parent's position relative to the grandparent,
 * compared between rendered frames. Start copies each shared mesh's vertices once, and every later
 * frame rebuilds the instance mesh from those copies, so deformation never builds up.
 */
using Discord;
using UnityEngine;
using System.Collections.Generic;

// ------------------------------------------------------------------------------------
// JoySquishStretch
//
// Put on floor mesh object.  Parent is JoySquishStretch container so we can get velocity.
//
// Scales down in Y and scales up in X over speed...
//

public class JoySquishStretch : MonoBehaviour
{
	public MeshFilter[]	m_Meshes;
	
	Vector3		m_Velocity							= VectorUtils.zero3;
	Vector3		m_LastPosition						= VectorUtils.zero3;
	

	public float m_MaxVelocity						= 5.0f;
	public float m_Stretch							= 2.0f;
	public float m_Squish							= 0.5f;

	/// <summary>
	/// Holds one list per entry of m_Meshes, in the same order. Rendering does nothing until every
	/// list exists, which requires Start to have run after boot.
	/// </summary>
	public List<List<Vector3>>	m_SharedVerts		= new List<List<Vector3>>();
	
	
	void Start()
	{
		if (BootLoader.Booted)
		{
			m_LastPosition = transform.position;
			
			int count = m_Meshes.Length;
			for (int i=0; i<count; i++)
			{
				m_SharedVerts.Add( new List<Vector3>() );
				
				m_Meshes[i].sharedMesh.GetVertices( m_SharedVerts[i] );
			}
		}
	}
	
	Vector3 SafePerpendicular( Vector3 direction)
	{
		// Falls back to the right axis when the direction is within about 26 degrees of up
		// (absolute dot 0.9 or more), keeping the cross product away from zero.
		if (Mathf.Abs( Vector3.Dot(VectorUtils.up3, direction) ) < 0.9f)
		{
			return Vector3.Cross(VectorUtils.up3, direction);
		}
		
		return Vector3.Cross(VectorUtils.right3, direction);
	}
	
	void UpdateMesh( Vector3 direction, float ratio )
	{
		List<Vector3> work			= TempObjects.Get<List<Vector3>>();
		
		Vector3 normal				= VectorUtils.SafeNormalize( transform.InverseTransformDirection( direction ) );
		Vector3 perp1				= SafePerpendicular( normal );
		Vector3 perp2				= Vector3.Cross( normal, perp1 );

		// Factors minus one give the added displacement. With m_Stretch 2, a vertex 0.5 ahead
		// moves 0.5 further at full speed, and m_Squish 0.5 halves the perpendicular components.
		Vector3 stretched			= normal * (m_Stretch - 1.0f);

		Vector3 squished1			= perp1 * (m_Squish - 1.0f);
		Vector3 squished2			= perp2 * (m_Squish - 1.0f);
		
		int meshCount = m_Meshes.Length;
		for (int m=0; m<meshCount; m++)
		{
			// Below 1% of maximum speed, the original vertices are restored instead of deformed.
			if (ratio < 0.01f)
			{
				m_Meshes[m].mesh.SetVertices(m_SharedVerts[m]);
			}
			else
			{
				int count = m_SharedVerts[m].Count;
				
				for (int i=0; i<count; i++)
				{
					Vector3 v						= m_SharedVerts[m][i];
					
					// Clamping at zero makes only the vertices in front stretch, while the
					// trailing half keeps its shape.
					float d							= Mathf.Max(0, Vector3.Dot(v, normal));
					float p1						= Vector3.Dot(v, perp1);
					float p2						= Vector3.Dot(v, perp2);


					Vector3 target					= v + (stretched * d) + (squished1 * p1) + (squished2 * p2);
					
				 	work.Add(Vector3.Lerp( v, target, ratio));
				}
				
				m_Meshes[m].mesh.SetVertices(work);
				
				work.Clear();
			}
		}
		
		TempObjects.Release( work );
	}
	
	void OnWillRenderObject()
	{
		float dT = Time.deltaTime;

		if (dT <= 0)
		{
			return;
		}

		if (m_SharedVerts.Count < m_Meshes.Length)
		{
			return;
		}

		Vector3	position = transform.parent.transform.position - transform.parent.transform.parent.transform.position ;
		
		m_Velocity = (position - m_LastPosition) / dT;

		// Zeroing y keeps vertical motion from deforming the mesh.
		m_Velocity.y = 0;

		transform.parent.TransformVector( m_Velocity );
		
		Vector3 direction = VectorUtils.SafeNormalize( m_Velocity );

		m_LastPosition = position;
		
		// For example, a speed of 2.5 with a maximum of 5 gives a ratio of 0.5, which is halfway
		// to the full deformation.
		float		ratio	= Mathf.Clamp01( m_Velocity.magnitude / m_MaxVelocity );
		
		UpdateMesh( direction, ratio );
	}
}
