// Part of the stand-in of the Unity engine: cameras, canvases, renderers, materials, textures, the screen and the device (nothing is drawn).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Unity reports the real display; here the size and density are fixed, whatever the machine.
	/// </summary>
	public static class Screen
	{
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
		public static float dpi { get { return 320f; } }
	}

	public static class SystemInfo
	{
		// a stable id of this machine, shaped like an Android id (16 hex digits)
		public static string deviceUniqueIdentifier
		{
			get { return BitConverter.ToString(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).Replace("-", "").Substring(0, 16).ToLowerInvariant(); }
		}
		/// <summary>
		/// A fixed text, where Unity gives the device's model name.
		/// </summary>
		public static string deviceModel { get { return "stand-in"; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	/// <summary>
	/// An orthographic view over the fixed Screen: orthographicSize is half the visible height in world
	/// units, centred on the camera's position. The stand-in's default size (960) maps a screen pixel to one
	/// world unit, and cameras are orthographic unless set otherwise (the game is 2D).
	/// </summary>
	public class Camera : Behaviour
	{
		static readonly List<Camera> enabledCameras = new List<Camera>();

		public bool orthographic { get; set; } = true;
		public float orthographicSize { get; set; } = Screen.height / 2f;
		public Matrix4x4 worldToCameraMatrix { get; set; } = Matrix4x4.identity;

		/// <summary>
		/// The first enabled camera is main whatever its tag, whereas Unity picks the first enabled
		/// camera tagged MainCamera.
		/// </summary>
		public static Camera main { get { return enabledCameras.Count > 0 ? enabledCameras[0] : null; } }
		public static Camera[] allCameras { get { return enabledCameras.ToArray(); } }

		internal override void OnEngineEnable() { base.OnEngineEnable(); enabledCameras.Add(this); }
		internal override void OnEngineDisable() { base.OnEngineDisable(); enabledCameras.Remove(this); }

		float unitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

		/// <summary>
		/// These conversions always work as orthographic and use only the camera's position: the
		/// orthographic flag, the rotation and worldToCameraMatrix are not read, unlike Unity.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 c = transform.position;
			float k = unitsPerPixel;
			return new Ray(new Vector3(c.x + (position.x - Screen.width / 2f) * k, c.y + (position.y - Screen.height / 2f) * k, c.z), Vector3.forward);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 c = transform.position;
			float k = unitsPerPixel;
			return new Vector3((position.x - c.x) / k + Screen.width / 2f, (position.y - c.y) / k + Screen.height / 2f, position.z - c.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 s = WorldToScreenPoint(position);
			return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			return new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
	}

	public class Renderer : Component
	{
		Material _material;
		public Material material { get { return _material ?? (_material = new Material()); } set { _material = value; } }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
	}

	public class LineRenderer : Renderer
	{
		readonly List<Vector3> positions = new List<Vector3>();

		public void SetPosition(int index, Vector3 position)
		{
			while (positions.Count <= index)
				positions.Add(Vector3.zero);
			positions[index] = position;
		}
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

		public static int PropertyToID(string name)
		{
			int id;
			if (!ids.TryGetValue(name, out id))
				ids[name] = id = ids.Count + 1;
			return id;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<int, Vector4> values = new Dictionary<int, Vector4>();

		public Material() { }
		public Material(Material source) { name = source.name; foreach (var kv in source.values) values[kv.Key] = kv.Value; }

		Vector4 Get(int id) { Vector4 v; values.TryGetValue(id, out v); return v; }
		public void SetFloat(int nameID, float value) { values[nameID] = new Vector4(value, 0, 0, 0); }
		public float GetFloat(int nameID) { return Get(nameID).x; }
		public void SetVector(int nameID, Vector4 vector) { values[nameID] = vector; }
		public void SetColor(int nameID, Color color) { values[nameID] = new Vector4(color.r, color.g, color.b, color.a); }
		public Color GetColor(int nameID) { Vector4 v = Get(nameID); return new Color(v.x, v.y, v.z, v.w); }
	}

	public class Sprite : Object
	{
		/// <summary>
		/// Every argument is ignored and the sprite holds no texture, unlike Unity's, which is cut
		/// from the texture.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return new Sprite(); }
	}

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture2D : Texture
	{
		static readonly byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

		public Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

		/// <summary>
		/// Both do nothing here: no pixels are read from the screen or uploaded, unlike Unity.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }

		// A PNG of the texture's size: only its size is read back.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24)
				return false;
			for (int i = 0; i < 8; i++)
				if (data[i] != signature[i])
					return false;
			width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			return true;
		}

		// A valid, fully transparent PNG of the texture's size (nothing is drawn).
		public byte[] EncodeToPNG()
		{
			var png = new MemoryStream();
			png.Write(signature, 0, 8);
			var header = new MemoryStream();
			WriteInt(header, width); WriteInt(header, height);
			header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
			Chunk(png, "IHDR", header.ToArray());
			var pixels = new MemoryStream();
			using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true)) {
				byte[] row = new byte[1 + width * 4];
				for (int y = 0; y < height; y++)
					z.Write(row, 0, row.Length);
			}
			Chunk(png, "IDAT", pixels.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void WriteInt(Stream s, int v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }

		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] body = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
			data.CopyTo(body, 4);
			uint crc = 0xffffffff;
			foreach (byte b in body) {
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
			}
			WriteInt(s, data.Length);
			s.Write(body, 0, body.Length);
			WriteInt(s, (int)~crc);
		}
	}
}
