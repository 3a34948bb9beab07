using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using WebSocketSharp;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Brameren {

	public class ServerMessenger : MonoBehaviour {

		const long RECONNECT_INTERVAL = 5L; // seconds
		const long PING_INTERVAL = 45000L; // milliseconds

		public event StatusCallback onConnect = delegate {};
		public event StatusCallback onDisconnect = delegate {};
		public event MaintenanceCallback onMaintenance = delegate {};
		public event StatusCallback onUpgradeClient = delegate {};
		public event PushMessageCallback onPushMessage = delegate {};

		public static bool localServer = false;
		public static string serverAddress = "wss://game-live.example";
		public static string serverForPublicIp = "http://game-live.example";

		WebSocket ws;
		string sessionId;
		bool sessionReady = false;
		public bool autoreconnect = true;
		public bool maintenance = false;
		public bool upgradeClient = false;
		public Dictionary<string,string> abTests = new Dictionary<string,string>();
		public string publicIp = null;
		bool announceDisconnect = false;
		float lastReconnectTime = 0;
		int messageIndex = 1;
		long lastIoTime = 0;
		long lastTickTime = 0;
		List<Message> messageQueue = new List<Message>();
		List<string> pendingReplies = new List<string>();
		List<PushMessage> pushQueue = new List<PushMessage>();

		void Awake() {
			ws = new WebSocket(serverAddress);
			ws.OnMessage += delegate(object sender, MessageEventArgs e) { OnMessage(e.Data); };
			ws.OnError += delegate(object sender, ErrorEventArgs e) { OnError(e.Message); };
			ws.OnOpen += delegate(object sender, EventArgs e) { OnConnect(); };
			ws.OnClose += delegate(object sender, CloseEventArgs e) { OnDisconnect(); };

			var baseDateSpan = DateTime.UtcNow - new DateTime(2010, 1, 1);
			sessionId = String.Format("{0}{1}", ((long)baseDateSpan.TotalMilliseconds).ToString("x4"), DeviceHelper.GetDeviceHash("").Substring(0, 7));
		}

		void Start() {
			StartCoroutine(FetchPublicIp());
			Connect();
		}

		void OnDestroy() {
			ws.Close();
		}

		public Boolean connected {
			get { return ws != null && ws.ReadyState == WebSocketState.Open && sessionReady; }
		}

		void Connect() {
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				return;
			}
			if (ws.ReadyState != WebSocketState.Closed && ws.ReadyState != WebSocketState.Connecting) {
				return;
			}
			Debug.Log("connecting to " + serverAddress);
			ws.Connect();
		}

		public void Disconnect() {
			if (ws.ReadyState != WebSocketState.Open && ws.ReadyState != WebSocketState.Connecting) {
				return;
			}
			Debug.Log("disconnecting from server");
			ws.Close();
		}

		void OnError(string error) {
			Debug.LogError(error);
		}

		void OnConnect() {
			announceDisconnect = false;
			Debug.Log("connected to server");

			var tzOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);

			var obj = new Json().BeginObject();
			obj.Name("sid").Value(sessionId);
			obj.Name("gid").Value("tmh");
			obj.Name("build").Value("16274");
			obj.Name("ver").Value("0.10.0");
			obj.Name("env").Value("production");
			obj.Name("stream").Value("live");
			obj.Name("os").Value(SystemInfo.operatingSystem);
			obj.Name("platform").Value(Application.platform.ToString());
			obj.Name("devmodel").EscapedValue(SystemInfo.deviceModel);
			obj.Name("devname").EscapedValue(DeviceHelper.GetDeviceName());
			obj.Name("devid").Value(DeviceHelper.GetDeviceId());
			obj.Name("lang").Value(Application.systemLanguage.ToString());
			obj.Name("tmz").Value(tzOffset.TotalHours);
			if (!String.IsNullOrEmpty(publicIp)) {
				obj.Name("ip").Value(publicIp);
			}
			obj.Name("android").Value(1L);

			obj.EndObject();

			var sessionMsg = GetMessageByIndex(Send("gu3session", obj, delegate(string error, List<ParseNode> recv) {
				if (error == "maintenance") {
					Disconnect();
					Debug.LogWarning("entering maintenance mode");
					OnMaintenance(true);
					return;
				}
				if (maintenance) {
					OnMaintenance(false);
				}
				if (error == "upgrade") {
					Disconnect();
					Debug.LogWarning("client must be upgraded");
					OnUpgradeClient();
					return;
				}
				if (error == null) {
					Debug.Log("connected to game server");
					sessionReady = true;
					ReadAbTests(recv);
					onConnect();
				}
			}));
			sessionMsg.priority = 100; // top priority!

			// resend all pending messages after connect
			RemoveAllMessagesById("gu3session");
			messageQueue.Insert(0, sessionMsg);
			ResendAllMessages();
		}

		void OnDisconnect() {
			sessionReady = false;
			announceDisconnect = true;
		}

		void OnMaintenance(bool on) {
			maintenance = on;
			onMaintenance(on);
		}

		void OnUpgradeClient() {
			upgradeClient = true;
			onUpgradeClient();
		}

		void OnMessage(string reply) {
			lastIoTime = TimeHelper.now;
			if (reply == "gu3pong") {
				return;
			}
			lock (pendingReplies) {
				pendingReplies.Add(reply);
			}
		}

		void OnReply(string reply) {
			Debug.Log("reply received: " + reply);

			int i;
			int index = 0;
			long ts = 0;
			List<ParseNode> payload = null;
			string error = null;
			string pushId = null;

			var root = Parse.Tree(reply);
			var nodes = root[0].value as List<ParseNode>;
			for (i = 0; i < nodes.Count; i++) {
				if (nodes[i].token != ParseToken.String) {
					continue;
				}
				switch (nodes[i].value as string) {
					case "id":
						pushId = (string) nodes[i + 1].value;
						break;
					case "index":
						index = (int) (long) nodes[i + 1].value;
						break;
					case "ts":
						ts = (long) nodes[i + 1].value;
						break;
					case "payload":
						payload = (List<ParseNode>) nodes[i + 1].value;
						break;
					case "error":
						error = (string) nodes[i + 1].value;
						break;
				}
			}

			if (payload == null) {
				payload = new List<ParseNode>();
			}

			if (ts > 0) {
				TimeHelper.SetServerTime(ts);
			}

			// this is a push message: queue for delivery
			if (index < 0 && !String.IsNullOrEmpty(pushId)) {
				var pushMessage = new PushMessage();
				pushMessage.id = pushId;
				pushMessage.payload = payload;
				pushQueue.Add(pushMessage);
				return;
			}

			for (i = 0; i < messageQueue.Count; i++) {
				if (messageQueue[i].index == index) {
					messageQueue[i].recvPayload = payload;
					messageQueue[i].error = error;
					if (messageQueue[i].stalled) {
						Debug.LogWarning("this was a stalled message");
					}
					break;
				}
			}

			if (i == messageQueue.Count) {
				Debug.LogError(String.Format("message not found {0}:{1}", pushId, index));
			}
		}

		public int Send(string id, Json payload, ReplyCallback cb = null) {
			var msg = new Message();

			msg.id = id;
			msg.index = messageIndex++;
			msg.priority = 0;
			msg.sentPayload = payload;
			msg.recvPayload = null;
			msg.cb = cb;
			msg.createdTime = lastTickTime;
			msg.sentTime = -1;
			msg.stalled = false;
			msg.noReply = (cb == null);

			msg.sentMsg = new Json().BeginObject()
				.Name("id").Value(msg.id)
				.Name("index").Value((long) msg.index);
			if (payload != null) {
				msg.sentMsg.Name("payload").Verbatim(payload.ToString());
			}
			if (msg.noReply) {
				msg.sentMsg.Name("noreply").Value(true);
			}
			msg.sentMsg.EndObject();

			messageQueue.Add(msg);
			Debug.Log("message queued: " + msg.sentMsg.ToString());

			return msg.index;
		}

		public void SetMessagePriority(int index, int priority) {
			var msg = GetMessageByIndex(index);
			if (msg == null) {
				return;
			}
			messageQueue.Remove(msg);
			for (int i = 0; i < messageQueue.Count; i++) {
				if (messageQueue[i].priority <= priority) {
					messageQueue.Insert(i, msg);
					return;
				}
			}
			messageQueue.Add(msg);
		}

		void ResendAllMessages() {
			foreach (var msg in messageQueue) {
				msg.sentTime = -1;
				msg.stalled = false;
			}
		}

		void RemoveAllMessagesById(string id) {
			List<Message> messagesToRemove = null;
			foreach (var msg in messageQueue) {
				if (msg.id != id) {
					continue;
				}
				if (messagesToRemove == null) {
					messagesToRemove = new List<Message>();
				}
				messagesToRemove.Add(msg);
			}
			if (messagesToRemove == null) {
				return;
			}
			foreach (var msg in messagesToRemove) {
				messageQueue.Remove(msg);
			}
		}

		Message GetMessageByIndex(int index) {
			for (int i = 0; i < messageQueue.Count; i++) {
				if (messageQueue[i].index == index) {
					return messageQueue[i];
				}
			}
			return null;
		}

		void Update() {
			while (true) {
				string reply;
				lock (pendingReplies) {
					if (pendingReplies.Count == 0) {
						break;
					}
					reply = pendingReplies[0];
					pendingReplies.RemoveAt(0);
				}
				OnReply(reply);
			}

			if (announceDisconnect) {
				onDisconnect();
				announceDisconnect = false;
			}

			bool connected = ws.ReadyState == WebSocketState.Open;
			if (connected && messageQueue.Count > 0 && messageQueue[0].stalled) {
				Debug.Log("server: stalled messages; reconnecting...");
				Disconnect();
			}
			lastTickTime = TimeHelper.now;
			if (Time.realtimeSinceStartup - lastReconnectTime > RECONNECT_INTERVAL * (maintenance ? 5 : 1)) {
				lastReconnectTime = Time.realtimeSinceStartup;
				if (!connected && autoreconnect && !upgradeClient) {
					Connect();
				}
			}
			if (lastTickTime - lastIoTime > PING_INTERVAL) {
				lastIoTime = lastTickTime;
				if (connected) {
					ws.Send("gu3ping");
				}
			}

			if (pushQueue.Count > 0) {
				foreach (var pushMessage in pushQueue) {
					onPushMessage(pushMessage.id, pushMessage.payload);
				}
				pushQueue.Clear();
			}

			List<Message> recvMessages = null;
			List<Message> sendMessages = null;
			for (int i = 0; i < messageQueue.Count; i++) {
				var msg = messageQueue[i];
				if (!msg.stalled && msg.sentTime > 0 && (msg.sentTime + 15000 < lastTickTime)) {
					Debug.LogWarning(String.Format("stalled message {0}:{1}", msg.id, msg.index));
					msg.stalled = true;
				}
				if (msg.recvPayload != null) {
					if (recvMessages == null) {
						recvMessages = new List<Message>();
					}
					recvMessages.Add(msg);
				}
				if (msg.sentTime == -1 && connected) {
					if (sendMessages == null) {
						sendMessages = new List<Message>();
					}
					sendMessages.Add(msg);
				}
			}

			// AFTER
			if (recvMessages != null) {
				for (int i = 0; i < recvMessages.Count; i++) {
					var msg = recvMessages[i];
					messageQueue.Remove(msg);
					if (msg.id != "gu3log" && msg.error != null) {
						Debug.LogError(String.Format("error for message {0}:{1} - {2}", msg.id, msg.index, msg.error));
					}
					msg.cb(msg.error, msg.recvPayload);
				}
			}

			// THEN
			if (sendMessages != null) {
				lastIoTime = TimeHelper.now;
				for (int i = 0; i < sendMessages.Count; i++) {
					var msg = sendMessages[i];
					if (msg.id != "gu3session" && !sessionReady) {
						break;
					}
					if (msg.id != "gu3log") {
						Debug.Log(String.Format("sending message {0}:{1}", msg.id, msg.index));
					}
					ws.Send(msg.sentMsg.ToString());
					msg.sentTime = lastTickTime;
					if (msg.noReply) {
						messageQueue.Remove(msg);
					}
				}
			}
		}

		public void OnApplicationFocus(bool focus) {
			// no-op
		}

		public void OnApplicationPause(bool pause) {
			// no-op
		}

		IEnumerator FetchPublicIp() {
			while (true) {
				Debug.Log("server: fetching public IP from " + serverForPublicIp);
				var headers = new Dictionary<string, string>();
				headers.Add("brameren-request", "get-ip");
				var www = new WWW(serverForPublicIp, null, headers);
				yield return www;
				if (www.error != null) {
					Debug.Log("server: cannot fetch public IP because " + www.error);
					yield return new WaitForSeconds(30.0f);
					continue;
				}
				var ip = www.text;
				Debug.Log(String.Format("server: public IP is {0}", ip));
				publicIp = ip;
				if (String.IsNullOrEmpty(ip)) {
					yield break;
				}
				var arr = ip.Split('.');
				if (arr.Length != 4) {
					yield break;
				}
				for (int i = 0; i < arr.Length; i++) {
					int num;
					if (!Int32.TryParse(arr[i], out num) || num < 0 || num > 255) {
						yield break;
					}
				}
				// report public IP
				var obj = new Json().BeginObject();
				obj.Name("ip").Value(publicIp);
				obj.EndObject();
				Send("gu3ip", obj, delegate(string error, List<ParseNode> payload) {
					Debug.Log("server: IP reported");
				});
				yield break;
			}
		}

		void ReadAbTests(List<ParseNode> recv) {
			abTests.Clear();
			for (int i = 0; i < recv.Count; i++) {
				if (recv[i].token != ParseToken.String || (string) recv[i].value != "_custom") {
					continue;
				}
				var custom = recv[i+1].value as List<ParseNode>;
				for (int j = 0; j < custom.Count; j++) {
					if (custom[j].token != ParseToken.String || (string) custom[j].value != "ab") {
						continue;
					}
					var tests = custom[j+1].value as List<ParseNode>;
					for (int k = 0; k < tests.Count; k++) {
						if (tests[k].token != ParseToken.String) {
							continue;
						}
						var testName = tests[k].value as string;
						var testValue = tests[k+1].value as string;
						abTests[testName] = testValue;
						Debug.Log(String.Format("ServerMessanger: client is in A/B test {0}, bucket {1}", testName, testValue));
					}
					return;
				}
			}
		}

		public delegate void StatusCallback();
		public delegate void MaintenanceCallback(bool on);
		public delegate void ReplyCallback(string error, List<ParseNode> payload);
		public delegate void PushMessageCallback(string id, List<ParseNode> payload);

		class Message {
			public string id;
			public int index;
			public int priority;
			public Json sentMsg;
			public Json sentPayload;
			public List<ParseNode> recvPayload;
			public string error;
			public ReplyCallback cb;
			public long createdTime;
			public long sentTime;
			public bool stalled;
			public bool noReply;
		}

		class PushMessage {
			public string id;
			public List<ParseNode> payload;
		}
	}

}
