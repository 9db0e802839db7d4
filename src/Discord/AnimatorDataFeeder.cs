/*
 * Once the Animator on this object reports it is initialised, copies float, bool and int values
 * from the nearest player's session data into the parameters of the same names, then sets the
 * "fed" bool to true. The coroutine started on enable does this once per enable and ends without
 * feeding if the Animator is missing or destroyed first.
 */
namespace Discord
{
	using UnityEngine;
	using System.Collections;

	public class AnimatorDataFeeder : MonoBehaviour
	{
		private Animator m_Animator = null;

		private	static int s_FedHash = Animator.StringToHash("fed");		// looking for this for fed events

		private AnimatorControllerParameter[] m_AnimParams = null;

		void FeedAnimator()
		{
			PlayerSession psession = PlayerSessionManager.GetNearestPlayer(transform.position);

			// With no player found nothing is fed, and the coroutine still ends.
			if (psession == null)
				return;

			// Cached on first feed; parameters declared afterwards are not fed.
			if (m_AnimParams == null)
				m_AnimParams = m_Animator.parameters;

			int fedIndex = -1;

			int count = m_AnimParams.Length;
			for(int i = 0; i < count; i++)
			{
				AnimatorControllerParameter param = m_AnimParams[i];

				if (param.type == AnimatorControllerParameterType.Float)
				{
					if (psession.Data.ContainsFloat(param.name))
						m_Animator.SetFloat(param.nameHash, psession.Data.GetFloat(param.name));
				}
				else if (param.type == AnimatorControllerParameterType.Bool)
				{
					// The "fed" bool is never copied from session data; only its presence is noted
					// here so it can be set true after the loop.
					if (param.nameHash == s_FedHash)
						fedIndex = i;
					else if (psession.Data.ContainsBool(param.name))
						m_Animator.SetBool(param.nameHash, psession.Data.GetBool(param.name));
				}
				else if (param.type == AnimatorControllerParameterType.Int)
				{
					if (psession.Data.ContainsInt(param.name))
						m_Animator.SetInteger(param.nameHash, psession.Data.GetInt(param.name));
				}
			}

			// feed feeds
			if (fedIndex >= 0)
			{
				m_Animator.SetBool(s_FedHash, true);
			}
		}

		void Awake()
		{
			m_Animator = GetComponent<Animator>();
		}

		void OnEnable()
		{
			StartCoroutine(StartAnimatorWhenInitialised());
		}

		IEnumerator StartAnimatorWhenInitialised()
		{
			while (m_Animator)
			{
				if (m_Animator.isInitialized)
				{
					FeedAnimator();

					yield break;
				}
				else
				{
					yield return null;
				}

			}
		}
}

}
