/*
 * Works on the archive folder directly and rescans it on every call, with no cache; each subfolder
 * is a store, and a file's device system is its name up to the first dot.
 */
using Configurator.Infrastructure.Consts;
using Configurator.Infrastructure.Enums;
using Configurator.Infrastructure.Interfaces;
using Configurator.Infrastructure.Models;

namespace Configurator.BL.Services;

/// <summary>
/// The archive files of the local archive folder (one folder per store).
/// </summary>
public class FileService : IFileService
{
    /// <summary>
    /// An empty storeName matches every store; the *.zip* pattern takes both .zip and .zip.lbin
    /// files.
    /// </summary>
    private static IEnumerable<string> Archives(string storeName = "") =>
        Directory.Exists(DefaultSettings.GetDefaultArcDir())
            ? Directory.GetDirectories(DefaultSettings.GetDefaultArcDir())
                .Where(d => string.IsNullOrEmpty(storeName) || Path.GetFileName(d) == storeName)
                .SelectMany(d => Directory.GetFiles(d, "*.zip*"))
            : Enumerable.Empty<string>();

    /// <summary>
    /// For example, ABC.zip.lbin and ABC.zip both give ABC.
    /// </summary>
    private static string DeviceSystem(string path) => Path.GetFileName(path).Split('.')[0];

    /// <summary>
    /// Local merges a device system found in several stores, or in both forms, into one entry.
    /// </summary>
    public List<string> GetFiles(GetFileState state) =>
        (state == GetFileState.Local ? Archives().Select(DeviceSystem).Distinct() : Archives()).ToList();

    public List<FileDeleteResult> DeleteFiles(string storeName, string deviceSystem)
    {
        return Archives(storeName)
            .Where(f => deviceSystem == null || DeviceSystem(f) == deviceSystem)
            .Select(f =>
            {
                var result = new FileDeleteResult
                {
                    StoreName = Path.GetFileName(Path.GetDirectoryName(f)),
                    DeviceSystem = DeviceSystem(f),
                    Path = f
                };
                // A failed delete leaves IsDelete false, and the remaining files are still tried.
                try
                {
                    File.Delete(f);
                    result.IsDelete = true;
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
                return result;
            }).ToList();
    }
}
