/*
 * Checks the links that the third-party learning integration builds for a resource and a member:
 * launch, session registration, unsubscribe, evaluation and team registration, plus Oracle
 * duration and content formatting. The provider is picked from the prefix of the resource's ExtId,
 * matched regardless of case. Each link is then assembled from extended properties, the member's
 * training record and the parts of its external id, sessions, and modality tags. The helpers
 * create those records before the resource is reloaded, partly through direct SQL. Expected URLs
 * start with the per-provider base URLs held in the constants.
 */
using System;
using Business.ThirdPartyServices.Oracle;
using Entities;
using kernel.Enums;
using mltctrl;
using Services;
using Socle.Contract.ResourceTrainingBlock;
using Socle.DistributedService;
using Xunit;

namespace Business.Tests
{
    /// <summary>Launch, registration, unsubscribe, evaluation and team links of the third-party learning services.</summary>
    public class ThirdPartyTests
    {
        /// <summary>
        /// Base URLs that the configuration is expected to give the Oracle and Syfadis services;
        /// each expected link for those providers starts with one of them.
        /// </summary>
        const string Oracle_ = "http://127.0.0.1:8083/";
        const string Syfadis_ = "http://127.0.0.1:8082/";

        /// <summary>A resource of the signed-in member's project with its provider id, code and extended properties.</summary>
        static EntityIdea Resource(EntityPMember member, string extId, string code = null, params string[] props)
        {
            // Creates the resource, sets ExtId and Code, and saves it before the extended
            // properties are attached to its id.
            var resource = BusinessResource.Create(member.ProjectId, member.PMemberId, TestData.Unique("resource "), "content");
            resource.ExtId = extId;
            resource.Code = code;
            BusinessResource.Save(resource);
            // props holds name/value pairs, so the loop steps by two.
            for (int i = 0; i < props.Length; i += 2)
                BusinessResource.SetOrDropExtProp(props[i], props[i + 1], resource.IdeaId);
            return resource;
        }

        /// <summary>The member's training record on the resource, as the provider's sync leaves it.</summary>
        static void Training(EntityIdea resource, EntityPMember member, string externalId, string status = null, int? eventId = null, bool mandatory = false)
        {
            // The member's training record on the resource, optionally tied to a session, with a
            // status and a mandatory flag.
            var training = new ResourceTrainingService().CreateResourceTraining(new ShortResourceTrainingDTO
            {
                ResourceId = resource.IdeaId, ProjectMemberId = member.PMemberId, EventId = eventId, Status = status, Mandatory = mandatory
            });
            // The external id is written by SQL. Its '_'-separated parts feed the links: for
            // example, '9001_7001' puts 9001 into the Oracle evaluation link.
            Db.Execute("update IdeaAsgn set external_id = @externalId where ideaasgn_id = @Id", new { externalId, training.Id });
        }

        static int Session(EntityIdea resource, EntityPMember member, string extId = null)
        {
            int eventId = ServicesEvent.Create(member.ProjectId, member.PMemberId, TestData.Unique("session "), "", false, null, 0, resource.IdeaId);
            // Sessions live in Message, keyed by message_id, and their ext_id is set directly.
            Db.Execute("update Message set ext_id = @extId where message_id = @eventId", new { extId, eventId });
            return eventId;
        }

        static void Modality(EntityIdea resource, SystemTagType type, string extId)
        {
            // A modality tag whose ExtId and type (for example elearning with System, or
            // evaluation with Evaluation) decide which Syfadis link is built.
            var tag = BusinessTag.Create(new EntityTag { ProjectId = resource.ProjectId, Label = TestData.Unique("modality "), ExtId = extId, Type = type },
                resource.ProjectId);
            BusinessResource.AddKeyword(tag.TagId, resource.IdeaId, false);
        }

        static void EnableWbt(int projectId)
        {
            // Turns on WBTPortalEnabled for the project, then drops the cached feature list so the
            // next read sees it.
            Features.Instance.Save(new EntityFeatureImport { ProjectId = projectId.ToString(), Code = "WBTPortalEnabled", Enabled = "1", Label = "ThirdPartyServices" });
            CacheManager<string>.Remove("CachedFeatures_" + projectId);
        }

