namespace Jalmetro.TachyonNET
{
    /// <summary>
    /// A managed reply that wraps the native struct TInternal; a new instance is handed the struct
    /// through Wrap.
    /// </summary>
    public interface ICallWraper<TInternal>
    {
        void Wrap(TInternal wrapee);
    }
}
