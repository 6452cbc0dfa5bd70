namespace PRIROLOR.Platform.Utility.DotNETExtensions.System {
  /// <summary>
  /// Version number (major, minor, build, revision), made from a System.Version.
  /// </summary>
  public sealed class Version {

    private readonly global::System.Version version;

    private Version(global::System.Version version) {
      this.version = version;
    }

    public static explicit operator Version(global::System.Version version) {
      return version == null ? null : new Version(version);
    }

    public int Major {
      get { return this.version.Major; }
    }

    public int Minor {
      get { return this.version.Minor; }
    }

    public int Build {
      get { return this.version.Build; }
    }

    public int Revision {
      get { return this.version.Revision; }
    }

    public override string ToString() {
      return this.version.ToString();
    }
  }
}