        /// <summary>
        /// Reloads the resource so that links are built from its saved state, including extended
        /// properties and tags.
        /// </summary>
        static EntityIdea Get(EntityIdea resource) => BusinessResource.Get(resource.IdeaId);

        [Fact]
        public void OracleLaunchUrlIsTheEvaluationLinkOfTheTraining()
        {
            var member = TestData.SignedIn();
            var resource = Resource(member, "HCM_300100", null, "HCM_COURSE_ID", "300100");
            Training(resource, member, "9001_7001", "ACCEPTED");

            // evaluate/{HCM_COURSE_ID}/{first part of the external id}: 300100 and 9001 from
            // 9001_7001.
            Assert.Equal(Oracle_ + "evaluate/300100/9001", BusinessThirdPartyServices.GetLaunchUrl(Get(resource), member));
        }

        [Fact]
        public void SyfadisLaunchUrlIsTheSsoDeepLink()
        {
            var member = TestData.SignedIn();
            var resource = Resource(member, "SYFADIS_55", "TRN55", "Syfadis_SessionId", "Syfadis_99");
            Modality(resource, SystemTagType.System, "elearning");
            // External id Syfadis_12_34: 12 is the first path segment after sso/, and 34 is the
            // last, after the resource code.
            Training(resource, member, "Syfadis_12_34");

            // The training's second part (34) overrides the session of the extended property (99).
            Assert.Equal(Syfadis_ + "sso/12/TRN55/34", BusinessThirdPartyServices.GetLaunchUrl(Get(resource), member));
        }

        [Fact]
        public void LinkedinLearningLaunchUrlIsTheWebLinkOfTheTrainingSession()
        {
            var member = TestData.SignedIn();
            var resource = Resource(member, "LL_abc");
            int eventId = Session(resource, member);
            // The web link is an extended property of the session, not of the resource.
            ServicesMessage.SetExtProp("HCM_EXTERNAL_WEB_LINK", "http://127.0.0.1:8084/learning/abc", eventId);
            // The training is tied to that session, and that is how its web link is reached.
            Training(resource, member, "LL_1", eventId: eventId);

            Assert.Equal("http://127.0.0.1:8084/learning/abc", BusinessThirdPartyServices.GetLaunchUrl(Get(resource), member));
        }

        [Fact]
        public void WbtLaunchUrlIsTheExternalLauncher()
        {
            var member = TestData.SignedIn();
            EnableWbt(member.ProjectId);
            var resource = Resource(member, "WBT_42");

            // WBT resources launch through the platform's ExtLauncher page keyed by resource id,
            // not through a provider URL.
            Assert.Equal("/presentation/ThirdPartyServices/ExtLauncher/" + resource.IdeaId, BusinessThirdPartyServices.GetLaunchUrl(Get(resource), member));
        }

        [Fact]
        public void OracleSessionRegistrationUrlUsesTheSessionResource()
        {
            var member = TestData.SignedIn();
            var resource = Resource(member, "HCM_310", null, "HCM_COURSE_ID", "310");
            // The registration link takes the course id of the session's resource: register/310.
            int eventId = Session(resource, member, "HCM_S310");

            Assert.Equal(Oracle_ + "register/310", BusinessThirdPartyServices.GetSessionRegistrationUrl(BusinessEvent.Get(eventId), member));
        }

        [Fact]
        public void OracleSessionRegistrationUrlByResource()
        {
            var member = TestData.SignedIn();
            var resource = Resource(member, "HCM_320", null, "HCM_COURSE_ID", "320");

            Assert.Equal(Oracle_ + "register/320", BusinessThirdPartyServices.GetSessionRegistrationUrlByResource(Get(resource)));
        }

        [Fact]
        public void OracleUnsubscribeUrlNamesTheAssignmentOfTheActiveSession()
        {
            var member = TestData.SignedIn();
            var resource = Resource(member, "HCM_330", null, "HCM_COURSE_ID", "330");
            // ACCEPTED training on a session; unsubscribe/330/8330 takes the first part of 8330_1.
            Training(resource, member, "8330_1", "ACCEPTED", Session(resource, member));

            Assert.Equal(Oracle_ + "unsubscribe/330/8330", BusinessThirdPartyServices.GetSessionUnsubscribeUrlByResource(Get(resource)));
        }

