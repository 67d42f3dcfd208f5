using System.IO;

namespace Business
{
    /// <summary>
    /// A file received from the upload widget: its name and content.
    /// </summary>
    public class BusinessFineUpload
    {
        public string Filename { get; set; }
        public Stream InputStream { get; set; }

        /// <summary>Writes the content to the path, creating its folder when needed.</summary>
        public void SaveAs(string path)
        {
            var folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            if (InputStream.CanSeek)
            {
                InputStream.Position = 0;
            }
            using (var file = File.Create(path))
            {
                InputStream.CopyTo(file);
            }
        }
    }
}
