// One test for each thing the quiz client does, then the error paths they rest on: through the example's scene and
// the engine stand-in's frames in simulated time, against the quiz server's stand-in on 127.0.0.1 port 100.
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SocketSet;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class QuizClientTests : IDisposable {
	/// <summary>
	/// xUnit builds a new instance for each test, and BuildScene clears the engine's object list,
	/// so no objects carry over between tests.
	/// </summary>
	readonly MasterControlProgram game = Example.BuildScene();
	readonly string survey = Path.Combine(Path.GetTempPath(), "quiz.txt");
	QuizServer server;

	// The client's socket is static: each test ends by disconnecting it, which leaves a fresh one for the next.
	public QuizClientTests() {
		ClientSocket._serverAddress = "127.0.0.1";
		// Each answer's points follow its text, so on Q one answer 2 is worth 20 and answer 3 is
		// worth 30, and on Q two answer 1 is worth 1.
		File.WriteAllLines(survey, new[] { "Q one:10:A:20:B:30:C:40:D:50:E:60:F", "Q two:1:G:2:H:3:I:4:J:5:K:6:L" });
	}

	public void Dispose() {
		ClientSocket.DisconnectSocket();
		// The null check covers tests that never call Serve.
		server?.Stop();
	}

	/// <summary>
	/// The server holds each player's first question until this many players have joined the game.
	/// </summary>
	void Serve(int players = 1) {
		server = new QuizServer(players, survey);
		server.Start();
	}

	void Connect() {
		game.inputGameName.text = "quiz";
		game.InitializeObjects();
		game.ConnectToServer();
	}

	/// <summary>
	/// This runs seconds times 50 frames, so Run(9.9) runs 495 frames. Math.Round keeps a product
	/// such as 71 * 0.02 * 50 from being cut down to 70 by floating-point error.
	/// </summary>
	static void Run(double seconds) {
		for (int i = 0; i < Math.Round(seconds * 50); i++) {
			Engine.Frame(0.02f);
		}
	}

	static string Text(GameObject o) {
		return o.GetComponent<Text>().text;
	}

	string[] Rows() {
		Transform rows = game.scorePanel.transform;
		return Enumerable.Range(0, rows.childCount).Select(rows.GetChild)
			.Select(r => Text(r.Find("txtPSIPlayerName").gameObject) + ":" + Text(r.Find("txtPSIPlayerScore").gameObject)).ToArray();
	}

	/// <summary>
	/// This sends one request and reads one reply in a single Receive. It relies on the reply
	/// arriving whole and fitting in 1024 bytes.
	/// </summary>
	static string Ask(Socket player, string request) {
		player.Send(Encoding.ASCII.GetBytes(request));
		byte[] reply = new byte[1024];
		return Encoding.ASCII.GetString(reply, 0, player.Receive(reply));
	}

	/// <summary>
	/// A player on the raw protocol joins game quiz. The server names players by join order, so the
	/// first to join is Player1.
	/// </summary>
	static Socket Join() {
		Socket player = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		player.Connect("127.0.0.1", 100);
		Ask(player, "game:quiz");
		return player;
	}

	[Fact]
	public void SplashGivesWayToTheConnectPanelOnceAfterTenSeconds() {
		SplashPanelTextScript splash = GameObject.FindObjectOfType<SplashPanelTextScript>();
		// 9.9 seconds still shows the splash text. By 10.1 seconds it has given way, and ten more
		// seconds change nothing.
		Run(9.9);
		Assert.True(splash.splashPanelText.activeSelf);
		Run(0.2);
		Assert.False(splash.splashPanelText.activeSelf);
		Assert.True(splash.gameConnectPanel.activeSelf);
		Run(10);
		Assert.False(splash.splashPanelText.activeSelf);
		Assert.True(splash.gameConnectPanel.activeSelf);
	}

	[Fact]
	public void SpinnerTurnsEachFrameAndWrapsWithinAFullTurn() {
		RectTransform image = GameObject.FindObjectOfType<RotateImage>().ImageToRotate;
		Run(0.02);
		// Quaternion equality is field by field, and Euler(0, 0, 355) differs in sign from the
		// same turn written as -5 degrees. After the 71 further frames the angle must therefore
		// land on 355 exactly.
		Assert.Equal(Quaternion.Euler(0, 0, 355), image.rotation);
		Run(71 * 0.02);
		Assert.Equal(Quaternion.Euler(0, 0, 355), image.rotation);
	}

	[Fact]
	public void TabShowsOrHidesTheScoreboard() {
		// The scoreboard starts shown, so the first Tab frame hides it. The plain frame in between
		// checks that the hide holds without a key.
		Engine.Frame(0.02f, KeyCode.Tab);
		Run(0.02);
		Assert.False(game.scorePanelContainer.activeSelf);
		Engine.Frame(0.02f, KeyCode.Tab);
		Assert.True(game.scorePanelContainer.activeSelf);
	}

	[Fact]
	public void ScoreListRebuildsItsRowsOnTheFrameAfterAChange() {
		ScoreManager scores = GameObject.FindObjectOfType<ScoreManager>();
		// This first frame runs Start on the scripts before any score is set.
		Run(0.02);
		scores.SetScore("Ann", "9");
		scores.SetScore("Bob", "10");
		Assert.Empty(Rows());
		Run(0.02);
		// Bob's 10 comes above Ann's 9, which a descending comparison of the score strings would
		// put the other way round.
		Assert.Equal(new[] { "Bob:10", "Ann:9" }, Rows());
		Assert.Equal("0", scores.GetScore("Cat"));
		scores.Reset();
		Run(0.02);
		Assert.Empty(Rows());
	}

	[Fact]
	public void ScoreListWithoutAScoreManagerLogsItsError() {
		GameObject.Destroy(GameObject.FindObjectOfType<ScoreManager>().gameObject);
		TextWriter engineLog = Console.Error;
		StringWriter log = new StringWriter();
		// Engine.Send logs a script's exception through Debug.LogError to standard error, so
		// redirecting standard error captures the message.
		Console.SetError(log);
		Run(0.02);
		Console.SetError(engineLog);
		Assert.Contains("You forgot to add the score manager component", log.ToString());
	}

	[Fact]
	public void StartingASessionShowsItsTextsAndOpensTheQuestionPanel() {
		game.inputGameName.text = "quiz";
		game.InitializeObjects();
		Assert.Equal(new[] { "0", "Not Established", "quiz", "Not Connected" },
			new[] { game.txtPlayerScore, game.txtPlayerName, game.txtGameName, game.txtNetStat }.Select(Text));
		Assert.True(game.questionPanel.activeSelf);
	}

	[Fact]
	public void ConnectFailsWithoutAServerAndTheResetButtonConnectsOnceItRuns() {
		// No server is running yet, so this connect fails. The second connect then shows the reset
		// button, and only the third, after Serve, connects.
		Connect();
		Assert.Equal("Failed to Connect to Server", Text(game.txtNetStat));
		game.ConnectToServer();
		Assert.True(game.btnResetCon.activeSelf);
		Serve();
		game.ConnectToServer();
		Assert.Equal("Connected - Playing Game", Text(game.txtNetStat));
		Assert.Equal("Q one", game.question.text);
	}

	[Fact]
	public void JoiningShowsThePlayerTheServerGave() {
		Serve();
		Connect();
		Assert.Equal("Player1", Text(game.txtPlayerName));
		Assert.Equal("quiz", Text(game.txtGameName));
		Assert.Equal("Awaiting 1st question...", game.waitingMessage.text);
	}

	[Fact]
	public void AGameAlreadyUnderwayDeniesEntryAfterTheReset() {
		// Connecting before Serve leaves the client unjoined. The raw player then joins as
		// Player1, and its first question starts the one-player game, so the client's join comes
		// back closed.
		Connect();
		Serve();
		using Socket first = Join();
		Ask(first, "question:quiz:q0:0:quiz:Player1");
		game.ConnectToServer();
		Assert.Equal("Entry denied. The quiz Game already underway.", Text(game.txtNetStat));
		Assert.True(game.btnResetCon.activeSelf);
		Assert.True(game.scorePanelContainer.activeSelf);
	}

	[Fact]
	public void EachQuestionIsTimedAndOnlyTheChosenAnswerIsReported() {
		Serve();
		Connect();
		Assert.Equal(new[] { "1: A", "2: B", "3: C", "4: D", "5: E", "6: F" }, game.btn.Select(b => b.text));
		Run(1);
		// After one second of frames the timer shows 24.
		Assert.Equal("24", game.timer.text);
		game.answerQuestion(2);
		// The loop allows up to 30 seconds of frames. Because the timer reads 00 when the question
		// changes, the next question arrives when the time runs out, not when the answer is
		// clicked.
		for (int frame = 0; frame < 1500 && game.question.text == "Q one"; frame++) {
			Engine.Frame(0.02f);
		}
		Assert.Equal("Q two", game.question.text);
		Assert.Equal("00", game.timer.text);
		Run(26);
		// Only answer 2 on Q one was reported, so the total is 20.
		Assert.Equal(new[] { "Player1:20" }, Rows());
	}

	[Fact]
	public void OnlyTheFirstClickOnAQuestionCounts() {
		Serve();
		Connect();
		game.answerQuestion(3);
		game.answerQuestion(6);
		// The second click is ignored, so the score stays at the 30 of answer 3. Answer 1 on Q two
		// then adds 1.
		Assert.Equal("30", Text(game.txtPlayerScore));
		Run(26);
		game.answerQuestion(1);
		Assert.Equal("31", Text(game.txtPlayerScore));
	}

	[Fact]
	public void TheFinalScoreboardShowsEveryPlayersTotalFromTheServer() {
		Serve(2);
		using Socket rival = Join();
		// The rival joined first as Player1. The server holds its first question until the client
		// joins as Player2, and its reported 40 and 6 make 46.
		Task<string> rivalPlays = Task.Run(() => {
			Ask(rival, "question:quiz:q0:0:quiz:Player1");
			Ask(rival, "question:quiz:01:40:quiz:Player1");
			return Ask(rival, "question:quiz:02:6:quiz:Player1");
		});
		Connect();
		// Result blocks until the rival has played both questions and received score.
		Assert.Equal("score", rivalPlays.Result);
		game.answerQuestion(1);
		Run(51);
		Assert.False(game.playPanel.activeSelf);
		Assert.False(game.questionPanel.activeSelf);
		Assert.Equal("--", game.timer.text);
		Assert.True(game.scorePanelContainer.activeSelf);
		Assert.Equal(new[] { "Player1:46", "Player2:10" }, Rows());
	}

	[Fact]
	public void TheServerGoingAwayEndsTheRoundAsOnScore() {
		Serve();
		Connect();
		// With the server stopped, the round ends after the question time runs out, with the same
		// panels as a final score but no rows.
		server.Stop();
		Run(26);
		Assert.False(game.questionPanel.activeSelf);
		Assert.Equal("--", game.timer.text);
		Assert.True(game.scorePanelContainer.activeSelf);
		Assert.Empty(Rows());
	}

	[Fact]
	public void PanelButtonsShowAndHideTheirPanels() {
		// Credits and instructions start hidden and the scoreboard starts shown, so each toggle
		// flips its panel.
		game.toggleCredits();
		game.toggleInstructions();
		game.toggleScorePanel();
		Assert.Equal(new[] { true, true, false }, new[] { game.creditPanel, game.instructionsPanel, game.scorePanelContainer }.Select(p => p.activeSelf));
		game.toggleCredits();
		game.toggleInstructions();
		game.toggleScorePanel();
		Assert.Equal(new[] { false, false, true }, new[] { game.creditPanel, game.instructionsPanel, game.scorePanelContainer }.Select(p => p.activeSelf));
	}

	[Fact]
	public void QuittingClosesTheConnectionAndAReconnectOpensANewOne() {
		Serve();
		Connect();
		// Quit sends OnApplicationQuit to the active scripts. After it, the client's requests
		// report the connection as closed, and LoopConnect opens a new connection.
		Engine.Quit();
		Assert.Equal("Connection Closed", ClientSocket.SendRequest("scores:quiz"));
		Assert.Equal("Connected to Server", ClientSocket.LoopConnect());
	}
}
