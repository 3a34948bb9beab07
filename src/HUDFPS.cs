using UnityEngine;

/// <summary>
/// Frame-rate counter: every updateInterval seconds, text shows the frames per second measured
/// over that interval.
/// </summary>
public class HUDFPS : MonoBehaviour
{
	public float updateInterval = 0.5f;

	public string text = "";

	float intervalStart;
	int frames;

	void Update()
	{
		++frames;
		float elapsed = Time.realtimeSinceStartup - intervalStart;
		if (elapsed >= updateInterval)
		{
			text = string.Format("{0:F1} FPS", frames / elapsed);
			intervalStart = Time.realtimeSinceStartup;
			frames = 0;
		}
	}
}
