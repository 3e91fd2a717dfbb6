/*
 * Gets an XML part as a stream, either from a file path or from a stream that is already open.
 */
using System.IO;

namespace Configurator.BL.XMLStorage.FileStore;

public abstract class FileStoreBase
{
    public abstract Stream GetXmlFileStreamByName(string filePath, string extension);

    public abstract Stream GetXmlFileStreamByStream(Stream stream, string fileName, string extension);
}
