namespace Socle.DistributedService
{
    /// <summary>
    /// Project service handed through the auto-complete helpers; they call nothing on it.
    /// </summary>
    public class ProjectService
    {
    }
}
