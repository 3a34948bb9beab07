/*
 * On Android builds that use an expansion file, checks at startup whether that file is present. If
 * it is missing, it downloads the file while showing a canvas with animated dots and a percentage,
 * and reports each 20% step to analytics. If the file is missing and there is no path for it, an
 * error canvas is shown instead. A failed download waits for the network and then repeats the
 * check. While downloading or in the error state, the back key quits the app.
 */
using UnityEngine;
using System.Collections;
using Brameren;
using UnityEngine.UI;

public class Startup : MonoBehaviour
{
	public DownloadHelper downloads;
	public Canvas dlCanvas;
	public Text dlDots;
	public Text dlPerc;
	public Canvas errorCanvas;

	public GameObject tapJoyGo;

	private bool 	downloading;
	private bool 	downloaded;
	private bool 	fatalError;
	private bool[]	downloadStages;
	private bool	forward = true;

	private void Awake()
	{
		// Keeps this object across scene loads so the download callbacks and coroutines keep
		// running.
		DontDestroyOnLoad(gameObject);

		CheckDownload();

		tapJoyGo.SetActive(true);
	}

	private void Start()
	{
		MetaGame.Create();
	}

	private void CheckDownload()
	{
		if(BuildVersion.useObb && DeviceHelper.RunningOnAndroid())
		{
			string obbPath	= DeviceHelper.GetObbPath();
			bool   found	= DeviceHelper.IsObbDownloaded();

			Debug.Log(string.Format("Startup: obb path: {0}, found: {1}", obbPath, found));

			if(obbPath != null && !found)
			{
				Debug.Log(string.Format("Startup: downloading: {0}, found: {1}", obbPath, found));

				downloading 		= true;
				// One flag per 20% milestone, recreated on each attempt so every milestone is
				// reported once per attempt.
				downloadStages 		= new bool[] { false, false, false, false, false };

				dlCanvas.gameObject.SetActive(true);
				StartCoroutine("AnimateProgress");

				MetaAnalytics.DownloadStart();

				downloads.Download(BuildVersion.obbUrl, obbPath, OnDownloadProgressCallback, OnDownloadCompleteCallback);
			}
			else if(!found)
			{
				errorCanvas.gameObject.SetActive(true);
				fatalError		= true;
			}
		}
	}

	private void OnDownloadProgressCallback(int bytes, int total, int percentage)
	{
		dlPerc.text = percentage + "%";

		// For example, 45% marks stages 0 and 1 (20 and 40) if they are not yet set.
		for(int i = 1; i <= 5; i++)
		{
			if(percentage >= (i * 20) && !downloadStages[i-1])
			{
				downloadStages[i-1] = true;
				MetaAnalytics.DownloadProgress(i*20);
			}
		}
	}

	private void OnDownloadCompleteCallback(bool success)
	{
		Debug.Log("download completed with " + (success ? "success" : "error"));

		StartCoroutine(WaitForObb(success));
	}

	private IEnumerator WaitForObb(bool success)
	{
		if(success)
			yield return new WaitForSeconds(1f);

		MetaAnalytics.DownloadComplete(success);

		downloading = false;
		downloaded  = success;

		if(success)
		{
			dlCanvas.gameObject.SetActive(false);

			StopCoroutine("AnimateProgress");
		}
		else
		{
			// After a failure, pauses 3 seconds, then polls each frame until the network is
			// reachable, and calls CheckDownload again to restart the download.
			yield return new WaitForSeconds(3);

			Debug.Log("waiting for connection to resume the download...");

			while(Application.internetReachability == NetworkReachability.NotReachable)
			{
				yield return null;
			}

			Debug.Log("connection available; resuming the download...");

			CheckDownload();
		}
	}

	private IEnumerator AnimateProgress()
	{
		while(true)
		{
			if(forward)
				dlDots.text += "..";
			else
				dlDots.text = dlDots.text.Substring(2);

			// The dots grow by two until longer than 17 characters, then shrink by two until one
			// or none remain.
			if(forward && dlDots.text.Length > 17)
				forward = false;
			else if(!forward && dlDots.text.Length <= 1)
				forward = true;

			yield return new WaitForSeconds(0.05f);
		}
	}

	void Update()
	{
		if(downloading || fatalError)
		{
			// check if the user pressed the back key (for quiting the app)
			if(Input.GetKeyUp(KeyCode.Escape))
			{
				if(downloaded)
				{
					Debug.Log("obb downloaded; quitting...");
				}
				else
				{
					Debug.Log("obb download canceled; quitting...");
				}

				// quit the application
				Application.Quit();
			}
		}
	}
}
