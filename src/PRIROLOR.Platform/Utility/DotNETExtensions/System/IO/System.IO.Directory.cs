/*
 * A static pass-through to the platform's directory calls. Each method forwards its arguments
 * unchanged and lets the platform's exceptions through to the caller.
 */
using global::System;
using global::System.IO;

namespace PRIROLOR.Platform.Utility.DotNETExtensions.System.IO {
  /// <summary>
  /// Directory operations; hands on to System.IO.Directory.
  /// </summary>
  public static class Directory {

    public static bool Exists(string path) {
      return global::System.IO.Directory.Exists(path);
    }

    public static void CreateDirectory(string path) {
      global::System.IO.Directory.CreateDirectory(path);
    }

    public static void Delete(string path, bool recursive) {
      // With recursive false the directory must be empty; otherwise the platform throws
      // IOException.
      global::System.IO.Directory.Delete(path, recursive);
    }

    public static string[] GetFiles(string path) {
      return global::System.IO.Directory.GetFiles(path);
    }

    public static string[] GetDirectories(string path) {
      return global::System.IO.Directory.GetDirectories(path);
    }

    public static void SetLastWriteTime(string path, DateTime lastWriteTime) {
      global::System.IO.Directory.SetLastWriteTime(path, lastWriteTime);
    }

    public static void Move(string sourceDirName, string destDirName) {
      global::System.IO.Directory.Move(sourceDirName, destDirName);
    }

    public static FileAttributes GetAttributes(string path) {
      // File.GetAttributes also works on a directory path, and for a directory the result includes
      // FileAttributes.Directory.
      return global::System.IO.File.GetAttributes(path);
    }

    public static void SetAttributes(string path, FileAttributes fileAttributes) {
      global::System.IO.File.SetAttributes(path, fileAttributes);
    }

    /// <summary>
    /// Creation time of the directory in UTC.
    /// </summary>
    public static DateTime GetCreationTimeBkUtc(string path) {
      // Returns exactly what Directory.GetCreationTimeUtc returns for the path.
      return global::System.IO.Directory.GetCreationTimeUtc(path);
    }

    /// <summary>
    /// Last write time of the directory in UTC.
    /// </summary>
    public static DateTime GetLastWriteTimeBkUtc(string path) {
      return global::System.IO.Directory.GetLastWriteTimeUtc(path);
    }
  }
}
