/*
 * Base for stores that wrap another FileStoreBase and pass streams on to it.
 */
namespace Configurator.BL.XMLStorage.FileStore;

public abstract class DecoratorStrategy : FileStoreBase
{
    protected FileStoreBase fileStore;
    public DecoratorStrategy(FileStoreBase store)
    {
        fileStore = store;
    }
}
