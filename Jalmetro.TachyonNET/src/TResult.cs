namespace Jalmetro.TachyonNET
{
    /// <summary>
    /// Result of a native call, and the result field of every reply struct.
    /// </summary>
    public enum TResult
    {
        OK = 0,
        InvalidParameter = 1,
        NotAuthenticated = 2,
        NotConnected = 3,
        NotFound = 4
    }
}
