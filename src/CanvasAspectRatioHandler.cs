/*
 * Compares the screen's long-to-short side ratio with the configured required ratio at start. Only
 * when the screen is as square or squarer does it set the sibling CanvasScaler to match height
 * and, optionally, add an AspectRatioFitter with a fixed ratio. The width and height helpers
 * always return the longer side as width, so portrait and landscape screens compare the same way.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CanvasAspectRatioHandler : MonoBehaviour {
	public bool dontAddAspectRatioFitter = false;
	public int requiredAspectRatioWidth = 4;
	public int requiredAspectRatioHeight = 3;

	private CanvasScaler canvasScalar;
	private AspectRatioFitter fitter;
	/// <summary>
	/// Fixed ratio handed to the added fitter; the required width and height fields do not feed
	/// into it.
	/// </summary>
	private float aspectRatio = 0.5620915f;

	void Start () {
		if (!IsRequiredAspectRatio()) {
			return;
		}

		Debug.Log("Required Aspect Ratio detected: " +  GetAspectRationText( ));
		SetupAspectRatio ();
	}

	private void SetupAspectRatio () {
		canvasScalar = GetComponent<CanvasScaler>();
		canvasScalar.matchWidthOrHeight = 1; 
		// The null check keeps a repeated setup from adding a second fitter.
		if(!dontAddAspectRatioFitter && fitter == null){
			fitter = gameObject.AddComponent<AspectRatioFitter>();
			fitter.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
			fitter.aspectRatio = aspectRatio;
		}
	}

	private bool IsRequiredAspectRatio () {
		// Both ratios are rounded to two decimals before comparing. With the default 4:3 (1.33), a
		// 1024x768 screen gives 1.33 and qualifies, while 1920x1080 gives 1.78 and does not.
		float screenAspect = (float) Math.Round(GetScreenWidth() / GetScreenHeight(), 2);
		float requiredAspect = (float) Math.Round(GetRequiredWidth() / GetRequiredHeight(), 2);

		return screenAspect <= requiredAspect;
	}

	private string GetAspectRationText(){
		return string.Format("{0} : {1}", GetRequiredWidth(), GetRequiredHeight());
	}

	private float GetScreenWidth(){
		return Screen.width > Screen.height ? Screen.width : Screen.height;
	}

	private float GetScreenHeight(){
		return Screen.height > Screen.width ? Screen.width : Screen.height;
	}

	private float GetRequiredWidth(){
		return requiredAspectRatioWidth > requiredAspectRatioHeight ? requiredAspectRatioWidth : requiredAspectRatioHeight;
	}

	private float GetRequiredHeight(){
		return requiredAspectRatioHeight > requiredAspectRatioWidth ? requiredAspectRatioWidth : requiredAspectRatioHeight;
	}

}
