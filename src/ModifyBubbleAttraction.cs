/*
 * When enabled, writes one attraction value into every bubble of m_Genus; when disabled, writes
 * another. Each config chooses whether owned bubbles, disowned ones, or both are changed.
 */
using UnityEngine;

public class ModifyBubbleAttraction : MonoBehaviour
{
    [System.Serializable]
    public struct Config
    {
        public float m_Attraction;
        public bool m_AffectsOwned;
        public bool m_AffectsDisowned;
    };

    public Config m_OnEnabled;
    public Config m_OnDisabled;
    public int m_Genus = 1;

    void UpdateAttraction(Config config)
    {
        // If neither flag is set, bubbles keep their values; a null list counts as empty.
        if (config.m_AffectsOwned || config.m_AffectsDisowned)
        {
            var bubbles = BubbleManager.Bubbles;
            for (int count = bubbles != null ? bubbles.Count : 0, index = 0; index < count; ++index)
            {
                if (bubbles[index].m_Bubble.m_Genus == m_Genus)
                {
                    bool owned = bubbles[index].m_Bubble.m_Owned;
                    if (config.m_AffectsOwned && owned || config.m_AffectsDisowned && !owned)
                    {
                        bubbles[index].m_Bubble.m_Attraction = config.m_Attraction;
                    }
                }
            }
        }
    }

    void OnEnable()
    {
        UpdateAttraction(m_OnEnabled);
    }

    void OnDisable()
    {
        UpdateAttraction(m_OnDisabled);
    }
}
