// Stand-in for the Vectrosity line-drawing plug-in: a line holds its points and settings; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
	public enum LineType
	{
		Continuous,
	}

	public enum Joins
	{
		Weld,
	}

	public enum EndCap
	{
		Back,
	}

	public class VectorLine
	{
		public List<Vector3> points3;
		public Material material;
		public bool active = true;
		public bool continuousTexture;
		public bool smoothColor;
		public float textureScale;
		public float textureOffset;
		public string endCap;

		public VectorLine(string name, List<Vector3> points, Material material, float width, LineType lineType, Joins joins)
		{
			this.points3 = points;
			this.material = material;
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

		/// <summary>
		/// Nothing is drawn in this stub, and SetColor and SetWidth store nothing, unlike
		/// Vectrosity, which renders the line with its colours and widths.
		/// </summary>
		public void Draw()
		{
		}
	}
}
