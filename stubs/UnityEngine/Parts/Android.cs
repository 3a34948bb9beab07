// Part of the stand-in of the Unity engine: the phone bridge (AndroidJavaClass/AndroidJavaObject) answering the calls the game makes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// No Java class is really there (GetRawClass() is IntPtr.Zero, so the game knows it is not on Android).
	/// The activity ("currentActivity" of any class) answers: a device id, an uptime, backup values kept in a
	/// file under persistentDataPath, an unpaid store (canPurchase is false, a purchase ends in an error);
	/// e-mails and alarms are logged. Any other call is logged and answers default(T).
	/// </summary>
	public class AndroidJavaObject : IDisposable
	{
		static AndroidJavaObject activity;
		static string storeListener;
		readonly string className;

		public AndroidJavaObject(string className, params object[] args) { this.className = className; }

		public void Dispose() { }

		public IntPtr GetRawClass() { return IntPtr.Zero; }

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			if (fieldName == "currentActivity")
				return (FieldType)(object)(activity ?? (activity = new AndroidJavaObject("activity")));
			if (fieldName == "openedFromNotification")
				return (FieldType)(object)false;
			return Unknown<FieldType>("GetStatic", fieldName);
		}

		public FieldType Get<FieldType>(string fieldName) { return Unknown<FieldType>("Get", fieldName); }

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			if (methodName == "getString" && args.Length == 2 && (string)args[1] == "android_id")
				return (ReturnType)(object)SystemInfo.deviceUniqueIdentifier;
			return Unknown<ReturnType>("CallStatic", methodName);
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Debug.Log(string.Format("phone: {0}.{1}({2})", className, methodName, string.Join(", ", args)));
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			switch (methodName) {
			case "getContentResolver": return (ReturnType)(object)new AndroidJavaObject("android.content.ContentResolver");
			case "elapsedRealtime": return (ReturnType)(object)Environment.TickCount64;
			case "canPurchase": return (ReturnType)(object)false;
			case "getBackupValue":
				string value;
				return (ReturnType)(object)(ReadBackup().TryGetValue((string)args[0], out value) ? value : (string)args[1]);
			}
			return Unknown<ReturnType>("Call", methodName);
		}

		public void Call(string methodName, params object[] args)
		{
			switch (methodName) {
			case "setBackupValue":
				var values = ReadBackup();
				values[(string)args[0]] = (string)args[1];
				Directory.CreateDirectory(Application.persistentDataPath);
				var lines = new List<string>();
				foreach (var kv in values)
					lines.Add(Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(kv.Value ?? ""));
				File.WriteAllLines(BackupFile, lines);
				return;
			case "initIAB":
				storeListener = (string)args[2];
				Debug.Log("phone: store opened (no purchases can be made)");
				return;
			case "purchase":
				// the store answers its listener as the phone would, with an error receipt
				GameObject listener = GameObject.Find(storeListener ?? "");
				if (listener != null)
					listener.SendMessage("OnPurchaseComplete", "error:purchase not made", SendMessageOptions.DontRequireReceiver);
				return;
			}
			Debug.Log(string.Format("phone: {0}.{1}({2})", className, methodName, string.Join(", ", args)));
		}

		T Unknown<T>(string kind, string name)
		{
			Debug.Log(string.Format("phone: {0} {1}.{2} is not answered", kind, className, name));
			return default(T);
		}

		static string BackupFile { get { return Path.Combine(Application.persistentDataPath, "backup-values.txt"); } }

		static Dictionary<string, string> ReadBackup()
		{
			var values = new Dictionary<string, string>();
			if (File.Exists(BackupFile))
				foreach (string line in File.ReadAllLines(BackupFile)) {
					int tab = line.IndexOf('\t');
					if (tab > 0)
						values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
				}
			return values;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
