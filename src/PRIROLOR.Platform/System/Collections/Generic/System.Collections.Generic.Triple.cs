/*
 * A value type with public writable fields, so assigning a Triple copies all three values, and
 * changing the copy leaves the source alone.
 */
namespace System.Collections.Generic {
  /// <summary>
  /// Three values kept together.
  /// </summary>
  [Serializable]
  public struct Triple<TFirst, TSecond, TThird> {

    public TFirst First;

    public TSecond Second;

    public TThird Third;

    public Triple(TFirst first, TSecond second, TThird third) {
      this.First = first;
      this.Second = second;
      this.Third = third;
    }
  }
}
