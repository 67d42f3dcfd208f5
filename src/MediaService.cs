namespace Business
{
    /// <summary>
    /// Settings of the uploaded media.
    /// </summary>
    public static class MediaService
    {
        /// <summary>Sub-folder (by number) of MEDIA_STORAGE_PATH that receives the uploads of a kind of media.</summary>
        public enum MediaSettingsType
        {
            Badge = 5
        }
    }
}
