/*
 * Shakes the first orthographic camera by folding a translation into its world-to-camera matrix at
 * each step. The camera is looked up at Start, and again on Shake if none was found. With no
 * camera, UpdateShake returns false and the shake loop stops. OnComplete removes the last offset.
 */
using System;
using UnityEngine;

/// Shakes the camera.
public class CameraShaker : Shaker
{
	private Camera cam;

    private void Start()
	{
		cam = Array.Find(Camera.allCameras, (Camera c) => c.orthographic);
    }

    public override void Shake(Vector2 initialVector)
	{
		if (!cam)
		{
			cam = Array.Find(Camera.allCameras, (Camera c) => c.orthographic);
		}
		base.Shake(initialVector);
	}

	public override bool UpdateShake(Vector2 currentOffset, Vector2 newOffset, ref Vector2 vector)
	{
		if (!cam)
		{
			return false;
		}
		// Removes the previous offset and adds the new one, so the matrix only ever carries the
		// latest offset.
		cam.worldToCameraMatrix *= Matrix4x4.TRS(-currentOffset, Quaternion.identity, Vector3.one) * Matrix4x4.TRS(newOffset, Quaternion.identity, Vector3.one);
		return true;
	}

	public override void OnComplete(Vector2 currentOffset)
	{
		if (cam)
		{
			cam.worldToCameraMatrix *= Matrix4x4.TRS(-currentOffset, Quaternion.identity, Vector3.one);
		}
	}
}
