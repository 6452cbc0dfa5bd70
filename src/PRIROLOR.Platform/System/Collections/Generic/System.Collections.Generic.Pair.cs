namespace System.Collections.Generic {
  /// <summary>
  /// Two values kept together.
  /// </summary>
  [Serializable]
  public struct Pair<TFirst, TSecond> {

    public TFirst First;

    public TSecond Second;

    public Pair(TFirst first, TSecond second) {
      this.First = first;
      this.Second = second;
    }
  }
}
