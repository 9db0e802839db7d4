using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This script animates the UI HUD Crosshair
/// </summary>
public class ImageAnimator : MonoBehaviour
{
    //--------------------------------------------------------------------/
    #region Class_Members

    /// <summary>
    /// The colour of the animated crosshairs.
    /// </summary>
    public Color m_SourceColour;
    /// <summary>
    /// The UI Image component that is animated.
    /// </summary>
    public Image m_TargetImage;

    #endregion

    //--------------------------------------------------------------------/
    #region Monobehaviour_Methods

    // Update is called once per frame
    void LateUpdate()
    {
        // Reassigned every LateUpdate so it overrides any colour set on the image earlier in the
        // frame.
        m_TargetImage.color = m_SourceColour;
    }

    #endregion
}
