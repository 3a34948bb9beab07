/*
 * Feeds the current time into a "time" shader property on the image's material every frame. Awake
 * gives the image its own copy of its rendering material, so setting time affects only this image.
 */
using UnityEngine;
using UnityEngine.UI;

public class VHS : MonoBehaviour
{
    private int _timePropertyId;

    private Image image;

    private void Awake()
    {
        image = GetComponent<Image>();
        // The property id is looked up once and reused every frame.
        _timePropertyId = Shader.PropertyToID("time");
        image.material = new Material(image.materialForRendering);
    }
    	
	private void Start()
	{
	}

    private void Update()
    {
        image.materialForRendering.SetFloat(_timePropertyId, Time.time);
    }
}
