using UnityEngine;

namespace Discord{
	/// <summary>
	/// Pushes the rigidbody with the gravity direction sampled from GravitySource at its position;
	/// the sampling runs through ThreadHandler, off the physics step.
	/// </summary>
	public class AutoGravity : MonoBehaviour {

		#region Members
		//Allow for lod optimization
		private Rigidbody m_Body;
		public bool m_UseLOD = false;
		//likely a shader pass sphere
		private bool m_NoRigidBody = false;
		public bool m_UseGravity = true;
		Vector3 m_GravityAcc = VectorUtils.down3;
		Vector3 m_Position = VectorUtils.zero3;
		public float m_GravityMultiplier = 1.0f;
		//prevent applying initial to multiplier multiple times
		[HideInInspector]
		public float m_InitialGravityMultiplier = 1.0f;
		#endregion Members

		#region MonoBehaviour
		// Use this for initialization
		void Start () {
			if(BootLoader.Booted){
				m_Position = transform.position;
				// The multiplier from the inspector is stored so that OnDisable can restore it
				// when a pooled object is reused.
				m_InitialGravityMultiplier = m_GravityMultiplier;
				m_Body = GetComponent<Rigidbody>();
				if(m_UseLOD){
					AutoGravityLOD lod = GetComponent<AutoGravityLOD>();
					if(lod == null){
						gameObject.AddComponent<AutoGravityLOD>();
					}
					//immediately sleep. Keep object resident
					if(m_Body != null){
						m_Body.Sleep();
					}
				}
			}
		}

		//callback for Void Thread. Will set gravity acc every loop
		void ThreadUpdate(JobInterface job){
			// This reads m_Position as last written by FixedUpdate, so the gravity value lags the
			// body by at least one physics step.
			m_GravityAcc = GravitySource.Get(m_Position);
		}

		void OnDisable(){
			//Only really matters if we are using a pooled object
			ThreadHandler.RemoveThreadCalls(this);
			// Any runtime change to the multiplier is undone before the object is reused.
			m_GravityMultiplier = m_InitialGravityMultiplier;
		}

		void OnEnable(){
			//Begin async call on Void Thread
			ThreadHandler.CallOnThread(ThreadUpdate, this, null);
		}

		void FixedUpdate () {
			m_Position = transform.position;
			// The rigidbody is looked up lazily, and only once: after one failed search it is
			// never looked for again.
			if(m_Body == null && !m_NoRigidBody){
				m_Body = GetComponent<Rigidbody>();
				//If we couldn't find The rb, se we shouldn't look for it again
				if(m_Body == null){
					m_NoRigidBody = true;
				}
			}
			//Dont apply anything when sleeping
			if(m_Body != null && !m_Body.IsSleeping() && m_UseGravity){
				// ForceMode.Acceleration ignores mass, so every body falls at the same rate for
				// the same multiplier.
				m_Body.AddForce(m_GravityAcc * m_GravityMultiplier,ForceMode.Acceleration);
			}
		}

		#endregion MonoBehaviour
	}
}
