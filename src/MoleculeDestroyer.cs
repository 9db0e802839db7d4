/*
 * Counts Bubble-tagged colliders entering its trigger and swaps health-stage objects as that count
 * nears hitPoints. In three-stage mode, the full, half and quarter objects give way in turn, and
 * the reward appears at the end only if GiveBubblesOnDeath is set. In one-stage mode, the full
 * object is hidden and the reward is shown once hits reach hitPoints. Start hides the reward
 * first; Update re-checks the count every frame.
 */
using UnityEngine;

public class MoleculeDestroyer : MonoBehaviour
{

    float hitCount;
    public float hitPoints;

    public GameObject FullHealth;
    public GameObject HalfHealth;
    public GameObject QuaterHealth;

    public GameObject BubbleReward;

    public bool OneStage;
    public bool ThreeStages;
    public bool GiveBubblesOnDeath;
    // Use this for initialization
    void Start()
    {
        if(ThreeStages == true)
        {
            FullHealth.SetActive(true);
            HalfHealth.SetActive(false);
            QuaterHealth.SetActive(false);
            BubbleReward.SetActive(false);
        }
        if(OneStage == true)
        {
            BubbleReward.SetActive(false);
        }

    }

    // Update is called once per frame
    void Update()
    {
        if(ThreeStages == true)
        {
            // Bounds are strict: with hitPoints 8, hit 5 shows half, 7 shows quarter and 8 hides
            // all, while hits at exactly 4 or 6 change nothing.
            if (hitCount > (hitPoints * 0.5f) && hitCount < (hitPoints * 0.75f))
            {
                FullHealth.SetActive(false);
                HalfHealth.SetActive(true);
            }
            else if (hitCount > (hitPoints * 0.75f) && hitCount < hitPoints)
            {
                FullHealth.SetActive(false);
                HalfHealth.SetActive(false);
                QuaterHealth.SetActive(true);
            }
            else if (hitCount >= hitPoints)
            {
                FullHealth.SetActive(false);
                HalfHealth.SetActive(false);
                QuaterHealth.SetActive(false);
                if(GiveBubblesOnDeath == true)
                {
                    BubbleReward.SetActive(true);
                }
            }
        }
        else if(OneStage == true)
        {
            // Reached only when ThreeStages is false, so with both flags set the one-stage rules
            // never run.
            if (hitCount >= hitPoints)
            {
                FullHealth.SetActive(false);
                BubbleReward.SetActive(true);
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Bubble"))
        {
            hitCount++;
        }
    }
}
