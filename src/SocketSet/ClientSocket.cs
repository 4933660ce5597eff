/*
 * Keeps one process-wide TCP connection to the game server and exchanges ASCII text requests and
 * replies over it. LoopConnect makes a bounded number of connect attempts and records the result
 * in _connected for callers. SendRequest sends one request and reads one reply, turning socket
 * errors into "Connection Closed". DisconnectSocket closes the socket and puts a fresh one in its
 * place, so a later LoopConnect can try again.
 */
using System;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

namespace SocketSet {
	public static class ClientSocket {
        public static string _serverAddress = "203.0.113.10";
		public static bool _connected = false;
        private static Socket _clientSocket = new Socket(AddressFamily.InterNetwork,
            SocketType.Stream, ProtocolType.Tcp);

        public static string LoopConnect() {
            int attempts = 0;

            // attempts is checked before it is incremented, so there are at most six Connect
            // calls; the loop stops early once connected.
            while (!_clientSocket.Connected && attempts <= 5) {
                try {
                    attempts++;
                    _clientSocket.Connect(_serverAddress, 100);
                    _connected = true;
                } catch (SocketException) {
                    _connected = false;
                }
            }
            
            if(_connected){
                return "Connected to Server";
            } else 
                return "Failed to Connect to Server";
        }

        /// <summary>
        /// Socket errors during shutdown are logged and ignored. The socket is then closed, and a fresh
        /// one is left for the next LoopConnect.
        /// </summary>
        public static void DisconnectSocket() {
            try {
                _clientSocket.Shutdown(SocketShutdown.Both);
            } catch (Exception e) {
                Debug.Log("An error occurred trying to disconnect the socket.");
            }
            _clientSocket.Close();
            _clientSocket = new Socket(AddressFamily.InterNetwork,
                SocketType.Stream, ProtocolType.Tcp);
        }

        public static string SendRequest(string req) {
            string response = string.Empty;
            try {
                if (_clientSocket.Connected) {
                    byte[] request = Encoding.ASCII.GetBytes(req);
                    //send the request
                    _clientSocket.Send(request);
                    
                    //receive the respsonse
                    byte[] buffer = new byte[1024];
                    // A single Receive reads at most 1024 bytes, so the reply is whatever arrived
                    // in that one call.
                    int rec = _clientSocket.Receive(buffer);
                    
                    response = Encoding.ASCII.GetString(buffer, 0, rec);
                } else {
                    // Callers get this text instead of an exception and parse it like any other
                    // reply.
                    response = "Connection Closed";
                }
            } catch (SocketException e) {
                response = "Connection Closed";
            }
			return response;
		}
	}
}
