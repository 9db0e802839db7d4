/*
 * Each frame, reads a named RTPC value from SyncController, maps it through m_Mapping and clamps
 * it to 0..1. It then eases m_Value toward that target, caps how fast the value may fall, and
 * writes the result to an Animator float parameter. The Animator is only looked up once the boot
 * loader reports it has booted.
 */
using UnityEngine;

public class AnimateFromRTPC : MusicSyncMonoBehaviour {

    public string m_AnimatorParam;
    public string m_RTPCName;

    [Range(0,10.0f)]
    public float m_Damping;

    public AnimationCurve m_Mapping = new AnimationCurve(new Keyframe(-48.0f, 0.0f), new Keyframe(0.0f, 1.0f));

    [Range(0.0f, 60.0f)]
    public float m_MaxDecayRate = 60.0f;

	Animator m_Animator;

    float m_Value;

	// Use this for initialization
	void Start () 
    {
        if(Discord.BootLoader.Booted)
        {
            m_Animator = GetComponent<Animator>();
            if(m_Animator == null)
            {
            }
        }
	}
	
	// Update is called once per frame
	void Update () 
    {
        if(m_Animator != null)
        {
            float current = SyncController.GetRTPCValue(m_RTPCName);
            float targetTime = Mathf.Clamp01(m_Mapping.Evaluate(current));
            // Lerp uses dA as the weight toward the target, so higher damping keeps more of the
            // old value. For example, damping 10 at 0.016 s gives exp(-0.16) ≈ 0.85, which moves
            // 85% of the way; damping 0 jumps straight to the target.
            float dA = Mathf.Exp(Time.deltaTime * m_Damping * -1.0f);
            float animCurrent = Mathf.Lerp(m_Value, targetTime, dA);

            //Never allow the decay rate to be greater than 1/60
            if(animCurrent < m_Value)
            {
                float dif = m_Value - animCurrent;
                // Only falls are limited, to m_MaxDecayRate per second. At 60 and 0.016 s, one
                // frame can drop by at most 0.96.
                dif = Mathf.Min(m_MaxDecayRate * Time.deltaTime, dif);
                animCurrent = m_Value - dif;
            }

            m_Value = animCurrent;
            m_Animator.SetFloat(m_AnimatorParam, m_Value);
        }
	}
}
