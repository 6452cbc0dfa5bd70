using global::System;

namespace PRIROLOR.Platform.Utility.DotNETExtensions.System {
  /// <summary>
  /// Weak reference that equals every other weak reference to the same object, so it can be used
  /// as a dictionary key for that object without keeping it alive. The hash code is taken from the
  /// object when the reference is made.
  /// </summary>
  public class BKWeakReference : WeakReference {

    private readonly int hashCode;

    public BKWeakReference(object target)
      : base(target) {
      this.hashCode = (target == null) ? 0 : target.GetHashCode();
    }

    public override bool Equals(object obj) {
      if (object.ReferenceEquals(this, obj)) {
        return true;
      }
      BKWeakReference other = obj as BKWeakReference;
      if (other == null || other.hashCode != this.hashCode) {
        return false;
      }
      object target = this.Target;
      return (target != null) && object.ReferenceEquals(target, other.Target);
    }

    public override int GetHashCode() {
      return this.hashCode;
    }
  }
}
