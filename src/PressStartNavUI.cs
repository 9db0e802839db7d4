/*
 * View over one logo and its frame, dot and selection images; PressStartScreenHandler drives an
 * array of these, indexed by level.
 */
using UnityEngine;
using UnityEngine.UI;

public class PressStartNavUI : MonoBehaviour
{
    public Image m_FrameImage;
    public Image m_DotImage;
    public Image m_SelectionImage;
    public GameObject m_LogoRoot;

    public void SetSprites(Sprite frame, Sprite dot, Sprite select)
    {
        m_FrameImage.sprite = frame;
        m_DotImage.sprite = dot;
        m_SelectionImage.sprite = select;
    }

    /// <summary>
    /// Only alpha changes; the image's colour is kept.
    /// </summary>
    public void SetSelectAlpha(float value)
    {
        Color col = m_SelectionImage.color;
        col.a = value;
        m_SelectionImage.color = col;
    }

    public void SetSelectSprite(Sprite select)
    {
        m_SelectionImage.sprite = select;
    }

    public void SetLogoActive(bool value)
    {
        m_LogoRoot.SetActive(value);
    }
}
