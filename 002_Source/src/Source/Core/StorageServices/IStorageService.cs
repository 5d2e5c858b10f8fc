/*
 * Contract for file storage keyed by a LocationDirectory and a file name. Results come back as a
 * StorageResponse, reads hand their data out through out parameters, and GenerateFilePath exposes
 * the resolved path.
 */
namespace Source.Core.StorageServices
{
    public interface IStorageService
    {
        bool FileExist(LocationDirectory directory, string fileName);
        StorageResponse Write<T>(T writeObject, LocationDirectory directory, string fileName) where T : class;
        StorageResponse WriteBytes(byte[] writeBytes, LocationDirectory directory, string fileName);
        StorageResponse Read<T>(out T readObject, LocationDirectory directory, string fileName) where T : class;
        StorageResponse ReadBytes(out byte[] readBytes, LocationDirectory directory, string fileName);
        StorageResponse Delete(LocationDirectory directory, string fileName);

        string GenerateFilePath(LocationDirectory directory, string fileName);
    }
}
