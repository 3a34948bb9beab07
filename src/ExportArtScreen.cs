/*
 * Batch-exports card art for wrestler ids in a range. A coroutine shows each card on the infocard
 * screen and saves a screenshot. It then reopens the screen in visualise mode, cuts the puck out
 * of the frame into its own PNG, and pastes it into a per-character sheet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class ExportArtScreen : MonoBehaviour
{
	public Text idFrom;
	public Text idTo;
	
	int from, to;

	public void Export()
	{
		from = int.Parse(idFrom.text);
		to = int.Parse(idTo.text);

		// Ids are clamped to 1..320; a from greater than to exports nothing.
		if (from <= 0) from = 1;
		if (to > 320) to = 320;

		Debug.Logf("ExportArt: exporting from {0} to {1} to {2}", from, to, Application.persistentDataPath);
		MetaGame.screens.StartCoroutine(ExportOne());
	}

	IEnumerator ExportOne()
	{
		// One sheet per character, kept across iterations so every wrestler of that character
		// fills its own cell, and the file is rewritten each time.
		Dictionary<string, Texture2D> characterPucksTexture = new Dictionary<string, Texture2D>();

		Rect screenRect = new Rect();
		bool haveRect = false;

		for(int i=from; i<=to; i++)
		{
			Debug.Logf("ExportArt: exporting {0}...", i);
			MetaGame.infoCardWrestlers = new List<WrestlerCard>();
			var showDef = WrestlerDef.FindById(i.ToString());
			var card = new WrestlerCard(null, showDef);
			MetaGame.infoCardWrestlers.Add(card);
			MetaGame.screens.ShowScreen("infocard");

			// Only the first card gets the extra half second; later cards wait 0.1 s.
			if (i == from)
			{
				yield return new WaitForSeconds(0.5f);	// wait screen to show
			}
			yield return new WaitForSeconds(0.1f);

			// Pixels are read after the frame is rendered, otherwise ReadPixels could capture an
			// unfinished frame.
			yield return new WaitForEndOfFrame();

			Application.CaptureScreenshot(String.Format("card{0:D3}.png", i));

			MetaGame.screens.CloseScreen();

			InfoCard.visualiseMode = true;
			MetaGame.screens.ShowScreen("infocard");
			yield return new WaitForSeconds(0.1f);

			yield return new WaitForEndOfFrame();

			InfoCard infoCard = GameObject.FindObjectOfType<InfoCard>();
			var puck = infoCard.visualisePuckContainer.transform.GetChild(0) as RectTransform;
			// The puck rect is measured once, from the first card, and reused for every later
			// card.
			if (!haveRect)
			{
				screenRect = GetScreenRect(puck);
				haveRect = true;
			}

			var tex = new Texture2D((int) screenRect.width, (int) screenRect.height);

			Texture2D characterTex = null;
			if (characterPucksTexture.ContainsKey(showDef.character))
			{
				characterTex = characterPucksTexture[showDef.character];
			}
			else
			{
				// Sheet is 3 puck widths by 2 puck heights.
				var newCharTex = new Texture2D((int)screenRect.width * 3, (int)screenRect.height * 2);
				characterPucksTexture[showDef.character] = newCharTex;
				characterTex = newCharTex;				
			}

			tex.ReadPixels(screenRect, 0, 0);
			tex.Apply();

			// Column from tier relative to the top three tiers, e.g. maxTier 5, tier 4 gives
			// column 1, x offset one puck width.
			int relativeTier = showDef.tier - (showDef.maxTier - 2);
			int height = 0;
			// Row by alignment: Face at y 0, Neutral at half a puck height, Heel at one puck
			// height.
			switch(showDef.originalAlignment)
			{
			case WrestlerAlignment.Face:
				height = 0;
				break;
			case WrestlerAlignment.Heel:
				height = (int)screenRect.height;
				break;
			case WrestlerAlignment.Neutral:
				height = (int)screenRect.height / 2;
				break;
			}
			characterTex.ReadPixels(screenRect, (int)(relativeTier * screenRect.width), height);
			characterTex.Apply();

			var bytes = tex.EncodeToPNG();
			File.WriteAllBytes(String.Format("puck{0:D3}.png", i), bytes);

			bytes = characterTex.EncodeToPNG();
			File.WriteAllBytes(String.Format("character{0:D3}.png", showDef.character), bytes);

			InfoCard.visualiseMode = false;
			MetaGame.screens.CloseScreen();
		}
	}

	/// <summary>
	/// Turns the rect's world corners into a screen-space bounding box, then insets it. For
	/// example, a box 100 by 60 at (10, 20) becomes 84 by 50 at (18, 25).
	/// </summary>
	public Rect GetScreenRect(RectTransform rectTransform)
	{
		Vector3[] corners = new Vector3[4];
		rectTransform.GetWorldCorners(corners);
		
		var xMin = float.PositiveInfinity;
		var xMax = float.NegativeInfinity;
		var yMin = float.PositiveInfinity;
		var yMax = float.NegativeInfinity;
		for (var i = 0; i < 4; i++)
		{
			// For Canvas mode Screen Space - Overlay there is no Camera; best solution I've found
			// is to use RectTransformUtility.WorldToScreenPoint with a null camera.
			
			// For Canvas mode Screen Space - Camera, this will need to be 
			// Camera.WorldToScreenPoint(rectTransform.root.rectTransform.position, null) instead.
			Vector3 screenCoord = RectTransformUtility.WorldToScreenPoint(null, corners[i]); 
			if (screenCoord.x < xMin) xMin = screenCoord.x;
			if (screenCoord.x > xMax) xMax = screenCoord.x;
			if (screenCoord.y < yMin) yMin = screenCoord.y;
			if (screenCoord.y > yMax) yMax = screenCoord.y;
			corners[i] = screenCoord;
		}
		
		Rect result = new Rect(
			xMin + 8,
			yMin + 5,
			xMax - xMin - 16,
			yMax - yMin - 10
			);
		return result;
	}
}
