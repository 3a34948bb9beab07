// Part of the stand-in of the Unity engine: UnityEngine.Random.
namespace UnityEngine
{
	public static class Random
	{
		static int seedValue = System.Environment.TickCount;
		static System.Random rng = new System.Random(seedValue);

		public static int seed { get { return seedValue; } set { seedValue = value; rng = new System.Random(value); } }

		/// <summary>0 to 1, both included.</summary>
		public static float value { get { return (float)(rng.Next(0x1000001) / (double)0x1000000); } }

		public static float Range(float min, float max) { return min + (max - min) * value; }

		/// <summary>max excluded (min when max &lt;= min).</summary>
		public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }

		public static Vector2 insideUnitCircle
		{
			get
			{
				double a = rng.NextDouble() * 2 * System.Math.PI, r = System.Math.Sqrt(rng.NextDouble());
				return new Vector2((float)(r * System.Math.Cos(a)), (float)(r * System.Math.Sin(a)));
			}
		}
	}
}
