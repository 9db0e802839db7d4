/*
 * Polls the parent avatar about every 0.08 to 0.12 seconds and shows a pooled trail object only
 * while the avatar is grounded over sand and moving at least the minimum speed. The coroutine
 * decides each tick, WantsTrail acts only when that decision changes, and disabling removes any
 * live trail.
 */
using UnityEngine;
using System.Collections;

public class PlayerSandTrailSpawner : Discord.ExtendedMonoBehaviour {

    private Avatar m_Avatar;
    /// <summary>
    /// Last requested state, so repeated identical requests neither spawn nor kill again.
    /// </summary>
    private bool m_Active;
    private PlayerSandTrail m_Trail;

    public GameObject m_TrailPrefab;

    public float m_MinimumSpeed = 3f;

    void Awake () {
        m_Avatar = GetComponentInParent<Avatar>();
    }

    void OnEnable () {
        // If boot has not finished when enabled, no polling starts until the next enable.
        if (Discord.BootLoader.Booted) {
            StartCoroutine(OccasionalUpdate());
        }
    }

    void WantsTrail( bool active ) {
        if (active != m_Active) {
            m_Active = active;

            if (active) {
                if (m_TrailPrefab!=null) {
                    // The object is taken inactive, parented to the avatar, then activated.
                    GameObject go = Discord.ObjectPoolManager.PopDisabled(m_TrailPrefab, m_Avatar.EyePosition, Quaternion.identity);
                    go.transform.SetParent(m_Avatar.transform);
                    go.SetActive(true);
                    m_Trail = go.GetComponent<PlayerSandTrail>();
                }
            } else {
                if (m_Trail != null) {
                    m_Trail.Kill();
                    m_Trail = null;
                }
            }
        }
    }

    void OnDisable() {
        WantsTrail(false);
    }
    
    IEnumerator OccasionalUpdate() {
        while (m_Avatar!=null) {

            bool onSand = m_Avatar.State.CheckAll(AvatarStateFlag.OnGround | AvatarStateFlag.OverSand);
            // Compares squared values to skip a square root: with a minimum of 3, sqrMagnitude
            // must reach 9; no body means no trail.
            bool hasMinimumSpeed = (m_Avatar.Body != null) ? (m_Avatar.Body.velocity.sqrMagnitude>=(m_MinimumSpeed*m_MinimumSpeed)) : false;

            WantsTrail( onSand && hasMinimumSpeed );

            yield return Discord.YieldUtils.Seconds(Random.Range(0.08f,0.12f));
        }
    }

}
