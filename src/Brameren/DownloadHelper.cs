/*
 * Downloads a file over HTTP into a ".download" temp file next to the target. On success it
 * renames the file into place and relaunches the current Android activity as a launcher task.
 * Download first sends a HEAD request to learn the expected size, then starts an async WebClient
 * download, passing its DownloadInfo as the user state. The WebClient handlers only store that
 * DownloadInfo in diProgress or diComplete. Update consumes and clears these each frame and does
 * the callbacks, the rename and the Java calls there. Only the latest unconsumed progress and
 * completion values are held.
 */
using UnityEngine;
using System;
using System.ComponentModel;
using System.Threading;
using System.IO;
using System.Net;

namespace Brameren
{
    public class DownloadHelper : MonoBehaviour
    {
        private DownloadInfo diProgress;
        private DownloadInfo diComplete;
        /// <summary>
        /// Set only when the HEAD response has a Content-Length that parses as an int. If it stays
        /// 0, OnDownloadComplete skips the length check.
        /// </summary>
        private int downloadSize;

        public DownloadHelper()
        {
        }

        /// <summary>
        /// Returns without downloading when the HEAD request throws. In that case the failure still
        /// reaches cbDone(false) on the next Update.
        /// </summary>
        public void Download(string url, string path, OnDownloadProgressCallback cbProgress, OnDownloadCompleteCallback cbDone)
        {
            DownloadInfo di = new DownloadInfo();
            di.url = url;
            di.path = path;
            // The data goes to the temp path, and path only appears after a download passes its
            // checks.
            di.temp = path + ".download";
            di.cbProgress = cbProgress;
            di.cbDone = cbDone;

            UnityEngine.Debug.Log("trying to determine the download size...");
            try
            {
                WebRequest req = WebRequest.Create(url);
                req.Method = "HEAD";
                // Timeout is in milliseconds, so a HEAD that takes longer than 15 s throws and
                // lands in the catch below.
                req.Timeout = 15000; // 15 sec
                using (WebResponse resp = req.GetResponse())
                {
                    int sz;
                    if (Int32.TryParse(resp.Headers.Get("Content-Length"), out sz))
                    {
                        downloadSize = sz;
                        UnityEngine.Debug.Log(String.Format("reported download size is {0}", downloadSize));
                    } else
                    {
                        UnityEngine.Debug.LogWarning("cannot determine the download size");
                    }
                }
            } catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning("exception occured when determining the download size");
                di.error = ex.Message;
                diComplete = di;
                return;
            }

            UnityEngine.Debug.Log(String.Format("downloading {0} to {1}", url, di.temp));
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            // Removes an old target and any leftover temp file, so the download starts fresh and
            // the later File.Move does not hit an existing destination.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            if (File.Exists(di.temp))
            {
                File.Delete(di.temp);
            }

            WebClient client = new WebClient();
            client.DownloadFileCompleted += new AsyncCompletedEventHandler(OnDownloadComplete);
            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(OnUpdateDownloadProgress);
            Uri uri = new Uri(url);
            // di comes back as e.UserState in both handlers, so each event knows its own request.
            client.DownloadFileAsync(uri, di.temp, di);
        }

        void OnUpdateDownloadProgress(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadInfo di = (DownloadInfo)e.UserState;
            // Byte counts are narrowed to int to fit the progress callback's signature.
            di.received = (int)e.BytesReceived;
            di.total = (int)e.TotalBytesToReceive;
            di.percentage = e.ProgressPercentage;
            this.diProgress = di;
        }

        void OnDownloadComplete(object sender, AsyncCompletedEventArgs e)
        {
            DownloadInfo di = (DownloadInfo)e.UserState;
            di.done = true;
            // Success means the download was neither cancelled nor failed with an error.
            di.success = !e.Cancelled && e.Error == null;
            di.cancelled = e.Cancelled;
            di.error = e.Error==null ? null : e.Error.ToString();

            // For example, if HEAD reported 1000 bytes but the temp file has 900, the error
            // becomes "incomplete download! 900 != 1000" and success turns false.
            if (di.success && downloadSize > 0)
            {
                long len = new FileInfo(di.temp).Length;
                if (len != downloadSize)
                {
                    di.error = String.Format("incomplete download! {0} != {1}", len, downloadSize);
                    di.success = false;
                }
            }

            this.diComplete = di;
        }

        void Update()
        {
            // Progress is handled before completion in the same frame. Each stored value is
            // cleared once it is read, so it is acted on only once.
            if (this.diProgress != null)
            {
                DownloadInfo di = this.diProgress;
                this.diProgress = null;
                if (di.cbProgress != null)
                {
                    di.cbProgress(di.received, di.total, di.percentage);
                }
            }

            if (this.diComplete != null)
            {
                DownloadInfo di = this.diComplete;
                this.diComplete = null;

                // Cancellation is checked before errors, and only a download with neither is
                // renamed.
                if (di.cancelled)
                {
                    UnityEngine.Debug.Log("file download cancelled");
                }
                else if (di.error != null)
                {
                    UnityEngine.Debug.LogError(di.error);
                }
                else
                {
                    UnityEngine.Debug.Log("file downloaded; renaming...");
                    File.Move(di.temp, di.path);
                    UnityEngine.Debug.Log("file renamed");

                    UnityEngine.Debug.Log("starting intent to notify Unity about the OBB's presence");
                    // Builds an Intent aimed at the running activity's own class, with MAIN action
                    // and LAUNCHER category. The flags start it as a new task or bring back an
                    // existing one.
                    AndroidJavaObject activity = DeviceHelper.activity;
                    string activityClassName = activity.Call<AndroidJavaObject>("getClass").Call<string>("getName");
                    const int FLAG_ACTIVITY_NEW_TASK = 0x10000000, FLAG_ACTIVITY_RESET_TASK_IF_NEEDED = 0x00200000;
                    using (AndroidJavaClass clsJC = new AndroidJavaClass("java.lang.Class"))
                    {
                        AndroidJavaObject iIntent = new AndroidJavaObject("android.content.Intent", activity, clsJC.CallStatic<AndroidJavaClass>("forName", activityClassName));
                        iIntent.Call<AndroidJavaObject>("setFlags", FLAG_ACTIVITY_NEW_TASK | FLAG_ACTIVITY_RESET_TASK_IF_NEEDED);
                        iIntent.Call<AndroidJavaObject>("setAction", "android.intent.action.MAIN");
                        iIntent.Call<AndroidJavaObject>("addCategory", "android.intent.category.LAUNCHER");
                        activity.Call("startActivity", iIntent);
                    }
                }

                UnityEngine.Debug.Log("invoking download callback");
                // Runs for every outcome. Cancelled and failed downloads pass false.
                if (di.cbDone != null)
                {
                    di.cbDone(di.success);
                }
            }
        }

        public delegate void OnDownloadCompleteCallback(bool success);
        public delegate void OnDownloadProgressCallback(int bytes, int total, int percentage);

        /// <summary>
        /// Holds one request's state from Download, through the WebClient handlers, to Update.
        /// </summary>
        public class DownloadInfo
        {
            public string url;
            public string path;
            public string temp;
            public bool done;
            public bool success;
            public string error;
            public bool cancelled;
            public int received;
            public int total;
            public int percentage;
            public OnDownloadProgressCallback cbProgress;
            public OnDownloadCompleteCallback cbDone;
        }
    }
}
