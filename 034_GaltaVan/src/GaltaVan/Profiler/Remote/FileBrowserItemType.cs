/*
 * Kinds of entry a file browser can list: drive, directory or file.
 */
namespace GaltaVan.Profiler.Remote
{
    public enum FileBrowserItemType
    {
        Drive,
        Directory,
        File,
    }
}
