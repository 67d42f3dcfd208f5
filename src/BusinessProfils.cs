using Entities;
using Services;

namespace Business
{
    /// <summary>
    /// The member profiles (PMROLE codes: ADM, USR...) of a project, described by the tags whose external id is
    /// "PROFIL_" followed by the code: label in the current culture and illustration.
    /// </summary>
    public static class BusinessProfils
    {
        public static EntityTag Get(int projectId, string profilCode)
        {
            if (string.IsNullOrWhiteSpace(profilCode))
            {
                return null;
            }
            return ServicesTag.GetByExtId(projectId, "PROFIL_" + profilCode.Trim().ToUpperInvariant(), Services.Common.CurrentCulture);
        }

        public static string GetIllustration(string prefix, EntityTag profil)
        {
            return ServicesTag.GetIllustration(prefix, profil.ProjectId, profil);
        }
    }
}
