/*
 * Each frame, turns the listed objects off while the nearest player's camera is inside a radius
 * scaled by this object's x scale, and turns them on otherwise.
 */
using UnityEngine;
using System.Collections.Generic;
using Discord;

public class HideNearCamera : MonoBehaviour 
{
    public float m_Radius = 0.6f;

    public List<GameObject> m_Targets = new List<GameObject>();

    void Update()
    {
        PlayerSession Player = PlayerSessionManager.GetNearestPlayer(transform.position);
        if (Player)
        {
            Camera cam = Player.GetView().CamManager.ReferenceCamera;
            if (cam != null)
            {
                bool WantsActive = false;

                Vector3 CameraPosition = cam.transform.position;
                float DistanceSqr = (this.transform.position - CameraPosition).sqrMagnitude;
                // A radius of 0.6 at scale 2 is 1.2, which squares to 1.44. A camera 1 away
                // (squared 1) hides the targets, and so does a camera exactly on the edge.
                float RadiusSqr = m_Radius * this.transform.lossyScale[0];
                RadiusSqr *= RadiusSqr;
                if (DistanceSqr > RadiusSqr)
                {
                    WantsActive = true;
                }

                for (int i = 0; i < m_Targets.Count; ++i)
                {
                    m_Targets[i].SetActive(WantsActive);
                }
            }
        }
    }
}
