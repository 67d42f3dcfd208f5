using Services;

namespace Socle.DistributedService
{
    /// <summary>
    /// Destinations (PMList lists) and the resources assigned to them (table DestinationResource).
    /// </summary>
    public class DestinationService
    {
        public void RemoveResource(int destinationId, int resourceId)
        {
            Db.Execute("delete from DestinationResource where list_id = @destinationId and idea_id = @resourceId", new { destinationId, resourceId });
        }
    }
}
