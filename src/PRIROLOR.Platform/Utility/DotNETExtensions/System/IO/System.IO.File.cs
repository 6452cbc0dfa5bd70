/*
 * A static pass-through to System.IO.File. Each method forwards its arguments unchanged and lets
 * the platform's exceptions reach the caller. Pairs such as GetCreationTimeUtc and
 * GetCreationTimeBkUtc call the same platform method.
 */
using global::System;
using global::System.IO;

namespace PRIROLOR.Platform.Utility.DotNETExtensions.System.IO {
  /// <summary>
  /// File operations; hands on to System.IO.File.
  /// </summary>
  public static class File {

    public static bool Exists(string path) {
      return global::System.IO.File.Exists(path);
    }

    public static FileStream Create(string path) {
      // Creates the file, or overwrites an existing one, and returns it open; the caller must
      // dispose the stream to release the file.
      return global::System.IO.File.Create(path);
    }

    public static FileAttributes GetAttributes(string path) {
      return global::System.IO.File.GetAttributes(path);
    }

    public static DateTime GetCreationTimeUtc(string path) {
      return global::System.IO.File.GetCreationTimeUtc(path);
    }

    public static DateTime GetLastWriteTimeUtc(string path) {
      return global::System.IO.File.GetLastWriteTimeUtc(path);
    }

    public static void Delete(string path) {
      global::System.IO.File.Delete(path);
    }

    public static void Copy(string sourceFileName, string destFileName) {
      // Throws IOException if destFileName already exists, because this overload does not
      // overwrite.
      global::System.IO.File.Copy(sourceFileName, destFileName);
    }

    public static void Move(string sourceFileName, string destFileName) {
      // Fails if destFileName already exists; the source path no longer exists afterwards.
      global::System.IO.File.Move(sourceFileName, destFileName);
    }

    public static void SetAttributes(string path, FileAttributes fileAttributes) {
      global::System.IO.File.SetAttributes(path, fileAttributes);
    }

    /// <summary>
    /// Creation time of the file in UTC.
    /// </summary>
    public static DateTime GetCreationTimeBkUtc(string path) {
      // Makes the same call as GetCreationTimeUtc above, so both return the same value.
      return global::System.IO.File.GetCreationTimeUtc(path);
    }

    public static void SetCreationTimeBkUtc(string path, DateTime creationTimeUtc) {
      global::System.IO.File.SetCreationTimeUtc(path, creationTimeUtc);
    }

    /// <summary>
    /// Last write time of the file in UTC.
    /// </summary>
    public static DateTime GetLastWriteTimeBkUtc(string path) {
      return global::System.IO.File.GetLastWriteTimeUtc(path);
    }

    public static void SetLastWriteTimeBkUtc(string path, DateTime lastWriteTimeUtc) {
      global::System.IO.File.SetLastWriteTimeUtc(path, lastWriteTimeUtc);
    }
  }
}