        [Fact]
        public void OracleEvaluationUrlByResource()
        {
            var member = TestData.SignedIn();
            var resource = Resource(member, "HCM_340", null, "HCM_COURSE_ID", "340");
            // A COMPLETED training still gives the evaluation link, evaluate/340/8340.
            Training(resource, member, "8340_2", "COMPLETED");

            Assert.Equal(Oracle_ + "evaluate/340/8340", BusinessThirdPartyServices.GetEvaluationUrlByResource(Get(resource)));
        }

        [Fact]
        public void TeamRegistrationUrlOfOracleAndSyfadis()
        {
            var member = TestData.SignedIn();
            var oracle = Resource(member, "HCM_350", null, "HCM_COURSE_ID", "350");
            var syfadis = Resource(member, "SYFADIS_350", "TRN350");

            // Oracle's team link uses the course id, while Syfadis's uses the resource code.
            Assert.Equal(Oracle_ + "team/350", BusinessThirdPartyServices.GetRegisterFormationUrlForMyTeam(Get(oracle)));
            Assert.Equal(Syfadis_ + "training/TRN350", BusinessThirdPartyServices.GetRegisterFormationUrlForMyTeam(Get(syfadis)));
        }

        [Fact]
        public void OracleResourceDurationAndContent()
        {
            var member = TestData.SignedIn();
            // Both effort (1.5) and SYS_Duration (3) are set; the expected 01h:30m shows the
            // Oracle effort, read in hours, taking precedence.
            var resource = Resource(member, "HCM_360", null, "HCM_COURSE_ID", "360", "HCM_COURSE_EXPECTED_EFFORT", "1.5", "SYS_Duration", "3");

            Assert.Equal("01h:30m", Oracle.GetResourceDuration(Get(resource)));
            // In this example, runs of spaces become line breaks: four spaces give one <br/> and
            // ten give two.
            Assert.Equal("a<br/>b<br/><br/>c", Oracle.FormatContent("a    b          c"));
            // The item key is URL-encoded, so '=' appears as %3D.
            Assert.Equal("http://127.0.0.1:8083/?objType=WLF_LEARN_LEARNING_ITEM&action=NONE&objKey=learningItemId%3D360",
                Oracle.GetRegistrationUrlToSessionResource("http://127.0.0.1:8083/?", resource.IdeaId));
        }

        [Fact]
        public void CollaboratorsOfOracleAndSyfadis()
        {
            var member = TestData.SignedIn();
            // An api_consumer_ext_id starting with hcm_ marks the member as an Oracle
            // collaborator.
            Db.Execute("update Member set api_consumer_ext_id = 'hcm_77' where member_id = @MemberId", member);

            Assert.True(BusinessThirdPartyServices.IsOracleCollaborator(BusinessMember.Get(member.MemberId)));
            Assert.False(BusinessThirdPartyServices.IsSyfadisCollaborator(BusinessMember.Get(member.MemberId)));
        }

