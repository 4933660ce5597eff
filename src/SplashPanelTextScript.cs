/*
 * Counts down entryTextVisibilityTimer seconds after start, then flips the visibility of the
 * splash text and the connect panel once.
 */
using UnityEngine;

public class SplashPanelTextScript : MonoBehaviour {
    public GameObject splashPanelText;
    public GameObject gameConnectPanel;
    public float entryTextVisibilityTimer = 10f;
    private bool timerRunning = true;

	void Start () {
	}
	
    void FixedUpdate(){
        if (timerRunning) {
            if (entryTextVisibilityTimer >= 0) {
                entryTextVisibilityTimer -= Time.deltaTime;
            } else {
                // Clearing the flag makes the toggle happen only once.
                timerRunning = false;
                splashPanelText.SetActive(!splashPanelText.activeSelf);
                gameConnectPanel.SetActive(!gameConnectPanel.activeSelf);
            }
        }
    }
}
