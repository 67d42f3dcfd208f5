/*
 * A convention: a PDF document that adds nothing to EntityDocumentPdf.
 */
namespace Entities
{
    public class EntityDocumentConvention : EntityDocumentPdf
    {

    }
}
