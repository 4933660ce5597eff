using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Builds rows of name and score, either from ScoreManager changes or from a dictionary passed in.
/// </summary>
public class ScoreList : MonoBehaviour {
	public GameObject _playerScoreItem;
    private ScoreManager scoreManager;
	private int lastChangeCounter;
	// Use this for initialization
	void Start () {
        // With no ScoreManager in the scene, this call throws before Update's null check can
        // report it.
        scoreManager = GameObject.FindObjectOfType<ScoreManager>();
        lastChangeCounter = scoreManager.GetChangeCounter();
    }

    // Update is called once per frame
    void Update() {
        if (scoreManager == null) {
            Debug.LogError(
                "You forgot to add the score manager component to a game object!");
            return;
        }

        // The counter rises on SetScore and Reset, so the list is rebuilt only after one of those.
        if (scoreManager.GetChangeCounter() == lastChangeCounter) {
            // No change, skip the list update
            return;

        } else {
            // Remember the state of the score list
            lastChangeCounter = scoreManager.GetChangeCounter();

            // Remove everything from the scorelist
            while (transform.childCount > 0) {
                Transform child = transform.GetChild(0);
                // Destroy waits until the end of the frame, so the child is detached first.
                // Otherwise childCount never drops and this loop never ends.
                child.SetParent(null);
                GameObject.Destroy(child.gameObject);
            }

            // Re-populate the score list
            string[] names = scoreManager.GetPlayerNames();
            foreach(string name in names) {
				//create the game object
				GameObject playerScore = Instantiate(_playerScoreItem);
				//set parent
				playerScore.transform.SetParent(transform);
				
				//find a child title and set its value
				playerScore.transform.Find("txtPSIPlayerName").GetComponent<Text>().text = name;
				//find a child title and set its value
				playerScore.transform.Find("txtPSIPlayerScore").GetComponent<Text>().text = scoreManager.GetScore(name);
            }
        }
    }
	
	/// <summary>
	/// Adds rows without removing existing ones, in dictionary enumeration order.
	/// </summary>
	public void buildScoreList(Dictionary<string, string> playerScores){
		foreach (KeyValuePair<string, string> score in playerScores){
			GameObject playerScore = Instantiate(_playerScoreItem);
			playerScore.transform.SetParent(transform);
			playerScore.transform.Find("txtPSIPlayerName").GetComponent<Text>().text = score.Key;
			playerScore.transform.Find("txtPSIPlayerScore").GetComponent<Text>().text = score.Value;
		}
	}
}
