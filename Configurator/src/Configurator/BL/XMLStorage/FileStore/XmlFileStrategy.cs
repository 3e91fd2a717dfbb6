/*
 * Opens the plain XML file at the path and ignores extension. A missing file throws
 * FileNotFoundException, which LazyXML does not catch.
 */
using System.IO;

namespace Configurator.BL.XMLStorage.FileStore;

class XmlFileStrategy : FileStoreBase
{
    public override Stream GetXmlFileStreamByName(string filePath, string extension)
    {
        if (!File.Exists(filePath))
            throw new FileNotFoundException(filePath);
        return File.OpenRead(filePath);
    }

    public override Stream GetXmlFileStreamByStream(Stream stream, string fileName, string extension)
    {
        return stream;
    }
}
