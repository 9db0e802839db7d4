/*
 * When the player enters this trigger, sets _Color on the m_BubbleGum material to yellow and
 * raises m_IsYellow; nothing here resets either.
 */
using UnityEngine;

#pragma warning disable 0168
#pragma warning disable 0219 

public class ColourPool : MonoBehaviour
{

    public Material m_BubbleGum;
    public bool m_IsYellow;

    void Start ()
    {

    }
	
	void Update ()
    {
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            m_BubbleGum.SetColor("_Color", Color.yellow);
            m_IsYellow = true;
        }

    }


}
