/*
 * Operation result codes, with OK as 0 and the other outcomes following it.
 */
namespace PritaLia.Model
{
    public enum ErrorCode
    {
        OK,
        Error,
        NoConnection,

        UserReplacementDevice
    }
}
