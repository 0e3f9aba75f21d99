namespace Jalmetro.TachyonNET
{
    /// <summary>
    /// A reply whose strings are zero-terminated UTF-8 at offsets into one buffer.
    /// </summary>
    public interface IPackedStringObject
    {
        byte[] PackedStrings { get; }
    }
}
