// Stand-in for the Vectrosity line-drawing plug-in: a line holds its points and settings; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
	public enum LineType
	{
		Continuous,
		Discrete,
	}

	public enum Joins
	{
		None,
		Fill,
		Weld,
	}

	public enum EndCap
	{
		None,
		Front,
		Back,
		Both,
	}

	public class VectorLine
	{
		public string name;
		public List<Vector3> points3;
		public Material material;
		public float lineWidth;
		public LineType lineType;
		public Joins joins;
		public bool active = true;
		public bool continuousTexture;
		public bool smoothColor;
		public float textureScale;
		public float textureOffset;
		public string endCap;

		public VectorLine(string name, List<Vector3> points, Material material, float width, LineType lineType, Joins joins)
		{
			this.name = name;
			this.points3 = points;
			this.material = material;
			this.lineWidth = width;
			this.lineType = lineType;
			this.joins = joins;
		}

		public static void SetEndCap(string name, EndCap capType, Material material, float offset, Texture2D texture)
		{
		}

		public void SetColor(Color color, int index)
		{
		}

		public void SetWidth(float width, int index)
		{
		}

		public void Draw()
		{
		}
	}
}
