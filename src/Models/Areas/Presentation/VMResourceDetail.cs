/*
 * Wraps the resource shown on a detail page.
 */
using Entities;

namespace Models.Areas.Presentation
{
    public class VMResourceDetail
    {
        public EntityIdea Resource { get; set; }
    }
}
