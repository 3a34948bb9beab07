/*
 * Collects analytic events in a first-in, first-out queue and sends them to the server one per
 * frame while the messenger is connected. Send only queues an Event. Update drains the queue by
 * calling SendNext, which turns the oldest event into JSON in a shared buffer, adds client time
 * and a sequence number, and hands it to the messenger under "gu3analytics". Unity lifecycle
 * callbacks queue app start, notification open, foreground and background events, and events
 * queued while offline wait for the connection.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brameren
{
    public class Analytics : MonoBehaviour
    {
        public ServerMessenger messenger;

        public bool ready;

        /// <summary>
        /// Starts at 0 for each component instance and goes up when an event is sent, not when it
        /// is queued. The first event sent gets 0, the next 1.
        /// </summary>
        private int sessionSeq;

        private List<Event> queue = new List<Event>();

        /// <summary>
        /// A single builder shared by all events; SendNext clears it before it writes each event.
        /// </summary>
        private Json eventJson = new Json();

        void Start()
        {
            this.Send("APP_START");
            var openedFromNotification = DeviceHelper.IsOpenedFromNotification();
            UnityEngine.Debug.Log("Analytics: opened from notification? " + (openedFromNotification ? "YES" : "NO"));
            if (openedFromNotification)
            {
                this.Send("NOTIFICATION_OPEN");
            }
        }

        /// <summary>
        /// Every event gets type "game". The lists and dictionaries are kept by reference, so
        /// changing them before the event is sent changes what goes out.
        /// </summary>
        public void Send(string id, List<string> ranks=null, Dictionary<string,object> xrank=null, Dictionary<string,object> player=null, string blob=null)
        {
            // do not use `json` variable because some commands are
            // sent in bursts with pauses between them,
            // newer command might overwrite stuff in `json` and broke
            // the old command that is currently waiting for a response;
            // so keep a queue of commands instead
            this.queue.Add(new Event("game", id, ranks, xrank, player, blob));
        }

        private void SendNext()
        {
            if (this.queue.Count == 0)
            {
                return;
            }

            // Takes the oldest event and removes it before building it, so each queued event is
            // built once.
            var json = this.queue[0];
            this.queue.RemoveAt(0);

            this.eventJson.Clear();
            var obj = this.eventJson.BeginObject();
            obj.Name("id").Value(json.id);
            obj.Name("type").Value(json.type);
            obj.Name("triggerts").Value(TimeHelper.clientTime);
            obj.Name("seq").Value(this.sessionSeq++);
            if (json.ranks != null)
            {
                if (json.ranks.Count > 5)
                {
                    UnityEngine.Debug.LogWarning("only 5 rank parameters are allowed in one analytic event; the rest will be ignored");
                }

                obj.Name("ranks").BeginArray();
                // For example, 7 ranks give the warning above and only indices 0 to 4 are written.
                for (var i = 0; i < Mathf.Min(5, json.ranks.Count); i++)
                {
                    obj.EscapedValue(json.ranks[i]);
                }
                obj.EndArray();
            }
            if (json.xrank != null)
            {
                obj.Name("xrank").BeginObject();
                foreach (var entry in json.xrank)
                {
                    obj.Name(entry.Key).Value(entry.Value);
                }
                obj.EndObject();
            }
            if (json.player != null)
            {
                obj.Name("player").BeginObject();
                foreach (var entry in json.player)
                {
                    obj.Name(entry.Key).Value(entry.Value);
                }
                obj.EndObject();
            }
            if (json.blob != null)
            {
                obj.Name("blob").EscapedValue(json.blob);
            }
            obj.EndObject();
            this.messenger.Send("gu3analytics", obj);
        }

        public void OnApplicationFocus(bool focus)
        {
            if (focus)
            {
                this.Send("APPFOREGROUND");
            }
        }

        public void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                this.Send("APPBACKGROUND");
            }
        }

        void Update()
        {
            // At most one event per frame, and only while connected.
            if (this.messenger.connected && this.queue.Count > 0)
            {
                this.SendNext();
            }
        }

        class Event
        {
            public string id;
            public string type;
            public List<string> ranks;
            public Dictionary<string, object> xrank;
            public Dictionary<string, object> player;
            public string blob;

            public Event(string type, string id, List<string> ranks, Dictionary<string,object> xrank, Dictionary<string,object> player, string blob)
            {
                this.type = type;
                this.id = id;
                this.ranks = ranks;
                this.xrank = xrank;
                this.player = player;
                this.blob = blob;
            }
        }
    }
}
