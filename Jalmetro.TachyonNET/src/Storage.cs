namespace Jalmetro.TachyonNET
{
    public static class Storage
    {
        public enum StorageType
        {
        }

        public enum OnExistsOption
        {
        }
    }
}
