using System;
using Entities;
using kernel.Enums;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Business.Tests
{
    /// <summary>Test data made through the first commit's own code: a project, its members, a signed-in session.</summary>
    public static class TestData
    {
        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 10);

        public static EntityProject Project(ProjectKind kind = ProjectKind.Training)
        {
            RequestContext.Open();
            return BusinessProject.Create(0, Unique("project "), kind, 0);
        }

        public static EntityPMember Member(EntityProject project, string fname = "Ada", string lname = "Lovelace")
        {
            return BusinessMember.Create(Unique("m") + "@example.org", fname, lname, "", "fr-FR", project);
        }

        /// <summary>A new project with a member who has opened a session on it.</summary>
        public static EntityPMember SignedIn(ProjectKind kind = ProjectKind.Training)
        {
            var member = Member(Project(kind));
            Assert.Equal("true", BusinessProject.InitializeSessions(member));
            return member;
        }
    }
}
