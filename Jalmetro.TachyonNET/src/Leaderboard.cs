namespace Jalmetro.TachyonNET
{
    public static class Leaderboard
    {
        public enum AvatarSize
        {
        }
    }
}
