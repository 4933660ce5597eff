// The example, which does the engine's part for the scene that is not written here: it builds the scene's
// objects in code, runs frames in real time, turns typed lines into clicks and the Tab key, and prints what
// the screen shows as it changes. Its first argument is the quiz server's address, 127.0.0.1 when none.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using SocketSet;
using UnityEngine;
using UnityEngine.UI;

public static class Example {
	static readonly Dictionary<string, string> buttons = new Dictionary<string, string> {
		{ "start", "InitializeObjects" }, { "connect", "ConnectToServer" }, { "credits", "toggleCredits" },
		{ "instructions", "toggleInstructions" }, { "scores", "toggleScorePanel" }
	};

	static void Main(string[] args) {
		ClientSocket._serverAddress = args.Length > 0 ? args[0] : "127.0.0.1";
		MasterControlProgram game = BuildScene();
		BlockingCollection<string> typed = new BlockingCollection<string>();
		new Thread(() => {
			string line;
			while ((line = Console.ReadLine()) != null) {
				typed.Add(line);
			}
			typed.CompleteAdding();
		}) { IsBackground = true }.Start();

		Dictionary<GameObject, string> screen = new Dictionary<GameObject, string>();
		Stopwatch clock = Stopwatch.StartNew();
		for (long frame = 1; ; frame++) {
			List<KeyCode> keys = new List<KeyCode>();
			while (typed.TryTake(out string line)) {
				string[] words = line.Trim().Split(' ', 2);
				if (words[0] == "quit") {
					Engine.Quit();
					return;
				} else if (words[0] == "tab") {
					keys.Add(KeyCode.Tab);
				} else if (words[0] == "name") {
					game.inputGameName.text = words.Length > 1 ? words[1] : "";
				} else if (int.TryParse(words[0], out int answer) && answer >= 1 && answer <= 6) {
					Engine.Send(game, "answerQuestion", answer);
				} else if (buttons.TryGetValue(words[0], out string method)) {
					Engine.Send(game, method);
				} else {
					Console.WriteLine("unknown command: " + line);
				}
			}
			Engine.Frame(0.02f, keys.ToArray());
			Show(screen);
			if (typed.IsCompleted) {
				Engine.Quit();
				return;
			}
			Thread.Sleep((int)Math.Max(0, frame * 20 - clock.ElapsedMilliseconds));
		}
	}

	/// <summary>
	/// Prints a line for each object that shows or hides, and for each text on a shown object that appears or changes.
	/// </summary>
	static void Show(Dictionary<GameObject, string> screen) {
		foreach (GameObject o in Engine.objects) {
			Text text = o.GetComponent<Text>();
			bool shown = o.activeInHierarchy;
			string now = text == null ? o.name + (shown ? " shown" : " hidden") : shown ? o.name + ": " + text.text : null;
			screen.TryGetValue(o, out string was);
			if (now != null && now != was && (was != null || shown)) {
				Console.WriteLine(now);
			}
			screen[o] = now;
		}
	}

	/// <summary>
	/// Loads a fresh scene with every object and public field that the scripts use, in the starting states
	/// that their toggles imply.
	/// </summary>
	public static MasterControlProgram BuildScene() {
		Engine.objects.Clear();
		GameObject canvas = Add("Canvas", null);
		MasterControlProgram game = canvas.AddComponent<MasterControlProgram>();
		Add("ScoreManager", null).AddComponent<ScoreManager>();

		game.splashPanel = Add("splashPanel", canvas);
		SplashPanelTextScript splash = game.splashPanel.AddComponent<SplashPanelTextScript>();
		splash.splashPanelText = Add("splashPanelText", game.splashPanel);
		splash.gameConnectPanel = Add("gameConnectPanel", game.splashPanel, false);
		game.inputGameName = Label("inputGameName", splash.gameConnectPanel);
		canvas.AddComponent<RotateImage>().ImageToRotate = (RectTransform)Add("spinner", game.splashPanel).transform;

		game.btnResetCon = Add("btnResetCon", canvas, false);
		game.waitingPanel = Add("waitingPanel", canvas, false);
		game.waitingMessage = Label("waitingMessage", game.waitingPanel);
		game.instructionsPanel = Add("instructionsPanel", canvas, false);
		Label("instructionsText", game.instructionsPanel);
		game.creditPanel = Add("creditPanel", canvas, false);
		Label("creditText", game.creditPanel);

		game.questionPanel = Add("questionPanel", canvas, false);
		game.txtPlayerName = Label("txtPlayerName", game.questionPanel).gameObject;
		game.txtGameName = Label("txtGameName", game.questionPanel).gameObject;
		game.txtPlayerScore = Label("txtPlayerScore", game.questionPanel).gameObject;
		game.txtNetStat = Label("txtNetStat", game.questionPanel).gameObject;
		game.playPanel = Add("playPanel", game.questionPanel, false);
		game.question = Label("question", game.playPanel);
		game.btn = new Text[6];
		for (int i = 0; i < 6; i++) {
			game.btn[i] = Label("btn" + (i + 1), game.playPanel);
		}
		game.timer = Label("timer", canvas);

		game.scorePanelContainer = Add("scorePanelContainer", canvas);
		canvas.AddComponent<WindowManager>().scoreBoard = game.scorePanelContainer;
		game.scorePanel = Add("scorePanel", game.scorePanelContainer);
		// The row template stays out of sight under a hidden holder, as a prefab stays out of the scene.
		GameObject row = Add("PlayerScoreItem", Add("prefabs", null, false));
		Label("txtPSIPlayerName", row);
		Label("txtPSIPlayerScore", row);
		game.scorePanel.AddComponent<ScoreList>()._playerScoreItem = row;
		return game;
	}

	static GameObject Add(string name, GameObject parent, bool shown = true) {
		GameObject o = new GameObject(name);
		o.transform.SetParent(parent?.transform);
		o.SetActive(shown);
		return o;
	}

	static Text Label(string name, GameObject parent) {
		return Add(name, parent).AddComponent<Text>();
	}
}
