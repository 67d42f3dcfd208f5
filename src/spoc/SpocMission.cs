using kernel;

namespace spoc
{
    /// <summary>
    /// A mission of a spoc: a message tied to a session.
    /// </summary>
    public class SpocMission : Message
    {
        public SpocMission(int messageId) : base(messageId)
        {
        }
    }
}
