/*
 * Returns the whole file, read into memory, as the stream. fileName and extension are ignored, so
 * every requested part gets the same bytes.
 */
using System.IO;

namespace Configurator.BL.XMLStorage.FileStore;

public class ArchiveStreamStrategy : FileStoreBase
{
    public override Stream GetXmlFileStreamByName(string filePath, string extension)
    {
        var file = new MemoryStream(File.ReadAllBytes(filePath));
        return GetXmlFileStreamByStream(file, null, extension);
    }

    public override Stream GetXmlFileStreamByStream(Stream stream, string fileName, string extension)
    {
        return stream;
    }
}
