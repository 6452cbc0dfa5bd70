/*
 * Node kinds reported by IStorageNode.Type; Unknown is the enum's default value.
 */
namespace PRIROLOR.Platform.Storage
{
    public enum StorageNodeType { Unknown, Folder, Recording, File, Setup };
}
