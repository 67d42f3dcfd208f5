using Services;
using Xunit;

namespace Business.Tests
{
    public class PlatformTests
    {
        [Fact]
        public void OpeningASessionKeepsMemberAndProject()
        {
            var member = TestData.SignedIn();
            Assert.Equal(member.PMemberId, Common.CurrentPMember.PMemberId);
            Assert.Equal(member.ProjectId, BusinessCommon.CurrentProjectId);
        }
    }
}
