namespace Jalmetro.TachyonNET
{
    public enum PlayerStatus
    {
    }
}
