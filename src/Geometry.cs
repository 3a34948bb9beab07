using UnityEngine;

/// <summary>
/// 2D geometry on bounds and rects (x, y only).
/// </summary>
public static class Geometry
{
	public enum Edge
	{
		Top,
		Bottom,
		Left,
		Right,
	}

	/// <summary>
	/// Left and Right are the vertical edges.
	/// </summary>
	public static bool IsVertical(Edge edge)
	{
		return edge == Edge.Left || edge == Edge.Right;
	}

	/// <summary>
	/// A random point on a randomly chosen edge of the bounds.
	/// </summary>
	public static Vector2 RandomPointOnEdge(Bounds bounds, out Edge edge)
	{
		edge = (Edge)Random.Range(0, 4);
		return RandomPointOnEdge(bounds, edge);
	}

	public static Vector2 RandomPointOnEdge(Bounds bounds, Edge edge)
	{
		switch (edge)
		{
		case Edge.Top:
			return new Vector2(Random.Range(bounds.min.x, bounds.max.x), bounds.max.y);
		case Edge.Bottom:
			return new Vector2(Random.Range(bounds.min.x, bounds.max.x), bounds.min.y);
		case Edge.Left:
			return new Vector2(bounds.min.x, Random.Range(bounds.min.y, bounds.max.y));
		default:
			return new Vector2(bounds.max.x, Random.Range(bounds.min.y, bounds.max.y));
		}
	}

	/// <summary>
	/// The point of the rect (edge or inside) nearest to point.
	/// </summary>
	public static Vector2 ClosestPointOnRect(Rect rect, Vector3 point)
	{
		return new Vector2(Mathf.Clamp(point.x, rect.min.x, rect.max.x), Mathf.Clamp(point.y, rect.min.y, rect.max.y));
	}

	/// <summary>
	/// The point of the segment from a to b nearest to point.
	/// </summary>
	public static Vector3 ClosestPointOnLine(Vector3 a, Vector3 b, Vector3 point)
	{
		Vector3 ab = b - a;
		return a + ab * Mathf.Clamp01(Vector3.Dot(point - a, ab) / ab.sqrMagnitude);
	}

	/// <summary>
	/// Positive when point lies to the left of the line from origin along direction, negative to
	/// the right, zero on it.
	/// </summary>
	public static float WhichSideOfVector(Vector2 origin, Vector2 direction, Vector2 point)
	{
		return direction.x * (point.y - origin.y) - direction.y * (point.x - origin.x);
	}

	public static Rect ToRect(Bounds bounds)
	{
		return Rect.MinMaxRect(bounds.min.x, bounds.min.y, bounds.max.x, bounds.max.y);
	}

	public static float Area(Rect rect)
	{
		return rect.width * rect.height;
	}

	/// <summary>
	/// Whether the rects overlap; intersection is the overlap, or an empty rect when they do not.
	/// </summary>
	public static bool Intersects(Rect a, Rect b, out Rect intersection)
	{
		float xMin = Mathf.Max(a.min.x, b.min.x);
		float yMin = Mathf.Max(a.min.y, b.min.y);
		float xMax = Mathf.Min(a.max.x, b.max.x);
		float yMax = Mathf.Min(a.max.y, b.max.y);
		if (xMin >= xMax || yMin >= yMax)
		{
			intersection = new Rect(0, 0, 0, 0);
			return false;
		}
		intersection = Rect.MinMaxRect(xMin, yMin, xMax, yMax);
		return true;
	}
}
