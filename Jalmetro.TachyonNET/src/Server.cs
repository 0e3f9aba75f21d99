namespace Jalmetro.TachyonNET
{
    public static class Server
    {
        public enum MessageLevel
        {
        }

        public enum MessageKeyword
        {
        }
    }
}
