/*
 * Every two seconds of unscaled real time, a coroutine started on enable checks the camera count
 * and deactivates this GameObject once more than one camera is counted.
 */
using System.Collections;
using UnityEngine;

public class AutoDisableNullCamera : MonoBehaviour
{
    void OnEnable()
    {
        StartCoroutine(AutoDisableNullCamera_OccasionalUpdate());
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    private IEnumerator AutoDisableNullCamera_OccasionalUpdate()
    {
        bool running = true;
        while (running)
        {
            yield return new WaitForSecondsRealtime(2f);

            if (Camera.allCamerasCount > 1)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
