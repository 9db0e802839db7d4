/*
 * Hands a collected object's Bubble to the BubbleHolder on this object, but only when the holder
 * is empty and m_Genus is Anything or equals the bubble's genus.
 */
using UnityEngine;

public class BubbleHolderAttractor : MonoBehaviour
{
  private BubbleHolder m_Holder;

  public int m_Genus = BubbleDefine.Genus.Anything;

	// Use this for initialization
	void Start ()
  {
    m_Holder = GetComponent<BubbleHolder>();
	}
  
  void OnCollect( GameObject obj )
  {
    if (m_Holder != null && m_Holder.HeldBubble == null)
    {
      Bubble bub = obj.GetComponent<Bubble>();
      if (bub != null )
      {
        if (m_Genus == BubbleDefine.Genus.Anything || m_Genus == bub.m_Genus)
        {
          m_Holder.Hold(bub);
        }
      }
    }
  }
}
