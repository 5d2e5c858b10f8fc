/*
 * Outcome codes carried by each StorageResponse that StorageService returns; Success is 0.
 */
namespace Source.Core.StorageServices
{
    public enum StatusCode
    {
        Success,
        Error,
        FileNotFound,
        NotSerializable
    }
}
