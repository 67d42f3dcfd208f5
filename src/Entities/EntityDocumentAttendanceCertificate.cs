/*
 * An attendance certificate: a PDF document that adds nothing to EntityDocumentPdf.
 */
namespace Entities
{
    public class EntityDocumentAttendanceCertificate : EntityDocumentPdf
    {

    }
}
