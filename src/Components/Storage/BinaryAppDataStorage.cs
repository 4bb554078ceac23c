/*
 * Points a BinaryDataStorage at MyAssemblyInfo's application data path, so callers choose only a
 * file name and extension.
 */
using TLOEditor.Components.Helper;

namespace TLOEditor.Components.Storage
{
    internal class BinaryAppDataStorage<T> : BinaryDataStorage<T>
    {
        public BinaryAppDataStorage(string fileName, string fileExtension)
            : base(MyAssemblyInfo.ApplicationDataPath(), fileName, fileExtension)
        {
        }
    }
}
