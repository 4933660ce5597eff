/*
 * Runs a networked quiz client. It reads a game name from the UI, connects through the shared
 * ClientSocket and joins that game, then requests questions until the server answers with "score"
 * and the scoreboard is fetched and shown. Static fields hold the session identity (player, game,
 * survey, current question id) and the point value of each answer, and every question request
 * sends them back. A FixedUpdate countdown drives the loop: when it expires, the next request
 * reports the points of the chosen answer. InitializeObjects must run before ConnectToServer,
 * because it caches the Text components and the requested game name.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Net.Sockets;

using SocketSet;

public class MasterControlProgram : MonoBehaviour {

    private static string _playerName = String.Empty;
    private static string _gameName = String.Empty;
    private static string _surveyName = String.Empty;
    private static string _questionName = "q0";
    /// <summary>
    /// Slot 0 always holds "0" and stands for no answer chosen. DisplayQuestion fills slots 1 to 6
    /// with the points of each answer button, so answerNumber indexes this array directly.
    /// </summary>
    private static string[] _score = { "0", "0", "0", "0", "0", "0", "0" };
    /// <summary>
    /// Seconds allowed for each question.
    /// </summary>
    private float timerAmount = 25f;

	// Make gameObject accessible
    public GameObject btnResetCon;
	public GameObject waitingPanel;
	public GameObject instructionsPanel;
	public GameObject creditPanel;
	public GameObject scorePanelContainer;
	public GameObject scorePanel;
	public GameObject splashPanel;
	public GameObject questionPanel;
	public GameObject playPanel;
	
	public GameObject txtPlayerName;
	public GameObject txtGameName;
	public GameObject txtPlayerScore;
	public GameObject txtNetStat;

	public Text waitingMessage;
    public Text timer;
    public Text inputGameName;
    public Text question;
    public Text[] btn;

    private Text playerScore;
    private Text playerName;
    private Text gameName;
    private Text netStat;

    /// <summary>
    /// Set by the first click on an answer, so later clicks on the same question are ignored.
    /// </summary>
    private bool _questionAnswered;
    private string requestedGame = string.Empty;
    private bool _timerRunning;
    private float hourGlass;
    /// <summary>
    /// Button chosen for the current question, or 0 if none was chosen; its _score entry goes out
    /// with the next request.
    /// </summary>
    private int answerNumber;

    void FixedUpdate() {
        if (_timerRunning) {
            if (hourGlass >= 0) {
                displayLevelTimer(hourGlass);
                hourGlass -= Time.deltaTime;
            } else {
                _timerRunning = false;
                hourGlass = timerAmount;

                // The request runs before answerNumber is reset, so the server gets the points of
                // the question that just ended.
                if(DisplayQuestion(getQuestion(answerNumber)).Equals("score")) {
                    Debug.Log("DisplayScores()");
                    togglePlayPanel();

                    _timerRunning = false;
                    // An exact zero makes displayLevelTimer show "--" instead of a number.
                    hourGlass = 0;
                    displayLevelTimer(hourGlass);
                    getScores();
                    toggleSplashandQuestion();
                } else {
                    // DisplayQuestion has already restarted the timer; this re-opens answering for
                    // the new question, with no answer chosen yet.
                    _questionAnswered = false;
                    answerNumber = 0;
                }
            }
        }
    }

    //-----------------------------
    public void InitializeObjects(){
        Debug.Log("InitializeObjects:Begin");
        requestedGame = inputGameName.text;
        playerScore = txtPlayerScore.GetComponent<Text>();
        playerName = txtPlayerName.GetComponent<Text>();
        gameName = txtGameName.GetComponent<Text>();
        netStat = txtNetStat.GetComponent<Text>();

        playerScore.text = "0";
        playerName.text = "Not Established";
        gameName.text = requestedGame;
        setConnectionStatus("Not Connected");
        
        // This flips the panel's visibility rather than setting it, so the result depends on its
        // current state.
        toggleSplashandQuestion();

        // These fields are static and outlive this component, so a new round must clear them by
        // hand.
        for (int i = 0; i < _score.Length; i++){
            _score[i] = "0";
        }
        _playerName = string.Empty;
        _gameName = string.Empty;
        _surveyName = string.Empty;
        _questionName = "q0";
        hourGlass = timerAmount;
        answerNumber = 0;
        _questionAnswered = false;
    }


    public void ConnectToServer() {
        Debug.Log("ConnectToServer:Begin");
        setConnectionStatus("Attempting Connection...");
        // LoopConnect returns the status text, and ClientSocket._connected is read next to choose
        // the branch.
        setConnectionStatus(ClientSocket.LoopConnect());

        if (! ClientSocket._connected) {
            btnResetCon.SetActive(true);
        } else {
            waitingMessage.text = "Awaiting Additional Players";
            JoinGame("game:" + requestedGame);
            // JoinGame sets the survey name to "closed" when entry is denied; returning here stops
            // before any question is requested.
            if (_surveyName.ToLower().Equals("closed")) {
                return;
            }
            toggleScorePanel();
            toggleWaitingPanel(false);
            // The first request uses answerNumber 0, so it reports a score of "0".
            DisplayQuestion(getQuestion(answerNumber));
        }

    }

    private void JoinGame(string req) {
        Debug.Log("request sent: " + req);
        string response = ClientSocket.SendRequest(req);
        
        
        Debug.Log("response Received: " + response);
        processGameReqResponse(response);

        if (_surveyName.ToLower().Equals("closed")) {
            setConnectionStatus("Entry denied. The " + requestedGame + " Game already underway.");
            waitingMessage.text = "Game already underway";
            btnResetCon.SetActive(true);
        } else {
            playerName.text = _playerName;
            gameName.text = _gameName;
            setConnectionStatus("Awaiting 1st question...");
            waitingMessage.text = "Awaiting 1st question...";
        }
        

    }

    //-----------------------
    private static string getQuestion(int answerNumber){
        Debug.Log("getQuestion:answerNumber=" + answerNumber);
        string delimiter = ":";
        // Example request: survey "s1", question "q0", no answer, game "g", player "p" gives
        // "question:s1:q0:0:g:p".
        string req = "question" + delimiter + _surveyName + delimiter + _questionName + delimiter
            + _score[answerNumber] + delimiter + _gameName + delimiter + _playerName;
        Debug.Log("getQuestion:req=" + req);
        string response = ClientSocket.SendRequest(req);
        Debug.Log("getQuestion:response=" + response);

        return response;
    }

    private string DisplayQuestion(string response) {
        string[] fields = ParseString(response);
        // A first field of "score" means the server has no more questions.
        if (fields[0].Equals("score")) {
            return "score";
        }

        try {
            // The question id is characters 2 and 3 of the first field, so "xx07" gives "07". A
            // field shorter than four characters throws, and the catch below ends the game.
            char[] questionId = fields[0].ToCharArray();
            _questionName = questionId[2].ToString() + questionId[3].ToString();
            
            setConnectionStatus("Connected - Playing Game");
            if(!playPanel.activeSelf){
                togglePlayPanel();
            }
            question.text = fields[1];

            // fields[1] is the question text. For answer i, fields[i*3] holds its points and
            // fields[i*3+1] its label, so answer 2 uses fields 6 and 7. A shorter response throws
            // and ends the game.
            for (int i = 1; i < _score.Length; i++) {
                _score[i] = fields[i * 3];
                btn[i-1].text = i + ": " + fields[i*3+1];
            }

            hourGlass = timerAmount;
            _timerRunning = true;
            return response;
        } catch (Exception e){
            return "score";
        }
    }

    //------------------------------
    private static string[] ParseString(string stringToParse){
        char delimiter = ':';
        // Fields are split on every colon, so no value can itself contain one.
        return stringToParse.Split(delimiter);
    }

    //------------------------------
	public void setConnectionStatus(String status){
		netStat.text = status;
	}

    //------------------------------
	public void toggleSplashandQuestion(){
		questionPanel.SetActive(!questionPanel.activeSelf);
	}

    //------------------------------
    private void togglePlayPanel() {
        playPanel.SetActive(!playPanel.activeSelf);
    }

    //------------------------------
    public void answerQuestion(int btnNumber){
        // btnNumber should be 1 to 6 so that it indexes this question's points in _score. The
        // total is only updated locally in the display.
        if(!_questionAnswered){
            _questionAnswered = true;
            answerNumber = btnNumber;
            Debug.Log(btnNumber.ToString());
            // The running total exists only as the displayed text and is parsed again on each
            // answer.
            int localScore = int.Parse(playerScore.text);
            localScore += int.Parse(_score[btnNumber]);
            playerScore.text = localScore.ToString();
        }
    }

    //-------------------------------
    private static string processGameReqResponse(string response) {
        Debug.Log("processGameReqResponse:Looking for GameName to be closed");
        string[] fields = ParseString(response);
        _playerName = fields[0];
        _gameName = fields[2];
        _surveyName = fields[4];
        Debug.Log("processGameReqResponse:_gameName:" + _gameName);
        return String.Empty;
    }

    //---------------------------
    public void displayLevelTimer(float theTime) {
        // Only seconds are shown, as two digits. For 12.7 seconds, min is 0 and sec is 12, giving
        // "12"; for 75 seconds, min is 1 and sec is 15.
        int min = Mathf.FloorToInt(theTime / 60f);
        int sec = Mathf.FloorToInt(theTime - (min * 60));
        string formattedText = string.Format("{0:00}", sec);

        if (theTime == 0) {
            timer.text = "--";
        } else {
            timer.text = formattedText;
        }
    }

    //-------------------------
    public void getScores() {
        // Request format is "scores:<game>".
        string response = ClientSocket.SendRequest("scores:" + _gameName);

        string[] fields = ParseString(response);
        DisplayScore(fields);

    }

    private void DisplayScore(string[] pResp) {
        Dictionary<string, string> scoreDictionary = new Dictionary<string, string>();

        // Field 0 is skipped, and name/score pairs start at field 1. A trailing unpaired field is
        // ignored, and a repeated name makes Dictionary.Add throw.
        for (int i = 1; i < pResp.Length - 1; i += 2) {
            scoreDictionary.Add(pResp[i], pResp[i + 1]);
        }
		
		scorePanelContainer.SetActive(!scorePanelContainer.activeSelf);
		
		scorePanel.GetComponent<ScoreList>().buildScoreList(scoreDictionary);
		
    }

    //-------------------
    public void toggleCredits(){
        creditPanel.SetActive(!creditPanel.activeSelf);
    }

    //-------------------
    public void toggleInstructions() {
        instructionsPanel.SetActive(!instructionsPanel.activeSelf);

    }
    
    public void toggleScorePanel() {
        scorePanelContainer.SetActive(!scorePanelContainer.activeSelf);
    }

    public void toggleWaitingPanel(bool visible) {
        waitingPanel.SetActive(visible);
    }

    /// <summary>
    /// Closes the shared socket when the application quits.
    /// </summary>
    void OnApplicationQuit() {
        ClientSocket.DisconnectSocket();
    }
}
