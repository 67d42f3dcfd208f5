/*
 * Wraps the resource shown on a hub detail page.
 */
using Entities;

namespace Models.Areas.Presentation
{
    public class VMHubResourceDetail
    {
        public EntityIdea Resource { get; set; }
    }
}
