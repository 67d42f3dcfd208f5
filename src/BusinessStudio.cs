/*
 * Maintains an idea's draft list, whose author and co-authors are replaced as a set. It also reads
 * the members of a resource's draft list, found by a derived external id.
 */
using kernel.Enums;
using Services;
using Entities;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Net.Http;
using Newtonsoft.Json;

namespace Business
{
    public static class BusinessStudio
    {
        public static EntityList AddUserToDraftList(int ideaId, int authorId, List<int> authors, bool sendMail = true)
        {
            EntityIdea idea = ServicesIdea.Get(ideaId);
            EntityList list = null;
            if (idea != null)
            {
                list = BusinessList.GetDraftList(ideaId, idea.ProjectId, authorId);

                if (list != null)
                {
                    var listPM = ServicesList.GetMembers(list.ListId);
                    var author = ServicesPMember.Get(authorId);
                    // coAuthors holds only the requested authors not yet on the list. Only these
                    // newly added co-authors are emailed, and only for contest ideas when sendMail
                    // is true.
                    var coAuthors = authors?.Except(listPM.Select(x => x.PMemberId)).ToList();
                    if (sendMail)
                    {
                        if (idea.ProjectKind == ProjectKind.Contest)
                        {
                            coAuthors?.ForEach(coAuthor =>
                            {
                                BusinessEmail.SendCoAuthorAddedEmail(idea, author, ServicesPMember.Get(coAuthor), "");

                            });
                        }

                    }


                    // Every current member is removed before the author and each entry in authors
                    // are added, so the list ends up matching the request. A null authors leaves
                    // only the author.
                    listPM.ToList().ForEach(x =>
                    {
                        ServicesList.RemovePMember(x.PMemberId, list.ListId);
                    });

                    ServicesList.AddPMember(authorId, list.ListId);

                    authors?.ForEach(x =>
                    {
                        ServicesList.AddPMember(x, list.ListId);
                    });

                    
                }
            }

            return list;
        }

        public static List<EntityPMember> GetProjectMembersFromDraftList(int resourceId)
        {
            List<EntityPMember> pmembers = new List<EntityPMember>();

            // The list is looked up in Common.CurrentProjectId by an id such as RESOURCE-DRAFT-42
            // for resource 42. When no list exists, an empty list is returned.
            string externalId = $"RESOURCE-DRAFT-{resourceId}";

            EntityList list = ServicesList.GetByExtId(Common.CurrentProjectId, externalId);

            if (list != null)
            {
                foreach (var item in ServicesList.GetMembers(list.ListId))
                {
                    pmembers.Add(item);
                }
            }

            return pmembers;
        }
    }
}
