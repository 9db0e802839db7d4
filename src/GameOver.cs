/*
 * When a collider tagged Player enters this object's trigger, it shows a message on this object's
 * Text and starts a timed coroutine that calls RestartLevel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameOver : MonoBehaviour {
    Text text;
    public string GameOverText = "GAME OVER! Restarting...";
    // Use this for initialization
    void Awake () {
        // Cached once in Awake for OnTriggerEnter; without a Text component here, that write
        // throws.
        text = GetComponent<Text>();
    }

    // Update is called once per frame
    void Update () {
    }

    private void OnTriggerEnter(Collider other) {
        if (other.CompareTag("Player")) {
            text.text = GameOverText;
            // Each Player entry starts its own coroutine, so repeated entries schedule repeated
            // RestartLevel calls.
            StartCoroutine(WaitandRestart(2f));
        }
    }

    private IEnumerator WaitandRestart(float waitTime) {
        yield return Discord.YieldUtils.Seconds(waitTime);
        RestartLevel();
    }

    private void RestartLevel() {
    }
}
