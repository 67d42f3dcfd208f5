/*
 * One permission entry: object and action strings with an integer Value.
 */
namespace Entities
{
    public class EntityProjectMemberPermission
    {
        public string ObjectPermission { get; set; }
        public string ActionPermission { get; set; }
        public int Value { get; set; }
    }
}
