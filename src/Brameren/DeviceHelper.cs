using UnityEngine;
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Brameren
{
	/// <summary>
	/// Expose native Android features
	/// </summary>
	public class DeviceHelper : MonoBehaviour
	{
		private static AndroidJavaObject currentActivity = null;
		private static AndroidJavaClass environment;


		/// <summary>
		/// Current Android activity.
		/// </summary>
		public static AndroidJavaObject activity {
			// This getter also initialises environment. GetObbPath depends on that, and its first
			// call reads activity before it uses environment.
			get {
				if (environment == null) {
					environment = new AndroidJavaClass ("android.os.Environment");
				}
				if (currentActivity != null) {
					return currentActivity;
				}
				using (var brameren = new AndroidJavaClass("se.brameren.shared.Gu3Activity")) {
					currentActivity = brameren.GetStatic<AndroidJavaObject>("currentActivity");
				}
				return currentActivity;
			}
		}

		private static string androidId;

		/// <summary>
		/// Gets the device human readable name.
		/// </summary>
		/// <returns>The device name.</returns>
		public static string GetDeviceName()
		{
			// Only ASCII letters and digits from the first seven characters are kept, so the name
			// can be shorter than seven.
			string deviceId = GetDeviceId().Substring(0, 7);


			StringBuilder ret1 = new StringBuilder();
			for(int i1=0, l1=deviceId.Length; i1 < l1; i1++)
			{
	     		if(
					(deviceId[i1] >= 'A' && deviceId[i1] <= 'Z') ||
					(deviceId[i1] >= 'a' && deviceId[i1] <= 'z') ||
					(deviceId[i1] >= '0' && deviceId[i1] <= '9')
				)
				{
					ret1.Append(deviceId[i1]);
				}
			}

			string ret = ret1.ToString();
			return ret;
		}

		/// <summary>
		/// Gets the device identifier.
		/// </summary>
		/// <returns>The device identifier.</returns>
		public static string GetDeviceId()
		{
			// The id is cached once it is read. A null result is queried again on the next call.
			if (androidId != null)
				return androidId;
			using (var contentResolver = activity.Call<AndroidJavaObject> ("getContentResolver")) {
				using (var secureClass = new AndroidJavaClass("android.provider.Settings$Secure")) {
					androidId = secureClass.CallStatic<string>("getString", contentResolver, "android_id");
					return androidId;
				}
			}
		}

		/// <summary>
		/// Gets a hash that uniquely identifies the device
		/// </summary>
		/// <returns>The device hash.</returns>
		/// <param name="salt">Optional salt to add to the hash for security</param>
		public static string GetDeviceHash(string salt = "")
		{
			var md5Hasher = MD5.Create();  
			// MD5 over the ASCII bytes of the id plus the salt, written as lowercase hex: 16 bytes
			// give 32 characters, and a byte of 10 becomes "0a".
			var hashed = md5Hasher.ComputeHash(System.Text.Encoding.ASCII.GetBytes(GetDeviceId() + salt));
			
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < hashed.Length; i++)
			{
				sb.Append(hashed[i].ToString("x2"));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Gets the uptime of the device, in milliseconds, including sleep time.
		/// </summary>
		/// <value>The uptime.</value>
		public static long uptime {
			get {
				return activity.Call<long> ("elapsedRealtime");
			}
		}

		/// <summary>
		/// Shows an internal dialog for sending mail to the specified address
		/// </summary>
		/// <param name="to">Email Address</param>
		/// <param name="subject">Subject of the email</param>
		/// <param name="body">Preset conntents of the email</param>
		public static void SendEmail(string to, string subject, string body) {
			// Uses the cached field rather than the activity getter, so activity must have been
			// read at least once before this call.
			currentActivity.Call ("sendEmail", to, subject, body);
		}

		static private string obb_package;
		static private int obb_version = 0;
		static private string obb_path;

		/// <summary>
		/// Gets the expected path for the download expansion package (.obb)
		/// </summary>
		/// <returns>The obb path.</returns>
		public static string GetObbPath() {
			// The path is built once and then returned from the cache.
			if (!String.IsNullOrEmpty(obb_path)) {
				return obb_path;
			}
			if (obb_version == 0) {
				obb_package = activity.Call<string> ("getPackageName");
				var pkgInfo = activity
					.Call<AndroidJavaObject> ("getPackageManager")
					.Call<AndroidJavaObject> ("getPackageInfo", obb_package, 0);
				obb_version = pkgInfo.Get<int> ("versionCode");
			}
			using (var extDir = environment.CallStatic<AndroidJavaObject>("getExternalStorageDirectory")) {
				string extPath = extDir.Call<string>("getPath");
				// With versionCode 12 and package p this gives "<external
				// storage>/Android/obb/p/main.12.p.obb".
				obb_path = String.Format("{0}/Android/obb/{1}/main.{2}.{3}.obb", extPath, obb_package, obb_version, obb_package);
			}
			return obb_path;
		}

		/// <summary>
		/// Checks if the download expansion package (.obb) has been downloaded
		/// </summary>
		/// <returns><c>true</c>, if the package could be opened for reading.</returns>
		public static bool IsObbDownloaded() {
			var path = GetObbPath();
			if (String.IsNullOrEmpty (path)) {
				return false;
			}
			// Only checks that the file exists. The file is not opened.
			return File.Exists (path);
		}

		private static AndroidJavaClass detectAndroidJNI = null;
		/// <summary>
		/// Checks whether the Android Java classes are reachable.
		/// </summary>
		/// <returns><c>true</c>, if running on Android, otherwise <c>false</c>.</returns>
		public static bool RunningOnAndroid() {
			if (detectAndroidJNI == null)
				detectAndroidJNI = new AndroidJavaClass ("android.os.Build");
			// A zero raw class pointer means android.os.Build was not found, which is taken to
			// mean the app is not running on Android.
			return !detectAndroidJNI.GetRawClass().Equals(System.IntPtr.Zero);
		}

		/// <summary>
		/// Sets the local notification.
		/// </summary>
		/// <param name="secondsFromNow">Seconds from now.</param>
		/// <param name="title">Title.</param>
		/// <param name="text">Text.</param>
		public static void SetLocalNotification(int secondsFromNow, string title, string text) {
			UnityEngine.Debug.Log (
				string.Format ("setting up local notifications '{0}' after {1} seconds", 
				               title,
				               secondsFromNow
				)
			);
			// startAlarm((String title, String text, int delayInSeconds)
			using (var alarmObj = new AndroidJavaObject("se.brameren.shared.Gu3AlarmReceiver")) {
				alarmObj.CallStatic("startAlarm", title, text, secondsFromNow);
			}
		}


		/// <summary>
		/// Cancels all scheduled local notifications.
		/// </summary>
		public static void CancelAllLocalNotifications() {
			UnityEngine.Debug.Log ("canceling all local notifications");
			using (var alarmObj = new AndroidJavaObject("se.brameren.shared.Gu3AlarmReceiver")) {
				alarmObj.CallStatic("cancelAll");
			}
		}

		public static bool IsOpenedFromNotification() {
			// Like SendEmail, this reads the cached field, so activity must have been read first.
			return currentActivity.GetStatic<bool> ("openedFromNotification");
		}
	}
}
