/*
 * Pulls one part out of a zip archive, given either as a path or as a stream, and returns it as an
 * in-memory stream. It returns null if no entry matches or if reading fails.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Configurator.BL.XMLStorage.FileStore;

public class ArchiveStrategy : FileStoreBase
{
    public override Stream GetXmlFileStreamByName(string filePath, string extension)
    {
        var file = new MemoryStream(File.ReadAllBytes(filePath));
        // Uses the name up to the first dot. For "ABC.zip" with extension "_conf", the first entry
        // whose name contains "ABC_conf" is taken.
        var fileName = Path.GetFileName(filePath).Split('.')[0];
        return GetXmlFileStreamByStream(file, fileName, extension);
    }

    public override Stream GetXmlFileStreamByStream(Stream stream, string fileName, string extension)
    {
        try
        {
            using var archive = new ZipArchive(stream);
            var entry = archive.Entries.FirstOrDefault(w => w.Name.Contains(fileName + extension));
            if (entry == default)
                return null;
            // The entry is copied out because the archive is disposed on return, and Position is
            // reset so readers start at the beginning.
            var data = new MemoryStream();
            entry.Open().CopyTo(data);
            data.Position = 0;
            return data;
        }
        catch (Exception e)
        {
            Console.WriteLine(e.ToString());
            return null;
        }
    }
}
