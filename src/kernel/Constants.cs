namespace kernel
{
    /// <summary>
    /// Base of the constant holders of the business layer (BusinessConstants).
    /// </summary>
    public class Constants
    {
    }
}
