/*
 * Sits on an arrow graphic and forwards its clicks to the owning SwitchSelector, which is looked
 * up in the parents if it is not assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class SwitchSelectorArrow : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    public SwitchSelector m_Owner;

    private void Awake()
    {
        if (m_Owner == null)
            m_Owner = GetComponentInParent<SwitchSelector>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {

    }

    public void OnPointerUp(PointerEventData eventData)
    {

    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // The owner decides between left and right by hit-testing the click position.
        m_Owner.OnPointerClick(eventData);
    }
}
