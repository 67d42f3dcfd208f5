/*
 * A registration sheet: a PDF document that adds nothing to EntityDocumentPdf.
 */
namespace Entities
{
    public class EntityDocumentRegistrationSheet : EntityDocumentPdf
    {

    }
}
