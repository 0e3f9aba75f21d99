namespace Jalmetro.TachyonNET
{
    public enum LogLevel
    {
    }
}
