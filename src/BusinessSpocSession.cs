/*
 * Forwards session and instructor calls straight to ServicesSpocSession without adding any logic
 * of its own.
 */
using System.Collections.Generic;
using Entities;
using Services;


namespace Business
{
    public class BusinessSpocSession
    {
        public static EntitySpocSession Get(int sessionId)
        {
            return ServicesSpocSession.Get(sessionId);
        }

        /// <summary>
        /// The lookup needs both an instructor list id and a session id.
        /// </summary>
        public static List<EntityPMember> GetInstructor(int instructorListId, int sessionId)
        {
            return ServicesSpocSession.GetInstructor(instructorListId, sessionId);
        }

        public static bool DeleteInstructor(int projectMemberId, int sessionId)
        {
            return ServicesSpocSession.DeleteInstructor(projectMemberId, sessionId);
        }

        public static void AddInstructor(int projectMemberId, int sessionId)
        {
            ServicesSpocSession.AddInstructor(projectMemberId, sessionId);
        }

        /// <summary>
        /// Takes an instructor list id, unlike DeleteInstructor and AddInstructor, which take a
        /// session id.
        /// </summary>
        public static bool IsInstructor(int instructorListId, int projectMemberId)
        {
            return ServicesSpocSession.IsInstructor(instructorListId, projectMemberId);
        }
    }
}