        [Fact]
        public void ProviderComesFromThePrefixAndUnknownProvidersGiveNoLink()
        {
            var member = TestData.SignedIn();
            Assert.Equal(kernel.Enums.ThirdPartyServices.ORACLE, BusinessThirdPartyServices.GetKind("hcm_1"));
            Assert.Equal(kernel.Enums.ThirdPartyServices.SYFADIS, BusinessThirdPartyServices.GetKind("Syfadis_1_2"));
            Assert.Equal(kernel.Enums.ThirdPartyServices.LINKEDIN_LEARNING, BusinessThirdPartyServices.GetKind("ll_1"));
            // HCM1 has no '_' after the prefix, so it names no provider; the lower-case hcm_ and
            // ll_ show prefixes are matched regardless of case.
            Assert.Equal(kernel.Enums.ThirdPartyServices.NONE, BusinessThirdPartyServices.GetKind("HCM1"));
            Assert.Equal(kernel.Enums.ThirdPartyServices.NONE, BusinessThirdPartyServices.GetKind(null));
            // WBT counts only while the project's WBTPortalEnabled feature is on.
            Assert.Equal(kernel.Enums.ThirdPartyServices.NONE, BusinessThirdPartyServices.GetKind("WBT_1"));

            var unknown = Get(Resource(member, "XYZ_1", "C1", "HCM_COURSE_ID", "1"));
            var wbtOff = Get(Resource(member, "WBT_1"));
            var syfadis = Get(Resource(member, "SYFADIS_1", "C1"));
            // A null resource, an unknown prefix, and WBT with the feature off each give null from
            // every link builder.
            foreach (var resource in new[] { null, unknown, wbtOff })
            {
                Assert.Null(BusinessThirdPartyServices.GetLaunchUrl(resource, member));
                Assert.Null(BusinessThirdPartyServices.GetSessionRegistrationUrlByResource(resource));
                Assert.Null(BusinessThirdPartyServices.GetSessionUnsubscribeUrlByResource(resource));
                Assert.Null(BusinessThirdPartyServices.GetEvaluationUrlByResource(resource));
                Assert.Null(BusinessThirdPartyServices.GetRegisterFormationUrlForMyTeam(resource));
            }
            Assert.Null(BusinessThirdPartyServices.GetSessionRegistrationUrl(null, member));
            // Syfadis has no session registration or evaluation link, even with a session.
            Assert.Null(BusinessThirdPartyServices.GetSessionRegistrationUrl(BusinessEvent.Get(Session(syfadis, member, "SYFADIS_S1")), member));
            Assert.Null(BusinessThirdPartyServices.GetSessionRegistrationUrlByResource(syfadis));
            Assert.Null(BusinessThirdPartyServices.GetEvaluationUrlByResource(syfadis));
            // This member's api_consumer_ext_id was never set, so it is not an Oracle
            // collaborator.
            Assert.False(BusinessThirdPartyServices.IsOracleCollaborator(BusinessMember.Get(member.MemberId)));
        }

        [Fact]
        public void OracleLinksWithoutOrWithAnUnusableTraining()
        {
            var member = TestData.SignedIn();
            var request = Resource(member, "HCM_400", null, "HCM_COURSE_ID", "400");
            var selfService = Resource(member, "HCM_401", null, "HCM_COURSE_ID", "401", "IXBETRO_EXTPROP_SELFSERVICE", "true");
            var canceled = Resource(member, "HCM_402", null, "HCM_COURSE_ID", "402");
            Training(canceled, member, "8402_1", "CANCELED");
            var noAssignment = Resource(member, "HCM_403", null, "HCM_COURSE_ID", "403");
            Training(noAssignment, member, "8403");
            var mandatory = Resource(member, "HCM_404", null, "HCM_COURSE_ID", "404");
            Training(mandatory, member, "8404_1", "ACCEPTED", mandatory: true);

            // With no training the launch link is a request link. The self-service property turns
            // it into a register link, and a CANCELED training counts as no training.
            Assert.Equal(Oracle_ + "request/400", BusinessThirdPartyServices.GetLaunchUrl(Get(request), member));
            Assert.Equal(Oracle_ + "register/401", BusinessThirdPartyServices.GetLaunchUrl(Get(selfService), member));
            Assert.Equal(Oracle_ + "request/402", BusinessThirdPartyServices.GetLaunchUrl(Get(canceled), member));
            // An external id with no '_' part gives an empty string rather than null, both for
            // launch and for evaluation.
            Assert.Equal("", BusinessThirdPartyServices.GetLaunchUrl(Get(noAssignment), member));
            Assert.Equal("", BusinessThirdPartyServices.GetEvaluationUrlByResource(Get(noAssignment)));
            // Unsubscribing needs a training on a session not yet ended.
            Assert.Equal("", BusinessThirdPartyServices.GetSessionUnsubscribeUrlByResource(Get(canceled)));
            // A mandatory training hides the team link, while a canceled one does not.
            Assert.Equal("", BusinessThirdPartyServices.GetRegisterFormationUrlForMyTeam(Get(mandatory)));
            Assert.Equal(Oracle_ + "team/402", BusinessThirdPartyServices.GetRegisterFormationUrlForMyTeam(Get(canceled)));
            // A null resource still gives the configured link, with an empty learning item id.
            Assert.Equal(Oracle_ + "register/", Oracle.GetRegisterToSessionUrl(null));
        }

