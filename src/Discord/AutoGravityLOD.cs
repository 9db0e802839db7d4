using UnityEngine;
using System.Collections;

namespace Discord
{
	// Used on rigidbodies with AutoGravity components to enable/disable the AutoGravity component
	// depending on whether the rigidbody is within any gravity source range

	public class AutoGravityLOD : MonoBehaviour
	{
		private AutoGravity m_AutoGravity;
		private Rigidbody m_Body;

		// Component interface

		private void OnEnable ()
		{
			StopAllCoroutines ();
			StartCoroutine (AutoGravityLOD_OccasionalUpdate ());
		}

		private void OnDisable ()
		{
			StopAllCoroutines ();
		}

		// Coroutines

		private IEnumerator AutoGravityLOD_OccasionalUpdate ()
		{
			bool running = true;
			while (running)
			{
				// Random wait of 1 to 3 seconds, so many bodies don't all poll in the same frame.
				yield return YieldUtils.Seconds ((Random.value + 0.5f) * 2.0f);

				if (m_AutoGravity == null)
				{
					m_AutoGravity = GetComponent<AutoGravity> ();
				}

				if (m_Body == null)
				{
					m_Body = GetComponent<Rigidbody> ();

					if (m_Body == null)
					{
						// no rigidbody, no gravity.

						if (m_AutoGravity != null)
						{
							Object.Destroy (m_AutoGravity);
							m_AutoGravity = null;
						}

						// Without a rigidbody there is nothing to drive, so this loop ends for
						// good until the component is re-enabled.
						StopAllCoroutines ();
					}
				}

				if (m_Body != null && m_AutoGravity != null)
				{
					// if our velocity drops below some limit (and is not affected by gravity) then stop the rigidbody. this is
					// primarily so that gravity lod'ing doesn't interfere with physics joint stability when both objects are
					// not experiencing any kind of gravity

					if (m_Body.angularVelocity.magnitude < 0.01f)
					{
						// Both speeds must be under 0.01 before the body is forced to sleep;
						// otherwise it keeps its current sleep state.
						if (m_Body.velocity.magnitude < 0.01f)
						{
							m_Body.angularVelocity = VectorUtils.zero3;
							m_Body.velocity = VectorUtils.zero3;
							m_Body.Sleep ();
						}
					}

					// Gravity is only applied while the body is awake, and a sleeping body is left
					// alone.
					m_AutoGravity.enabled = !m_Body.IsSleeping ();
				}
			}
		}
	}
}
