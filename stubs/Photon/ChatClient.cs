// Stand-in for Photon Chat (ExitGames.Client.Photon, ExitGames.Client.Photon.Chat): the ChatClient talks to an
// in-process loopback chat server instead of Photon's cloud; answers reach the listener on the client's next Service().
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ExitGames.Client.Photon {
	public enum ConnectionProtocol { Udp }
	public enum DebugLevel { OFF, ERROR, WARNING, INFO, ALL }
}

namespace ExitGames.Client.Photon.Chat {
	public enum ChatState { ConnectedToFrontEnd, Disconnected }

	public class AuthenticationValues {
		public string UserId { get; set; }
	}

	public interface IChatClientListener {
		void DebugReturn(DebugLevel level, string message);
		void OnDisconnected();
		void OnConnected();
		void OnChatStateChange(ChatState state);
		void OnGetMessages(string channelName, string[] senders, object[] messages);
		void OnPrivateMessage(string sender, object message, string channelName);
		void OnSubscribed(string[] channels, bool[] results);
		void OnUnsubscribed(string[] channels);
		void OnStatusUpdate(string user, int status, bool gotMessage, object message);
	}

	public class ChatClient {
		// The loopback server: the clients connected, and each channel's subscribers.
		static readonly List<ChatClient> online = new List<ChatClient>();
		static readonly Dictionary<string, List<ChatClient>> channels = new Dictionary<string, List<ChatClient>>();

		readonly IChatClientListener listener;
		readonly ConcurrentQueue<Action> incoming = new ConcurrentQueue<Action>();
		public string UserId { get; private set; }

		public ChatClient(IChatClientListener listener, ConnectionProtocol protocol) { this.listener = listener; }

		/// <summary>
		/// This always succeeds and ignores appId; Photon can fail to authenticate and passes
		/// through more ChatState values before ConnectedToFrontEnd.
		/// </summary>
		public bool Connect(string appId, string appVersion, AuthenticationValues authValues) {
			UserId = authValues?.UserId;
			lock (online) online.Add(this);
			incoming.Enqueue(() => { listener.OnChatStateChange(ChatState.ConnectedToFrontEnd); listener.OnConnected(); });
			return true;
		}

		// Hands the listener what arrived before this call; what those answers cause waits for the next Service().
		public void Service() {
			Action answer;
			for (int n = incoming.Count; n > 0 && incoming.TryDequeue(out answer); n--) answer();
		}

		/// <summary>
		/// messagesFromHistory is ignored and no earlier messages are sent, whereas Photon delivers
		/// up to that many of the channel's last messages through OnGetMessages.
		/// </summary>
		public bool Subscribe(string[] channelNames, int messagesFromHistory) {
			lock (online) {
				foreach (string name in channelNames) {
					if (!channels.TryGetValue(name, out List<ChatClient> subscribers)) channels[name] = subscribers = new List<ChatClient>();
					if (!subscribers.Contains(this)) subscribers.Add(this);
				}
			}
			incoming.Enqueue(() => listener.OnSubscribed(channelNames, Array.ConvertAll(channelNames, name => true)));
			return true;
		}

		public bool PublishMessage(string channelName, object message) {
			ChatClient[] subscribers;
			lock (online) {
				if (!channels.TryGetValue(channelName, out List<ChatClient> list)) return false;
				subscribers = list.ToArray();
			}
			string sender = UserId;
			foreach (ChatClient to in subscribers) to.incoming.Enqueue(() => to.listener.OnGetMessages(channelName, new[] { sender }, new[] { message }));
			return true;
		}

		// Reaches the target and, as Photon does, the sender too.
		public bool SendPrivateMessage(string target, object message) {
			ChatClient to;
			lock (online) to = online.Find(c => c.UserId == target);
			if (to == null) return false;
			string sender = UserId, channelName = sender + ":" + target;
			to.incoming.Enqueue(() => to.listener.OnPrivateMessage(sender, message, channelName));
			if (to != this) incoming.Enqueue(() => listener.OnPrivateMessage(sender, message, channelName));
			return true;
		}

		public void Disconnect() {
			lock (online) {
				if (!online.Remove(this)) return;
				foreach (List<ChatClient> subscribers in channels.Values) subscribers.Remove(this);
			}
			incoming.Enqueue(() => { listener.OnChatStateChange(ChatState.Disconnected); listener.OnDisconnected(); });
		}
	}
}
