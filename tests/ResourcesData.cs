/*
 * Builds test data through the business layer: resources, which can be published, tags and themes,
 * extra members of the same project, and posted request forms. Resource re-reads the new idea
 * after the optional publish. Form turns alternating name and value strings into a
 * NameValueCollection inside a PostedForm. PostedForm serves that one collection both as Form and
 * through Unvalidated, so code reading either path sees the same values.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using Entities;
using kernel.Enums;

namespace Business.Tests
{
    /// <summary>What the resources tests make through the business layer, and the back-office form a request posts.</summary>
    static class ResourcesData
    {
        public static EntityIdea Resource(EntityPMember author, string title, bool published = false)
        {
            var resource = BusinessResource.Create(author.ProjectId, author.PMemberId, title, "");
            if (published)
            {
                BusinessResource.PublishOrUnpublish(resource.IdeaId, true);
            }
            // Reads the idea back instead of returning the object Create gave, so the returned
            // entity reflects the publish step when one ran.
            return BusinessResource.Get(resource.IdeaId, false);
        }

        public static EntityTag Tag(EntityPMember member, string label, SystemTagType type, string extId = null) =>
            BusinessTag.Create(new EntityTag { Label = label, ExtId = extId, Type = type, ProjectId = member.ProjectId }, member.ProjectId);

        /// <summary>A theme (category, tag type 1).</summary>
        public static EntityTag Category(EntityPMember member, string extId) => Tag(member, "Theme " + extId, (SystemTagType)1, extId);

        public static EntityPMember Colleague(EntityPMember member, string fname = "Grace", string lname = "Hopper") =>
            TestData.Member(BusinessProject.Get(member.ProjectId), fname, lname);

        /// <summary>The request of a posted form: name, value, name, value...</summary>
        public static HttpRequestBase Form(params string[] nameValue)
        {
            var form = new NameValueCollection();
            // Pairs are read two at a time, and an odd trailing name has no value and is dropped:
            // ("a","1","b") gives only a=1.
            for (int i = 0; i + 1 < nameValue.Length; i += 2)
            {
                form.Add(nameValue[i], nameValue[i + 1]);
            }
            return new PostedForm(form);
        }

        /// <summary>A posted back-office form, as the web front end hands the request on.</summary>
        internal class PostedForm : HttpRequestBase
        {
            class Values : UnvalidatedRequestValuesBase
            {
                readonly NameValueCollection form;
                public Values(NameValueCollection form) { this.form = form; }
                public override NameValueCollection Form => form;
            }

            readonly NameValueCollection form;
            public PostedForm(NameValueCollection form) { this.form = form; }
            /// <summary>
            /// A new Values wrapper is built on each access, but it wraps the same collection as
            /// Form.
            /// </summary>
            public override UnvalidatedRequestValuesBase Unvalidated => new Values(form);
            public override NameValueCollection Form => form;
        }
    }
}
