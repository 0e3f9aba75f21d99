namespace Jalmetro.TachyonNET
{
    public enum MatchStatus
    {
    }
}
