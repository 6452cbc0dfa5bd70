namespace PRIROLOR.Platform.Utility.DotNETExtensions.System {
	/// <summary>
	/// Comparison of doubles that are the result of arithmetic, where exact equality fails on
	/// rounding: two values are almost equal when they differ by less than 1e-9 of the larger.
	/// </summary>
	public static class DoubleExtensions {
		public static bool AlmostEquals(this double value, double other) {
			double scale = global::System.Math.Max(global::System.Math.Abs(value), global::System.Math.Abs(other));
			return global::System.Math.Abs(value - other) <= 1e-9 * (scale > 1 ? scale : 1);
		}
	}
}
