/*
 * Lets a response body expose its raw content as a byte array.
 */
namespace IOLinkCore.Communications.Responses
{
    internal interface IBody
    {
        byte[] Bytes { get; }
    }
}
