/*
 * Carries one public file name field and has no behaviour of its own.
 */
namespace Business.Batch.Tasks
{
    public class RawDataSerialized
    {
        public string fileName;
    }
}
