// Stands in for CuteWebUI's uploader types (CuteWebUI.AttachmentItem, AttachmentItemCollection and the
// UploadAttachments control; a commercial library, not served here): an uploaded file waits in a temporary
// file until it is moved or copied to its storage place.
using System.Collections.Generic;
using System.IO;

namespace CuteWebUI
{
    public class AttachmentItem
    {
        string path;

        public AttachmentItem(string fileName, string temporaryPath)
        {
            FileName = fileName;
            path = temporaryPath;
        }

        public string FileName { get; }

        public int FileSize => (int)new FileInfo(path).Length;

        public void MoveTo(string destination)
        {
            if (File.Exists(destination))
                File.Delete(destination);
            File.Move(path, destination);
            path = destination;
        }

        public void CopyTo(string destination)
        {
            File.Copy(path, destination, true);
        }
    }

    public class AttachmentItemCollection : List<AttachmentItem>
    {
    }

    public class UploadAttachments
    {
        public AttachmentItemCollection Items { get; } = new AttachmentItemCollection();
    }
}
