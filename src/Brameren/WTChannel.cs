/*
 * Runs a two-party exchange over a shared Dataset of model "wtchannel": a session handshake first,
 * then transmissions made of data chunks. Outgoing actions are "brameren wtchannel …" commands
 * sent through the Dataset's Execute. Incoming state arrives through OnDsetChange, which buffers
 * chunk sections until a Finish change and then raises the callbacks in chunk order. Call
 * CreateChannel, then OpenChannel, then NewSession or AcceptSession, then BeginTransmission, Send
 * and EndTransmission, and finally CloseChannel. In binary mode, Send base64-encodes what was
 * written to outgoingStream, and received data is decoded into incomingStream.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

namespace Brameren {
	public class WTChannel : MonoBehaviour {

		public const int version = 1;

		public OnReady onReady = delegate {};
		public OnSessionData onSessionData = delegate {};
		public OnTransmissionStarted onTransmissionStarted = delegate {};
		public OnTransmissionEnded onTransmissionEnded = delegate {};
		public OnTransmissionData onTransmissionData = delegate {};

		public bool ready = false;
		SortedDictionary<int,string> messageData = new SortedDictionary<int,string>();

		public MemoryStream outgoingStream;
		public MemoryStream incomingStream;

		Dataset dset;

		public static WTChannel CreateChannel(ServerMessenger messenger, string targetUid, bool binary = false) {
			// Without a known local user id no channel name can be built, so the method returns
			// null.
			if (string.IsNullOrEmpty(myUid)) {
				return null;
			}
			// The two uids are ordered so both peers derive the same name. For example, myUid "b"
			// and target "a" give "wt1-a-b" on both sides.
			var uniqueId = string.Format("wt{0}-{1}-{2}", version, (myUid.CompareTo(targetUid) < 0 ? myUid : targetUid), (myUid.CompareTo(targetUid) < 0 ? targetUid : myUid));
			Dataset dset = null;
			// A GameObject that already exists is reused along with its Dataset. Each call still
			// adds a fresh WTChannel component to it.
			var go = GameObject.Find(uniqueId);
			if (go == null) {
				go = new GameObject(uniqueId);
				DontDestroyOnLoad(go);
				dset = go.AddComponent<Dataset>();
				dset.model = "wtchannel";
				dset.uniqueId = uniqueId;
				dset.messenger = messenger;
				dset.Init();
			} else {
				dset = go.GetComponent<Dataset>();
			}
			var chan = go.AddComponent<WTChannel>();
			chan.dset = dset;
			// Without these streams, Send and OnData pass plain strings and skip base64.
			if (binary) {
				chan.outgoingStream = new MemoryStream();
				chan.incomingStream = new MemoryStream();
			}
			return chan;
		}

		public void OpenChannel() {
			dset.Subscribe(OnDsetChange);
			// ready becomes true, and onReady fires, only once the open command completes.
			// ReplayData below runs as soon as the command is issued.
			dset.Execute("brameren wtchannel open", delegate(Json json) {}, delegate(string error, Dictionary<string, ParseNode> recv, List<Dataset.DataChange> changes) {
				ready = true;
				Debug.Logf("WTChannel: ready! intr:{0}, send:{1}, recv:{2}, from:{3}, to:{4}, last from us: {7}, handshaking:{5}, should accept:{6}",
					IsInTransmission(), IsSending(), IsReceiving(), GetFrom(), GetTo(), IsHandshaking(), ShouldAcceptSession(), IsLastTransmissionFromUs());
				onReady();
			});
			ReplayData();
		}

		public void CloseChannel() {
			dset.Unsubscribe(OnDsetChange);
			// Only this component is destroyed. The GameObject and its Dataset persist across
			// scene loads, so a later CreateChannel reuses them.
			Destroy(this);
		}

		public void ResetChannel() {
			if (dset == null) {
				Debug.Logf("WTChannel: channel not opened");
				return;
			}
			dset.Execute("brameren wtchannel reset", delegate(Json json) {}, delegate(string error, Dictionary<string, ParseNode> recv, List<Dataset.DataChange> changes) {
				Debug.Log("WTChannel: channel reset");
			});
		}

		public void NewSession(string data) {
			// The flag lets Send pass its state check. It is cleared only in Send's completion
			// callback.
			newSession = true;
			Send(data);
		}

		public void AcceptSession(string data) {
			// Acceptance requires, in this order, a session id in config, a handshake still in
			// progress, and a session opened by the other user.
			if (GetLong("session") == 0) {
				Debug.LogError("WTChannel: no open session to accept");
				return;
			}
			if (!IsHandshaking()) {
				Debug.LogError("WTChannel: session already negotiated");
				return;
			}
			if (GetFrom() == myUid) {
				Debug.LogError("WTChannel: cannot accept own sessions");
				return;
			}
			acceptSession = true;
			Send(data);
		}

		public void BeginTransmission() {
			if (IsHandshaking()) {
				Debug.LogError("WTChannel: cannot begin transmission before the handshaking is over");
				return;
			}
			if (IsReceiving()) {
				Debug.LogError("WTChannel: cannot begin transmission when in receiving state");
				return;
			}
			sending = true;
			// chunkIndex is reset so the next Send is flagged as the start of a new message.
			chunkIndex = 0;
		}

		public void EndTransmission() {
			if (!IsSending()) {
				Debug.LogError("WTChannel: cannot end transmission when not in sending state");
				return;
			}
			sending = false;
			dset.Execute("brameren wtchannel end", delegate(Json json) {}, delegate(string error, Dictionary<string, ParseNode> recv, List<Dataset.DataChange> changes) {});
		}

		bool sending = false;
		bool newSession = false;
		bool acceptSession = false;
		int chunkIndex = 0;

		public void Send(string data = null) {
			if (!IsSending() && !newSession && !acceptSession) {
				Debug.LogError("WTChannel: cannot send data when not in sending state");
				return;
			}
			// Buffered stream bytes replace any data argument. Position is the length because
			// GetBuffer can return spare capacity. The stream is then emptied for the next chunk.
			if (outgoingStream != null && outgoingStream.Position > 0) {
				var bytes = outgoingStream.GetBuffer();
				data = System.Convert.ToBase64String(bytes, 0, (int) outgoingStream.Position);
				outgoingStream.Seek(0, SeekOrigin.Begin);
				outgoingStream.SetLength(0);
			}
			if (string.IsNullOrEmpty(data)) {
				Debug.LogWarning("WTChannel: no data to send; bailing out");
				return;
			}

			// The flags are copied so the command builder sees them as they were at call time. The
			// fields themselves stay set until the server completes the command.
			var _newSession = newSession;
			var _acceptSession = acceptSession;
			var newMessage = sending && chunkIndex == 0;
			chunkIndex++;

			// Only one marker is added, by precedence: newSession, then acceptSession, then
			// newMessage. For example, the first Send after BeginTransmission has sending true and
			// chunkIndex 0, so it sets newMessage and chunkIndex becomes 1.
			dset.Execute("brameren wtchannel send", delegate(Json json) {
				if (_newSession) {
					json.Name("newSession").Value(true);
				} else if (_acceptSession) {
					json.Name("acceptSession").Value(GetLong("session"));
				} else if (newMessage) {
					json.Name("newMessage").Value(true);
				}
				json.Name("data").EscapedValue(data);
			}, delegate(string error, Dictionary<string, ParseNode> recv, List<Dataset.DataChange> changes) {
				newSession = false;
				acceptSession = false;
			});
		}

		/// <summary>
		/// Returns true only when the session exists, uid1 names the other user, and uid2 is still
		/// empty, meaning a peer opened a session that nobody has joined yet.
		/// </summary>
		public bool ShouldAcceptSession() {
			long sessionId = GetLong("session");
			if (sessionId == 0) {
				return false;
			}
			var sessionSection = dset.GetSection(string.Format("s_{0}", sessionId));
			if (sessionSection == null) {
				return false;
			}
			string uid1;
			string uid2;
			if (!sessionSection.Get("uid1", out uid1) || !sessionSection.Get("uid2", out uid2)) {
				return false;
			}
			return (uid1 != myUid && string.IsNullOrEmpty(uid2));
		}

		/// <summary>
		/// Any missing piece counts as still handshaking. The result is false only when both uids
		/// in the session section are non-empty.
		/// </summary>
		public bool IsHandshaking() {
			long sessionId = GetLong("session");
			if (sessionId == 0) {
				return true;
			}
			var sessionSection = dset.GetSection(string.Format("s_{0}", sessionId));
			if (sessionSection == null) {
				return true;
			}
			string uid1;
			string uid2;
			if (!sessionSection.Get("uid1", out uid1) || !sessionSection.Get("uid2", out uid2)) {
				return true;
			}
			return (string.IsNullOrEmpty(uid1) || string.IsNullOrEmpty(uid2));
		}

		public bool IsInTransmission() {
			return (GetLong("open") != 0);
		}

		public bool IsLastTransmissionFromUs() {
			return (GetFrom() == myUid);
		}

		public string GetFrom() {
			return GetStr("from");
		}

		public string GetTo() {
			return GetStr("to");
		}

		/// <summary>
		/// Section ids are parsed as ints so chunks sort numerically. The "trbegin" and "trend"
		/// markers are skipped, and the result is null when no data chunks remain.
		/// </summary>
		public string[] GetData() {
			var dsl = new SortedDictionary<int,string>();
			dset.EnumSections("p", delegate(DataSection ds) {
				string data;
				var index = int.Parse(ds.id);
				ds.Get("data", out data);
				if (data == "trbegin" || data == "trend") {
					return;
				}
				dsl[index] = data;
			});
			if (dsl.Count == 0) {
				return null;
			}
			var ret = new string[dsl.Count];
			dsl.Values.CopyTo(ret, 0);
			return ret;
		}

		public void ReplayData() {
			dset.EnumSections(null, delegate(DataSection ds) {
				// Raising Added and then Modified for each existing section, followed by one
				// Finish, makes stored data look like live changes.
				OnDsetChange(SectionChange.Added, ds);
				OnDsetChange(SectionChange.Modified, ds);
			});
			OnDsetChange(SectionChange.Finish, null);
		}

		public bool IsSending() {
			return sending;
		}

		public bool IsReceiving() {
			string to = GetStr("to");
			return (IsInTransmission() && to == myUid);
		}

		static string myUid {
			get { return Dataset.userUniqueId; }
		}

		/// <summary>
		/// The stream is refilled with the decoded bytes and rewound both before and after the
		/// callbacks. A handler can read it from the start, and it is left rewound afterwards.
		/// </summary>
		void OnData(bool session, bool mine, string data) {
			if (incomingStream != null) {
				var bytes = System.Convert.FromBase64String(data);
				incomingStream.Seek(0, SeekOrigin.Begin);
				incomingStream.SetLength(0);
				incomingStream.Write(bytes, 0, bytes.Length);
				incomingStream.Seek(0, SeekOrigin.Begin);
			}
			if (session) {
				Debug.Logf("WTChannel: session data {0}: {1}", mine ? "sent" : "received", data);
				onSessionData(mine, data);
			} else {
				Debug.Logf("WTChannel: transmission data {0}: {1}", mine ? "sent" : "received", data);
				onTransmissionData(mine, data);
			}
			if (incomingStream != null) {
				incomingStream.Seek(0, SeekOrigin.Begin);
			}
		}

		void OnDsetChange(SectionChange change, DataSection ds) {
			if (change == SectionChange.Modified) {
				// Chunk sections are only buffered here. They are delivered at Finish so that each
				// batch arrives in index order.
				if (ds.type == "p") {
					var index = int.Parse(ds.id);
					string data;
					if (ds.Get("data", out data)) {
						messageData[index] = data;
					}
				} else if (ds.type == "s") {
					string data;
					string uid;
					// Session sections report each party's data as soon as its uid is set. mine
					// marks data the local user sent.
					if (ds.Get("uid1", out uid) && !string.IsNullOrEmpty(uid)) {
						ds.Get("data1", out data);
						OnData(true, uid == myUid, data);
					}
					if (ds.Get("uid2", out uid) && !string.IsNullOrEmpty(uid)) {
						ds.Get("data2", out data);
						OnData(true, uid == myUid, data);
					}
				}
			} else if (change == SectionChange.Finish) {
				// "from" is read once at flush time and applied to every buffered chunk and marker
				// in the batch.
				var last_from_us = (GetStr("from") == myUid);
				foreach (var kvp in messageData) {
					if (kvp.Value == "trbegin") {
						Debug.Logf("WTChannel: transmission started by {0}", last_from_us ? "us" : "them");
						onTransmissionStarted(last_from_us);
					} else if (kvp.Value == "trend") {
						Debug.Logf("WTChannel: transmission ended by {0}", last_from_us ? "us" : "them");
						onTransmissionEnded(last_from_us);
					} else {
						OnData(false, last_from_us, kvp.Value);
					}
				}
				messageData.Clear();
			}
		}

		/// <summary>
		/// Both readers use the "config" section and return null or 0 when the section or the key
		/// is missing.
		/// </summary>
		string GetStr(string key) {
			string ret = null;
			var section = dset.GetSection("config");
			if (section != null) {
				section.Get(key, out ret);
			}
			return ret;
		}

		long GetLong(string key) {
			long ret = 0;
			var section = dset.GetSection("config");
			if (section != null) {
				section.Get(key, out ret);
			}
			return ret;
		}

		// delegates
		public delegate void OnReady();
		public delegate void OnSessionData(bool ours, string data);
		public delegate void OnTransmissionStarted(bool ours);
		public delegate void OnTransmissionEnded(bool ours);
		public delegate void OnTransmissionData(bool ours, string data);

	}

}
