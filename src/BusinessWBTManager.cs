/*
 * Chooses the launch URL for a WBT resource. Resources not flagged WBT_CLASS_TO_ETIPISPOC go to
 * the external launcher route. Flagged resources with free sessions get a SPOC launch URL with
 * session 0. Other flagged resources need exactly one accepted session for this member, or the
 * result is an empty string.
 */
using Business.ThirdPartyServices.Oracle;
using Entities;
using kernel;
using Services;
using System;
using System.Linq;

namespace Business
{
    public class BusinessWBTManager
    {
        internal static string GetLaunchUrl(EntityIdea resource, EntityPMember projectMember)
        {
            // A missing or non-boolean property counts as false and sends the user to the external
            // launcher route for this resource id.
            _ = bool.TryParse(BusinessResource.GetExtProp("WBT_CLASS_TO_ETIPISPOC", resource.IdeaId), out var isWbtTakenInJaltarel);

            if (!isWbtTakenInJaltarel)
            {
                return "/presentation/ThirdPartyServices/ExtLauncher/" + resource.IdeaId.ToString();
            }

            if (!resource.IsSessionLibre)
            {
                var acceptedSessions = BusinessResource.GetLinkedEventsByStatus(resource.IdeaId, false, false, projectMember.PMemberId, "ACCEPTED");
                // Zero or several accepted sessions give no launch target, and the method falls
                // through to an empty string.
                if (acceptedSessions.Count == 1)
                {
                    return BusinessSpoc.GetLaunchButtonUrl(resource.IdeaId, acceptedSessions.First().EventId, false, acceptedSessions.Count);
                }
            }
            else if (resource.IsSessionLibre)
            {
                return BusinessSpoc.GetLaunchButtonUrl(resource.IdeaId, sessionId: 0, true);
            }

            return string.Empty;
        }
    }
}
