/*
 * Empty abstract base that the payload types derive from, giving them one common type.
 */
namespace Source.Core.WebServices.Payloads
{
    public abstract class Payload
    {
    }
}
