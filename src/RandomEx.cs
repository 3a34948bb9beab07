/*
 * Random helpers: repeat-avoiding ints, a fast seeded generator in [-1, 1) with disc samplers
 * built on it, and weighted index choice.
 */
using UnityEngine;

public static class RandomEx
{
  static int seed = 3197;

  public static int RangeNoRepeat(int min, int max, int last)
  {
    int num;

    // Integer Random.Range excludes max, so a single-value or empty range returns min instead of
    // retrying forever to avoid last.
    if (max - min <= 1) {
      return min;
    }

    do {
      num = Random.Range(min, max);
    } while (num == last);

    return num;
  }

  public static float FastPlusMinusOne()
  {
    // Multiplicative step whose int product wraps on overflow; dividing by 2^31 maps the signed
    // result into [-1, 1).
    seed *= 16807;
    return (float) seed / 2147483648.0f;
  }

  public static Vector3 InsideUnitDisc(Vector3 normal)
  {
    // Uses a helper axis that is not near-parallel to normal, because a cross product of parallel
    // vectors is zero.
    Vector3 otherAxis = Mathf.Abs(Vector3.Dot(normal, Vector3.up)) > 0.9 ? Vector3.back : Vector3.up;
    Vector3 axis1 = Vector3.Cross(normal, otherAxis);
    Vector3 axis2 = Vector3.Cross(axis1, normal);

    return axis1 * FastPlusMinusOne() + axis2 * FastPlusMinusOne();
  }

  public static Vector3 OnUnitDisc(Vector3 normal)
  {
    return InsideUnitDisc(normal).normalized;
  }

  public static int WeightedChoice(this float[] weights)
  {
    float total = 0;
    for (int i = 0; i < weights.Length; i++) {
      total += weights[i];
    }

    float choice = Random.Range(0f, total);
    float sum = 0;
    for (int i = 0; i < weights.Length; i++) {
      sum += weights[i];
      // With weights {1, 3} the total is 4: a choice of 0.5 gives 0 and a choice of 2 gives 1.
      if (choice < sum) {
        return i;
      }
    }

    return 0;
  }
}