        [Fact]
        public void SyfadisLinksFollowModalityTrainingAndMember()
        {
            var member = TestData.SignedIn();
            // Each call makes a Syfadis resource with a unique ExtId, code TRN, one modality tag
            // and, if given, a training with that external id.
            EntityIdea Syfadis(string modalityExtId, SystemTagType type, string training, params string[] props)
            {
                var resource = Resource(member, TestData.Unique("SYFADIS_"), "TRN", props);
                Modality(resource, type, modalityExtId);
                if (training != null)
                    Training(resource, member, training);
                return Get(resource);
            }

            // A web-link modality gives no launch link, even with a training.
            Assert.Null(BusinessThirdPartyServices.GetLaunchUrl(Syfadis("web", SystemTagType.RESOURCE_SYS_DELIVERY_MODE_WEB_LINK, "Syfadis_1_2"), member));
            // E-learning without a training falls back to the search page.
            Assert.Equal(Syfadis_ + "search", BusinessThirdPartyServices.GetLaunchUrl(Syfadis("elearning", SystemTagType.System, null), member));
            // Evaluation modality gives evaluation/{first part}/{code}/{second part}, taken from
            // Syfadis_1_2.
            Assert.Equal(Syfadis_ + "evaluation/1/TRN/2", BusinessThirdPartyServices.GetLaunchUrl(Syfadis("evaluation", SystemTagType.Evaluation, "Syfadis_1_2"), member));
            // With a one-part external id, the session comes from Syfadis_SessionId with its
            // prefix removed, here 99.
            Assert.Equal(Syfadis_ + "sso/1/TRN/99",
                BusinessThirdPartyServices.GetLaunchUrl(Syfadis("elearning", SystemTagType.System, "Syfadis_1", "Syfadis_SessionId", "Syfadis_99"), member));

            // Without a session: only an external member on a free-access resource gets the registration link.
            var free = Syfadis("elearning", SystemTagType.System, "Syfadis_1", "DALLADEX_FREE_ACCESS", "true");
            Assert.Null(BusinessThirdPartyServices.GetLaunchUrl(free, member));
            // Making the member external is the only change between the two calls on the
            // free-access resource.
            Db.Execute("update Member set is_external = true where member_id = @MemberId", member);
            Assert.Equal(Syfadis_ + "registration/TRN", BusinessThirdPartyServices.GetLaunchUrl(free, member));
            // The collaborator check works from ApiConsumerExtId on an unsaved member, with the
            // prefix in upper case here.
            Assert.True(BusinessThirdPartyServices.IsSyfadisCollaborator(new EntityMember { ApiConsumerExtId = "SYFADIS_3" }));
        }

