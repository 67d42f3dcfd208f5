/*
 * Returns the LinkedIn Learning launch link for a resource that has training data and whose
 * external id maps to LINKEDIN_LEARNING. The link is the HCM_EXTERNAL_WEB_LINK property of the
 * training's linked event; in every other case the result is null.
 */
using Entities;
using kernel.Enums;

namespace Business.ThirdPartyServices.Oracle
{
    public static class LinkedinLearning
    {
        public static string GetLaunchUrl(EntityIdea resource)
        {
            if (resource.ResourceTraining is not null)
            {
                var thirdPartyServiceType = BusinessThirdPartyServices.GetKind(resource?.ExtId);

                if(thirdPartyServiceType == kernel.Enums.ThirdPartyServices.LINKEDIN_LEARNING)
                {
                    var isExistEvent = BusinessEvent.Get((int)resource.ResourceTraining.EventId);

                    return isExistEvent.GetExtPropKey("HCM_EXTERNAL_WEB_LINK");
                }
            }

            return null;
        }
    }
}
