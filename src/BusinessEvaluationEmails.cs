/*
 * Passes evaluation-email lookups straight to the service layer, keyed by an evaluation link id, a
 * project member id, or both, and adds a Save that either updates or creates. Save looks for an
 * existing record with the same link and member pair before choosing between Update and Create.
 */
using Entities;
using Services;
using System.Collections.Generic;

namespace Business
{
    public static class BusinessEvaluationEmails
    {
        public static List<EntityEvaluationEmails> EvaluationGetEmailByEvaluationInResourceId(int EvaluationInResourceId)
        {
            return ServicesEvaluationEmails.EvaluationGetEmailByEvaluationInResourceId(EvaluationInResourceId);
        }

        public static EntityEvaluationEmails EvaluationGetEmailByEvaluationInResourceIdAndProjectMemberId(int EvaluationInResourceId, int ProjectMemberId)
        {
            return ServicesEvaluationEmails.EvaluationGetEmailByEvaluationInResourceIdAndProjectMemberId(EvaluationInResourceId, ProjectMemberId);
        }

        public static List<EntityEvaluationEmails> EvaluationGetEmailsByProjectMemberId(int ProjectMemberId)
        {
            return ServicesEvaluationEmails.EvaluationGetEmailsByProjectMemberId(ProjectMemberId);
        }

        public static int Save(EntityEvaluationEmails EntityEvaluationEmails)
        {
            // The link and member pair acts as the key: a match goes to Update and no match goes
            // to Create. A second Save for a pair that the first Create stored therefore updates
            // that record instead of adding a new one.
            if (EvaluationGetEmailByEvaluationInResourceIdAndProjectMemberId(EntityEvaluationEmails.EvaluationInResourceId, EntityEvaluationEmails.ProjectMemberId) != null)
            {
                return ServicesEvaluationEmails.Update(EntityEvaluationEmails);
            }
            else
            {
                return ServicesEvaluationEmails.Create(EntityEvaluationEmails);
            }
        }
    }
}
