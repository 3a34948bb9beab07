/*
 * Keeps one Watchdog game object alive across scene loads, created on the first FindOrCreate call
 * only, and logs a warning whenever OnMemoryWarning is called.
 */
using UnityEngine;
using Brameren;

public class Watchdog : MonoBehaviour {
	private static Watchdog instance;
	
	public static void FindOrCreate()
	{
		if (Watchdog.instance == null)
		{
			var go = new GameObject("@@ Watchdog");
			Watchdog.instance = go.AddComponent<Watchdog>();
			DontDestroyOnLoad(go);
		}
	}
	
	public void OnMemoryWarning(string msg) {
		Brameren.Debug.LogWarning("Watchdog.OnMemoryWarning");
	}
}
