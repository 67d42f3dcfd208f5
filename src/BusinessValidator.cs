/*
 * Validates entered phone numbers, password changes, email changes and date ranges. Each method
 * returns a list of translated error messages, empty when the input is valid and, in most checks,
 * when the fields are left blank. Password and email checks may verify the current password
 * through member services and ask SQLUtils whether an address is already stored.
 */
using kernel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace Business
{
    public static class BusinessValidator
    {
        /// <summary>
        /// Null or blank input is trimmed and treated as valid, giving an empty list.
        /// </summary>
        public static List<string> CheckPhoneIsValid(string phoneNumer)
        {

            List<string> erreurs = new List<string>();
            phoneNumer = phoneNumer?.Trim();
            if (string.IsNullOrWhiteSpace(phoneNumer))
                return erreurs;

            // The pattern is unanchored, so any string containing a match passes: three digits in
            // optional parentheses, optional dash or spaces, three digits, then four digits; e.g.
            // "(555) 123-4567" and "call 5551234567 now" both pass.
            Regex rPhone = new Regex(@"\(?\d{3}\)?-? *\d{3}-? *-?\d{4}");
            if (string.IsNullOrWhiteSpace(phoneNumer) ||
                !rPhone.IsMatch(phoneNumer))
                erreurs.Add(BusinessResourceManager.GetStaticTranslation("tInvalidPhoneFormat"));

            return erreurs;
        }

        /// <summary>
        /// When all three fields are blank, no change was requested and no errors are returned.
        /// Otherwise the current password must match the member's, as checked by
        /// ServicesMember.GetMember. The new password must be non-blank and equal to its
        /// confirmation. Both failures can be reported together.
        /// </summary>
        public static List<string> CheckPasswordIsValid(int projectMemberId, string currentPassword,
            string newPassword, string newPasswordConfirm)
        {
            var erreurs = new List<string>();

            // The member is loaded before the blank check, so the lookup happens even when nothing
            // was entered.
            var pmember = Services.ServicesPMember.Get(projectMemberId);

            if (string.IsNullOrWhiteSpace(currentPassword) && string.IsNullOrWhiteSpace(newPassword) && string.IsNullOrWhiteSpace(newPasswordConfirm))
                return erreurs;

            if (string.IsNullOrWhiteSpace(currentPassword) || Services.ServicesMember.GetMember(pmember.Member.MemberId, currentPassword) == null)
                erreurs.Add(BusinessResourceManager.GetStaticTranslation("tNewPwdError_6"));

            if (string.IsNullOrWhiteSpace(newPassword) || string.IsNullOrWhiteSpace(newPasswordConfirm) || newPassword != newPasswordConfirm)
                erreurs.Add(BusinessResourceManager.GetStaticTranslation("tNewPwdError_1"));

            return erreurs;
        }


        /// <summary>
        /// Checks only that both new values are present and identical; no strength rule is applied
        /// here.
        /// </summary>
        public static List<string> CheckPasswordIsValid(string newPassword,
            string newPasswordConfirm)
        {
            var erreurs = new List<string>();

            if (string.IsNullOrWhiteSpace(newPassword) && string.IsNullOrWhiteSpace(newPasswordConfirm))
                return erreurs;

            if (string.IsNullOrWhiteSpace(newPassword) || string.IsNullOrWhiteSpace(newPasswordConfirm) || newPassword != newPasswordConfirm)
                erreurs.Add(BusinessResourceManager.GetStaticTranslation("tNewPwdError_1"));

            return erreurs;
        }

        /// <summary>
        /// Requires the current password, two identical well-formed addresses after trimming, and
        /// an address not already stored; several errors can be returned at once.
        /// </summary>
        public static List<string> CheckEmailIsValid(int projectMemberId, string currentPassword,
            string newEmail, string newEmailConfirm)
        {
            var erreurs = new List<string>();
            newEmailConfirm = newEmailConfirm?.Trim();
            newEmail = newEmail?.Trim();
            var pmember = Services.ServicesPMember.Get(projectMemberId);

            // Returns no errors when the password and both email fields are all blank.
            if (string.IsNullOrWhiteSpace(currentPassword) && string.IsNullOrWhiteSpace(newEmailConfirm) && string.IsNullOrWhiteSpace(newEmail))
                return erreurs;

            if (string.IsNullOrWhiteSpace(currentPassword) || Services.ServicesMember.GetMember(pmember.Member.MemberId, currentPassword) == null)
                erreurs.Add(BusinessResourceManager.GetStaticTranslation("tNewPwdError_6"));

            // MailAddress throws on a null, empty or malformed address, so a blank value is
            // reported here as a format error as well as by the mismatch check below.
            try
            {
                new MailAddress(newEmailConfirm);
                new MailAddress(newEmail);
            }
            catch (Exception)
            {
                erreurs.Add(BusinessResourceManager.GetStaticTranslation("tEmailIncorrectFormat"));
            }

            if (string.IsNullOrWhiteSpace(newEmailConfirm) || string.IsNullOrWhiteSpace(newEmail) || newEmailConfirm != newEmail)
                erreurs.Add(BusinessResourceManager.GetStaticTranslation("tEmailDoesNotMatch"));

            // Existence is checked on the confirmation value, even when it differs from the new
            // address or is malformed.
            if (SQLUtils.EmailExists(newEmailConfirm))
                erreurs.Add(BusinessResourceManager.GetStaticTranslation("tEmailAlreadyExist"));

            return erreurs;
        }

        /// <summary>
        /// A blank address yields both the format message and the mismatch message. When
        /// checkExistence is true, the duplicate message depends on whether email is used as the
        /// login.
        /// </summary>
        public static List<string> CheckEmailIsValid(string newEmail, bool checkExistence = true)
        {

            List<string> erreurs = new List<string>();
            newEmail = newEmail?.Trim();
            try
            {
                new MailAddress(newEmail);
            }
            catch (Exception)
            {
                erreurs.Add(BusinessResourceManager.GetStaticTranslation("tEmailIncorrectFormat"));
            }

            if (string.IsNullOrWhiteSpace(newEmail))
                erreurs.Add(BusinessResourceManager.GetStaticTranslation("tEmailDoesNotMatch"));

            if (checkExistence && SQLUtils.EmailExists(newEmail))
            {
                if (FeaturesManager.ProjectMember.IsEmailAsLoginEnabled)
                    erreurs.Add(BusinessResourceManager.GetStaticTranslation("tLoginAlreadyExist"));
                else
                    erreurs.Add(BusinessResourceManager.GetStaticTranslation("tEmailAlreadyExist"));
            }

            return erreurs;
        }

        /// <summary>
        /// The comparison with the confirmation ignores case, but only the new address is trimmed,
        /// so a confirmation with surrounding spaces fails the match.
        /// </summary>
        public static List<string> CheckEmailIsValid(string newEmail, string newConfirmEmail)
        {
            List<string> erreurs = new List<string>();
            newEmail = newEmail?.Trim();
            try
            {
                new MailAddress(newEmail);
            }
            catch (Exception)
            {
                erreurs.Add(BusinessResourceManager.GetStaticTranslation("tEmailIncorrectFormat"));
            }

            if (string.IsNullOrWhiteSpace(newEmail) || !newEmail.Equals(newConfirmEmail, StringComparison.OrdinalIgnoreCase))
                erreurs.Add(BusinessResourceManager.GetStaticTranslation("tNewEmailError_1"));

            // A stored address is reported only if it also resolves to a project member with a
            // positive id; a null lookup result compares as false.
            if (SQLUtils.EmailExists(newEmail))
            {
                var PMemberIdCrypted = Services.ServicesProject.GetPMemberFromEmail(newEmail)?.PMemberId;
                if (PMemberIdCrypted > 0)
                    erreurs.Add(BusinessResourceManager.GetStaticTranslation("tEmailAlreadyExist"));
            }

            return erreurs;
        }

        /// <summary>
        /// If either value is blank, no check is made. Both are parsed exactly as an eight-digit
        /// yyyyMMdd string with invariant culture. An unparsable value gives a format error, and
        /// from later than to gives an order error; equal dates pass.
        /// </summary>
        public static List<string> CheckDateSuperior(string from, string to)
        {
            var erreurs = new List<string>();

            if (!string.IsNullOrWhiteSpace(from) && !string.IsNullOrWhiteSpace(to))
            {
                DateTime dtFrom, dtTo;

                if (!string.IsNullOrWhiteSpace(from) && DateTime.TryParseExact(from, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtFrom)
                    && !string.IsNullOrWhiteSpace(to) && DateTime.TryParseExact(to, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtTo))
                {
                    if (dtFrom > dtTo)
                        erreurs.Add(BusinessResourceManager.GetStaticTranslation("tInvalidDateOrder"));
                }
                else
                {
                    erreurs.Add(BusinessResourceManager.GetStaticTranslation("tInvalidDateFormat"));
                }
            }
            return erreurs;
        }

        /// <summary>
        /// Tries the 24-hour pattern yyyyMMdd HH:mm:ss for both values, then the same pattern with
        /// an AM/PM designator, using the current culture. Both values must parse with the same
        /// pattern for their order to be compared; otherwise a format error is added.
        /// </summary>
        public static List<string> CheckDateTimeSuperior(string from, string to)
        {
            var erreurs = new List<string>();

            if (!string.IsNullOrWhiteSpace(from) && !string.IsNullOrWhiteSpace(to))
            {
                DateTime dtFrom;
                DateTime dtTo;

                if (!string.IsNullOrWhiteSpace(from) && DateTime.TryParseExact(from.Trim(), "yyyyMMdd HH:mm:ss", new CultureInfo(BusinessCommon.CurrentCulture), DateTimeStyles.None, out dtFrom)
                    && !string.IsNullOrWhiteSpace(to) && DateTime.TryParseExact(to.Trim(), "yyyyMMdd HH:mm:ss", new CultureInfo(BusinessCommon.CurrentCulture), DateTimeStyles.None, out dtTo))
                {
                    if (DateTime.Compare(dtFrom, dtTo) > 0)
                        erreurs.Add(BusinessResourceManager.GetStaticTranslation("tInvalidDateOrder"));
                }
                else if (!string.IsNullOrWhiteSpace(from) && DateTime.TryParseExact(from.Trim(), "yyyyMMdd HH:mm:ss tt", new CultureInfo(BusinessCommon.CurrentCulture), DateTimeStyles.None, out dtFrom)
                    && !string.IsNullOrWhiteSpace(to) && DateTime.TryParseExact(to.Trim(), "yyyyMMdd HH:mm:ss tt", new CultureInfo(BusinessCommon.CurrentCulture), DateTimeStyles.None, out dtTo))
                {
                    if (DateTime.Compare(dtFrom, dtTo) > 0)
                        erreurs.Add(BusinessResourceManager.GetStaticTranslation("tInvalidDateOrder"));
                }
                else
                {
                    erreurs.Add(BusinessResourceManager.GetStaticTranslation("tInvalidDateFormat"));
                }
            }
            return erreurs;
        }
    }
}
