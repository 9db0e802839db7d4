/*
 * Each frame, points the attached wind volume along the nearest player's camera forward, converted
 * into the volume's local space and scaled by m_Strength. It also counter-scales this transform
 * against its parent so its world scale stays near one.
 */
using UnityEngine;

public class CameraDirectedWind : MonoBehaviour 
{
    private WindVolume m_Target;
    public float m_Strength = 2.0f;

    void Start()
    {
        m_Target = transform.GetComponent<WindVolume>();
    }

    void Update()
    {
        Discord.PlayerSession Player = Discord.PlayerSessionManager.GetNearestPlayer(transform.position);
        if (Player)
        {
            Camera cam = Player.GetView().CamManager.ReferenceCamera;
            if (cam != null && m_Target != null)
            {
                Vector3 direction = cam.transform.forward;
                m_Target.m_Wind = m_Target.transform.InverseTransformDirection(direction) * m_Strength;
                // A parent x scale of 4 gives a local scale of 0.25.
                float InvScale = 1.0f / transform.parent.lossyScale[0];
                transform.localScale = InvScale * Discord.VectorUtils.one3;
            }
        }
    }
}
