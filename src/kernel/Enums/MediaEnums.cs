namespace kernel.Enums
{
    /// <summary>
    /// Kinds of stored media; Scorm and Iframe have the values of Business.BusinessEnums.MediaKind.
    /// </summary>
    public enum MediaKind
    {
        Scorm = 3,
        Iframe = 8,
        UploadedMediaIframe = 9
    }

    /// <summary>
    /// Sub-folder (by number) of MEDIA_STORAGE_PATH that holds a media of this type.
    /// </summary>
    public enum MediaType
    {
        Organization = 1
    }

    /// <summary>
    /// Sub-folder (by number) of MEDIA_STORAGE_PATH for static files.
    /// </summary>
    public enum StaticFileKind
    {
        AVATAR = 2
    }

    /// <summary>
    /// Sub-folders (by number) of MEDIA_STORAGE_PATH that hold uploads before they are moved.
    /// </summary>
    public enum SaveImgTo
    {
        temp = 3,
        tempStudio = 4
    }

    /// <summary>
    /// Generated documents; same values as Business.BusinessEnums.DocumentType.
    /// </summary>
    public enum DocumentType
    {
        SIGNATURE_SHEET = 1,
        CONVOCATION = 2,
        CERTIFICATE = 3,
        CONVENTION = 4
    }

    public enum UploadTargetKind
    {
        ProjectMember = 1
    }

    /// <summary>
    /// Message types; ConversationEvent matches Business.BusinessEnums.MessageType.Event.
    /// </summary>
    public enum MessageType
    {
        ConversationEvent = 3
    }

    public enum EventType
    {
        EVENT = 3
    }

    /// <summary>
    /// Result of an antivirus scan: the scanner's exit code (0 clean, 2 threat found), -1 when
    /// the scanner is missing.
    /// </summary>
    public enum ScanResult
    {
        AntivirusNotFound = -1,
        Ok = 0,
        isClean = Ok,
        AntivirusFileNotFound = 1,
        AntivirusConsiderAsVirus = 2
    }

    public enum SignatureType
    {
        FREE = 0,
        SESSION_LINK = 1,
        SESSION_INTERFACE_TABLETTE = 2,
        CONVENTION_DOCUMENT = 3,
        DocumentSignature = 4,
        VoteOnSessionProject = 5,
        VoteOnSessionInitiative = 6
    }

    public enum SignatureCreatorType
    {
        ADMIN = 0,
        CLIENT = 1
    }

    public enum TypeLogTrace
    {
        created,
        updated,
        deleted,
        enabled,
        disabled
    }

    public enum TypeLogObject
    {
        customReport,
        group,
        newsletter,
        place,
        studiomedia,
        studiotemplate
    }
}
