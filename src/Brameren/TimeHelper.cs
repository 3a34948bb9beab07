using UnityEngine;

namespace Brameren
{
    public class TimeHelper : MonoBehaviour
    {
        // save server time from object's initiation, and compare
        // future times to that ts plus local time

        // time in ms in last server message; use 0 to indicate
        // that server message has never arrived
        static private long serverTime;

        // point in time when serverTime was updated, and processed
        // in message from server (but might be wrong because of lag
        // time between the time when server attached its own ts to the
        // message and the time it arrived & was processed here -- this
        // issue could be fixed if the exact moment when the serve sent
        // its ts is reported in the message itself)
        static private long serverTimeUpdateTime;

        // compare serverTimeUpdateTime to this time to get number of
        // seconds since serverTime was updated
        static private long _time;

        /// <summary>
        /// Example: serverTime 1,000,000 set at _time 5,000, read at _time 8,000, gives 1,003,000.
        /// Returns 0 before the first SetServerTime.
        /// </summary>
        public static long now
        {
            get
            {
                // server ts has not arrived yet?
                if (serverTime == 0)
                {
                    return 0;
                }
                return serverTime + TimeHelper._time - serverTimeUpdateTime;
            }
        }

        public static long clientTime
        {
            get
            {
                return (long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalMilliseconds;
            }
        }

        public static float daysSince(long time)
        {
            // Float division throughout, so 90 seconds gives 1.5 minutes. Before the server time
            // arrives now is 0, and results are large negative values.
            return TimeHelper.minutesSince(time) / (24*60);
        }

        public static float hoursSince(long time)
        {
            return TimeHelper.minutesSince(time) / 60;
        }

        public static float minutesSince(long time)
        {
            return TimeHelper.secondsSince(time) / 60;
        }

        public static float secondsSince(long time)
        {
            return (float)(TimeHelper.now - time) / 1000;
        }

        public static void SetServerTime(long ts)
        {
            TimeHelper.serverTime = ts;
            // _time is refreshed only in Update, so this requires a TimeHelper in the scene and
            // has a resolution of one frame.
            TimeHelper.serverTimeUpdateTime = TimeHelper._time;
        }

        public static System.DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Unix timestamp is milliseconds past epoch
            System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            // The result is converted to the device's local time zone.
            dateTime = dateTime.AddMilliseconds(unixTimeStamp).ToLocalTime();
            return dateTime;
        }

        void Update()
        {
            // Milliseconds since startup, rounded to the nearest millisecond.
            TimeHelper._time = (long)(Time.realtimeSinceStartup * 1000 + 0.5f);
        }
    }
}