        [Fact]
        public void WbtLaunchInThePlatformNeedsOneAcceptedSessionOfALearningPath()
        {
            var member = TestData.SignedIn();
            EnableWbt(member.ProjectId);
            // 'yes' does not count as true, so this resource launches through ExtLauncher like a
            // plain WBT one.
            var notBoolean = Resource(member, "WBT_1", null, "WBT_CLASS_TO_ETIPISPOC", "yes");
            var noSession = Resource(member, "WBT_2", null, "WBT_CLASS_TO_ETIPISPOC", "true");
            var notSpoc = Resource(member, "WBT_3", null, "WBT_CLASS_TO_ETIPISPOC", "true");
            // An accepted session on a resource that is not a path still gives an empty link, like
            // the resource with no session.
            ServicesEvent.ManageRegistration(member.PMemberId, "ACCEPTED", Session(notSpoc, member), member.PMemberId);
            // Turns the resource into a path with one section holding one bean, and returns that
            // section id for the expected URL.
            int LearningPath(EntityIdea resource)
            {
                ServicesSpoc.CreateFromIdea(resource.IdeaId);
                var first = ServicesSpocSection.Create(resource.IdeaId, "section", member.PMemberId);
                ServicesSpocBean.Create(first.SectionId, member.PMemberId, "bean");
                return first.SectionId;
            }
            var spoc = Resource(member, "WBT_4", null, "WBT_CLASS_TO_ETIPISPOC", "true");
            int section = LearningPath(spoc);
            ServicesEvent.ManageRegistration(member.PMemberId, "ACCEPTED", Session(spoc, member), member.PMemberId);
            var free = Resource(member, "WBT_5", null, "WBT_CLASS_TO_ETIPISPOC", "true");
            // Marked as a free-session resource and saved before its path and promotion are built.
            free.IsSessionLibre = true;
            BusinessResource.Save(free);
            int freeSection = LearningPath(free);
            // An OPEN promotion on which the member is never registered.
            ServicesSpoc.AddSession(DateTime.Now, DateTime.Now.AddDays(30), "OPEN", 0, ServicesSpoc.Get(free.IdeaId), true);

            Assert.Equal("/presentation/ThirdPartyServices/ExtLauncher/" + notBoolean.IdeaId, BusinessThirdPartyServices.GetLaunchUrl(Get(notBoolean), member));
            Assert.Equal("", BusinessThirdPartyServices.GetLaunchUrl(Get(noSession), member));
            Assert.Equal("", BusinessThirdPartyServices.GetLaunchUrl(Get(notSpoc), member));
            // With an accepted session on a path, the launch link opens the content page at its
            // first section.
            Assert.Equal("/spoc/content.aspx?s=" + section, BusinessThirdPartyServices.GetLaunchUrl(Get(spoc), member));
            // A free session needs no registration: the path's free session is taken.
            Assert.Equal("/spoc/content.aspx?s=" + freeSection + "&freeSession=1", BusinessThirdPartyServices.GetLaunchUrl(Get(free), member));
        }

        [Fact]
        public void DurationsFoldDaysIntoHoursAndDropZeroParts()
        {
            var member = TestData.SignedIn();
            // Each call creates a fresh HCM resource with the given properties and returns its
            // formatted duration.
            string Duration(params string[] props) => Oracle.GetResourceDuration(Get(Resource(member, "HCM_1", null, props)));

            // '0,25' is read with a comma as 0.25 h, which gives 15m, and the zero hour part is
            // dropped.
            Assert.Equal("15m", Duration("HCM_COURSE_EXPECTED_EFFORT", "0,25"));
            // 1.2345 h is 1 h plus 14.07 min, and 0.07 min is 4.2 s, which gives 01h:14m:04s.
            Assert.Equal("01h:14m:04s", Duration("HCM_COURSE_EXPECTED_EFFORT", "1.2345"));
            // 26 hours stay as 26h with no day part, and zero minutes are left out.
            Assert.Equal("26h", Duration("SYS_Duration", "26"));
            // An effort that cannot be parsed gives an empty string, while no property at all
            // gives null.
            Assert.Equal("", Duration("HCM_COURSE_EXPECTED_EFFORT", "abc"));
            Assert.Null(Duration());
            // Text without long runs of spaces comes back unchanged.
            Assert.Equal("plain", Oracle.FormatContent("plain"));
        }

        [Fact]
        public void LinksThatNeedATrainingOrAModality()
        {
            var member = TestData.SignedIn();
            // A LinkedIn Learning resource with no training gives null.
            Assert.Null(BusinessThirdPartyServices.GetLaunchUrl(Get(Resource(member, "LL_2")), member));

            // What the code gives when the record it reads is missing: a training outside any session (LinkedIn Learning),
            // no training (Oracle evaluation), no modality (Syfadis, checked before its try block).
            var outsideSession = Resource(member, "LL_3");
            Training(outsideSession, member, "LL_3");
            // A training with no session makes the LinkedIn Learning lookup throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => BusinessThirdPartyServices.GetLaunchUrl(Get(outsideSession), member));
            Assert.Throws<NullReferenceException>(() => BusinessThirdPartyServices.GetEvaluationUrlByResource(Get(Resource(member, "HCM_5"))));
            Assert.Throws<NullReferenceException>(() => BusinessThirdPartyServices.GetLaunchUrl(Get(Resource(member, "SYFADIS_5", "TRN")), member));
        }
    }
}
