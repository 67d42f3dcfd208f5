/*
 * Fields of a media picker in the studio: label, modality kind, position, window level, path and
 * path type, name, flags for updating and read-only, and illustration paths.
 */
using Entities;
using kernel.Enums;

namespace Models.Areas.Shared
{
    /// <summary>A media picked in the studio (illustration, video ...).</summary>
    public class VMStudioConnectorGeneric
    {
        public string Label { get; set; }
        public ModalityKind Kind { get; set; }
        public int Position { get; set; }
        public int WindowLevel { get; set; }
        public string Path { get; set; }
        public string PathType { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Updatable and ReadOnly are separate flags, and both can be set.
        /// </summary>
        public bool Updatable { get; set; }
        public bool ReadOnly { get; set; }
        public string StudioIllustrationPath { get; set; }
        public string StudioIllustrationPathTarget { get; set; }
    }
}
