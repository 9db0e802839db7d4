/*
 * Pushes configured values into this object's Animator once it is initialised, on each enable.
 * Each entry's name is hashed only on the first pass, and a random entry draws its 0 to 1 value on
 * that same pass, so later enables reuse it. The value is written as a float, as a bool when above
 * 0.5, or as a truncated int.
 */
namespace Discord
{
	using UnityEngine;
	using System.Collections;

	public class AnimatorExtras : MonoBehaviour
	{
		[System.Serializable]
		public class ParameterConfig
		{
			public string m_Parameter;
			public float m_Value;
			public bool m_Random = true;

			[System.NonSerialized]	// don't serialise
			public int m_ParamHash = -1;			// calculated on first frame
		}

		private	Animator m_Animator = null;

		public ParameterConfig[]	m_Parameters;

		void StartAnimator(Animator animator)
		{
			if (m_Parameters != null)
			{
				int count = m_Parameters.Length;

				for(int p = 0; p < count; p++)
				{
					ParameterConfig pc = m_Parameters[p];

					if (pc.m_ParamHash == -1)
					{
						if (pc.m_Random)
							pc.m_Value = Random.Range(0.0f, 1.0f);
						pc.m_ParamHash = Animator.StringToHash(pc.m_Parameter);
					}

					int count2 = animator.parameterCount;
					for(int i = 0; i < count2; i++)
					{
						AnimatorControllerParameter param = animator.parameters[i];

						if (param.nameHash == pc.m_ParamHash)
						{
							if (param.type == AnimatorControllerParameterType.Float)
							{
								animator.SetFloat(pc.m_ParamHash, pc.m_Value);
							}
							else if (param.type == AnimatorControllerParameterType.Bool)
							{
								animator.SetBool(pc.m_ParamHash, (pc.m_Value > 0.5f));
							}
							else if (param.type == AnimatorControllerParameterType.Int)
							{
								float val = pc.m_Value;

								if (pc.m_Random)
									val = (pc.m_Value * 100.999f);

								animator.SetInteger(pc.m_ParamHash, (int)val);
							}
						}
					}
				}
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
					StartAnimator(m_Animator);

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
