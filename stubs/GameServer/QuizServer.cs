// The quiz server's stand-in, not the real server: it serves the client's protocol on 127.0.0.1 port 100,
// one thread a connection, each Receive one request answered with one reply, in ASCII.
// A survey file has one question a line, TEXT:P1:T1:...:P6:T6; the survey's name is the file's name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class QuizServer {
	class Game {
		public readonly List<string> players = new List<string>();
		public readonly List<int> totals = new List<int>();
		public bool started;
	}

	readonly int players;
	readonly string survey;
	readonly string[][] questions;
	readonly Dictionary<string, Game> games = new Dictionary<string, Game>();
	readonly List<Socket> connections = new List<Socket>();
	TcpListener listener;

	/// <summary>A game starts once it has players players.</summary>
	public QuizServer(int players, string surveyFile) {
		this.players = players;
		survey = Path.GetFileNameWithoutExtension(surveyFile);
		questions = File.ReadAllLines(surveyFile).Where(l => l.Trim() != "").Select(l => l.Split(':')).ToArray();
	}

	static void Main(string[] args) {
		QuizServer server = new QuizServer(args.Length > 0 ? int.Parse(args[0]) : 1,
			args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "sample.txt"));
		server.Start();
		Console.WriteLine("Quiz server stand-in on 127.0.0.1:100: survey " + server.survey + ", "
			+ server.questions.Length + " questions, " + server.players + " players a game");
		Thread.Sleep(Timeout.Infinite);
	}

	public void Start() {
		listener = new TcpListener(IPAddress.Loopback, 100);
		listener.Start();
		new Thread(Accept) { IsBackground = true }.Start();
	}

	/// <summary>Stops listening and closes every connection.</summary>
	public void Stop() {
		listener.Stop();
		lock (connections) {
			connections.ForEach(c => c.Close());
		}
	}

	void Accept() {
		try {
			while (true) {
				Socket connection = listener.AcceptSocket();
				lock (connections) {
					connections.Add(connection);
				}
				new Thread(() => Serve(connection)) { IsBackground = true }.Start();
			}
		} catch (Exception e) when (e is SocketException || e is InvalidOperationException) {
			// Stop ends the listener, while it waits or between two connections.
		}
	}

	void Serve(Socket connection) {
		byte[] buffer = new byte[1024];
		try {
			int received;
			while ((received = connection.Receive(buffer)) > 0) {
				string reply = Answer(Encoding.ASCII.GetString(buffer, 0, received).Split(':'));
				connection.Send(Encoding.ASCII.GetBytes(reply));
			}
		} catch (SocketException) {
		} catch (ObjectDisposedException) {
			// Stop closed the connection.
		}
	}

	string Answer(string[] request) {
		lock (games) {
			Game game;
			if (request[0] == "game") {
				if (!games.TryGetValue(request[1], out game)) {
					games[request[1]] = game = new Game();
				}
				string name = "Player" + (game.players.Count + 1);
				if (game.started) {
					return name + ":x:" + request[1] + ":x:closed";
				}
				game.players.Add(name);
				game.totals.Add(0);
				Monitor.PulseAll(games);
				return name + ":x:" + request[1] + ":x:" + survey;
			}
			if (request[0] == "scores") {
				games.TryGetValue(request[1], out game);
				return "scores" + (game == null ? "" : string.Concat(game.players.Select((p, i) => ":" + p + ":" + game.totals[i])));
			}
			// question:SURVEY:QID:POINTS:GAME:PLAYER
			int player = games.TryGetValue(request[4], out game) ? game.players.IndexOf(request[5]) : -1;
			if (player < 0) {
				return "score";
			}
			int next = 0;
			if (request[2] == "q0") {
				while (game.players.Count < players) {
					Monitor.Wait(games);
				}
				game.started = true;
			} else {
				game.totals[player] += int.Parse(request[3]);
				next = int.Parse(request[2]);
			}
			if (next >= questions.Length) {
				return "score";
			}
			string[] question = questions[next];
			return "sq" + (next + 1).ToString("00") + ":" + question[0]
				+ string.Concat(Enumerable.Range(0, 6).Select(i => ":a:" + question[1 + 2 * i] + ":" + question[2 + 2 * i]));
		}
	}
}
