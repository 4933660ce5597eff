using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class ScoreManager : MonoBehaviour {
    public static ScoreManager current;

    //Stores the username of the player and the score that they have
    public Dictionary<string, string> playerScores;
    private int changeCounter;

    //Use this for initialization
    void Start() {

    }

    /// <summary>
    /// Creates the dictionary lazily, so the null left by Reset is replaced on the next read or
    /// write.
    /// </summary>
    void Init(){
            if(playerScores != null) {
				return;
            }
            playerScores = new Dictionary<string, string>();
        
    }
    
    /// <summary>
    /// Bumps the counter so ScoreList rebuilds with an empty list.
    /// </summary>
    public void Reset() {
        changeCounter++;
        playerScores = null;
    }
    
    //Awake is called before start
    void Awake() {
        
    }

    //The string return value is the value for the player's score
    public string GetScore(string username) {
        Init();
        if (!playerScores.ContainsKey(username)) {
            return "0";
        }
        return playerScores[username];
    }

    //Sets the score for the player
    public void SetScore(string username, string value){
        Init();
        changeCounter++;
        playerScores[username] = value;
    }

    public string[] GetPlayerNames() {
        Init();
		// Sorts ascending by the score string, not by number, so "10" comes before "9".
		return playerScores.Keys.OrderBy(n => GetScore(n)).ToArray();
    }

    public int GetChangeCounter() {
        return changeCounter;
    }
    
}
