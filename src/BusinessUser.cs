/*
 * Registers a new user through the configured API consumer and attaches them to a project. Once
 * registration succeeds, the names are written back and the member is linked to the project. The
 * country and culture are then set, a role is applied according to the project kind, the hidden
 * flag is stored and the password is written. A failure in registration or project linking returns
 * false before any of the later steps run.
 */
using System;
using System.Configuration;
using Entities;
using HtmlAgilityPack;
using kernel;
using Models.Areas.Shared;
using Services;

namespace Business
{
    public static class BusinessUser
    {
        public static bool CreateUser(string email, string fname, string lname, int projectId, string language, string hashedPwd,bool isHidden)
        {
            var result = false;
         
            // Every input string is trimmed, so a null email, name or password throws here before
            // anything is registered.
            var mail = email.Trim();
            var firstName = fname.Trim();
            var lastName = lname.Trim();
            var password = hashedPwd.Trim();

            // Registration uses the consumer key from the APIConsumerKey app setting, and the
            // trimmed email fills both of the first two AutoRegisterMember arguments.
            var apiConsumerkey = ConfigurationManager.AppSettings["APIConsumerKey"];
            var consumer = new Consumer(apiConsumerkey);

            var memberId = consumer.AutoRegisterMember(mail, mail, firstName, lastName, password);
            var project = BusinessProject.Get(projectId);

            if (memberId > 0)
            {
                /// When creating the User, we should update his firstname and lastname
                new Member(memberId)
                {
                    FirstName = firstName,
                    LastName = lastName
                }.Update();

                if (ServicesProject.AddMember(memberId, projectId) > 0)
                {
                    result = true;
                }
            }

            // The steps below run only when registration and the project link succeeded.
            if (!result)
            {
                return result;
            }

            // Country is always set to FR. Culture is set only when a language is given, so an
            // empty language leaves the culture unchanged.
            Member dbmember = new Member(memberId)
            {
                Country = "FR",
            };

            try
            {
                var lng = language;
                if(!string.IsNullOrEmpty(lng))
                {
                    dbmember.Culture = lng;
                }
            }
            catch (Exception e)
            {
                BusinessElmah.Log(e);
            }

            dbmember.Update();

            var pMember = dbmember.GetProjectMember(projectId);
            // Partner projects give the member the SHA role; every other project kind gives USR.
            if(project.Kind == kernel.Enums.ProjectKind.PARTNER)
            {
                ServicesPMember.ApplyRole("SHA", pMember.PMemberId, project.ProjectId);
            }
            else
            {
                ServicesPMember.ApplyRole("USR", pMember.PMemberId, project.ProjectId);
            }

            // The member is hidden in the project when isHidden is set.
            BusinessCommon.ExecuteNonQuery($"update projectmember set isHidden = {(isHidden ? 1 : 0)} where pm_id = {pMember.PMemberId}");

            // The password is written last, keyed by the email, after the role and hidden flag are
            // in place.
            Member.UpdatePassword(password, mail);

            return result;
        }
    }
}
