/*
 * Builds the notification panel for one project member from the latest-activity rows returned by
 * ServicesPMember. Rows are filtered by the current culture only when the configuration enables
 * it. Each row's oType picks a translated title prefix and a link. SIGNATURE and EVALUATION rows
 * need extra lookups to find the object being signed or evaluated. Rows that end up with the same
 * title are collapsed into one. Only the items that are kept add to the count of new
 * notifications.
 */
using Entities;
using Entities.Signature;
using kernel;
using kernel.Enums;
using Models.Areas.Presentation;
using mltctrl;
using Services;
using Services.Signature;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Business
{
    public static class BusinessNotification
    {
        /// <summary>
        /// Retourne les notifications pour un projet membre donné
        /// </summary>
        /// <param name="projectMemberId">Projet membre pour lequel on  récupère les notifications</param>
        /// <returns></returns>
        public static VMNotification GetNotifications(int projectMemberId)
        {
            DataSet dataSetNotificationForLatestChangesOfType;
            // When language filtering is on, the culture overload is used, and the second flag
            // decides whether rows with no language are also allowed; otherwise the plain overload
            // returns every row.
            if (CfgVar.USE_LNG_FILTERING == 1)
            {
                //Récupération de toutes les notifications limitées à la langue de l'utilisateur courant
                dataSetNotificationForLatestChangesOfType = ServicesPMember.GetNotificationForLatestActivity(projectMemberId, BusinessCommon.CurrentCulture, CfgVar.USE_LNG_FILTERING_NULL_ALLOWED == 1);
            }
            else
            {
                //Récupération de toutes les notifications
                dataSetNotificationForLatestChangesOfType = ServicesPMember.GetNotificationForLatestActivity(projectMemberId);
            }

            var items = new List<VMNotificationItem>();
            var result = new VMNotification();
            // If the data set fails this check, the result still gets an empty item list and a
            // new-notification count of zero.
            if (Utils.IsDataSetValid(dataSetNotificationForLatestChangesOfType))
            {
                //Parcours des items de la requête
                foreach (DataRow row in dataSetNotificationForLatestChangesOfType.Tables[0].Rows)
                {
                    int val;
                    // IsNew is true only when isNew parses as the integer 1. A null, empty or "2"
                    // value gives false.
                    var item = new VMNotificationItem
                    {
                        Title = row["title"]?.ToString(),
                        IsNew = int.TryParse(row["isNew"]?.ToString(), out val) && val == 1
                    };
                    int count;
                    // If ccount does not parse, count stays 0. It is used only for the %1
                    // substitution in the comment and community labels.
                    int.TryParse(row["ccount"]?.ToString(), out count);
                    string typeId = row["oType"].ToString();
                    // A type code not listed below keeps the raw title and gets neither Href nor
                    // OnClick.
                    switch (typeId)
                    {
                        //Nouvelle idée
                        case "I":
                            // New-object types use the pattern "label : title". The comment types
                            // below join the label and the title with a single space and no colon.
                            item.Title = BusinessResourceManager.GetStaticTranslation("tNotification_NewIdea") + " : " + item.Title;
                            item.Href = "/idea/details.aspx?i=" + row["oId"];
                            break;
                        //Nouveau commentaire sur une idée
                        case "IC":
                            item.Title = BusinessResourceManager.GetStaticTranslation("tNotification_NewComments").Replace("%1", count.ToString()) + " " + item.Title;
                            item.Href = "/idea/details.aspx?i=" + row["oId"];
                            break;
                        //Nouvel article
                        case "A":
                            item.Title = BusinessResourceManager.GetStaticTranslation("tNotification_NewArticle") + " : " + item.Title;
                            item.Href = "/article/details.aspx?a=" + row["oId"];
                            break;
                        //Nouveau commentaire sur un article
                        case "AC":
                            item.Title = BusinessResourceManager.GetStaticTranslation("tNotification_NewComments").Replace("%1", count.ToString()) + " " + item.Title;
                            item.Href = "/article/details.aspx?a=" + row["oId"];
                            break;
                        //Nouvel évènement
                        case "E":
                            item.Title = BusinessResourceManager.GetStaticTranslation("tNotification_NewEvent") + " : " + item.Title;
                            item.Href = "/event/details.aspx?e=" + row["oId"];
                            break;
                        //Nouveau commentaire sur un évènement
                        case "EC":
                            item.Title = BusinessResourceManager.GetStaticTranslation("tNotification_NewComments").Replace("%1", count.ToString()) + " " + item.Title;
                            item.Href = "/event/details.aspx?e=" + row["oId"];
                            break;
                        //Nouveau communauté
                        case "COMMUNITY":
                            item.Title = BusinessResourceManager.GetStaticTranslation("tNotification_NewCommunity").Replace("%1", count.ToString()) + " " + item.Title;
                            // Community rows open through a client-side SliderWindow call instead
                            // of an Href.
                            item.OnClick = "SliderWindow.Open('/Community/Home/Index/" + row["oId"] + "')";
                            break;
                        //Nouvelle recommendation
                        case "RECOMMENDATION":
                            item.Title = BusinessResourceManager.GetStaticTranslation("tNotification_NewRecommendation") + " : " + item.Title;
                            item.Href = "/idea/details.aspx?i=" + row["oId"];
                            break;
                        //Request of signature
                        case "SIGNATURE":
                            // oId must be an integer here, because int.Parse throws otherwise.
                            var signature = ServicesSignature.Get(int.Parse(row["oId"].ToString()));
                            // OpenNewTab is set before the type switch, so it stays true even for
                            // a signature type that matches no case.
                            item.OpenNewTab = true;
                            switch (signature.SignatureType)
                            {
                                case SignatureType.VoteOnSessionProject:
                                case SignatureType.VoteOnSessionInitiative:
                                    // Vote signatures expect SessionId to be set, because reading
                                    // Value on an empty nullable throws.
                                    var session = ServicesEvent.Get(signature.SessionId.Value);
                                    item.Title = BusinessResourceManager.GetStaticTranslation("tNotification_SignatureRequest") + ((EntityMessage)session).Title;
                                    // The link is the configured signing path with the signature
                                    // token appended directly.
                                    item.Href = CfgVar.SIGN_SESSION_PATH + signature.Token;
                                    break;
                                case SignatureType.DocumentSignature:
                                    var document = ServicesDocument.Get(signature.DocumentId.Value);
                                    item.Title = BusinessResourceManager.GetStaticTranslation("tNotification_DocumentSignatureRequest") + document.OriginalFileName;
                                    item.Href = CfgVar.SIGN_DOCUMENT_PATH + signature.Token;
                                    break;
                            }
                            break;
                        //Request of evaluation
                        case "EVALUATION":
                            var evaluation = BusinessEvaluationInResource.Get(int.Parse(row["oId"].ToString()));
                            // The title comes from the first id that is present, checked in the
                            // order idea, message, then project member. For example, if IdeaId is
                            // null and MessageId is 5, event 5's title is used. If none is set,
                            // the title is empty.
                            string objectTitle = evaluation.IdeaId.HasValue ? BusinessResource.Get(evaluation.IdeaId.Value).Title
                                                 : evaluation.MessageId.HasValue ? ((EntityMessage)BusinessEvent.Get(evaluation.MessageId.Value)).Title
                                                 : evaluation.ProjectMemberId.HasValue ? BusinessProjectMember.Get(evaluation.ProjectMemberId.Value).FullName : "";
                            item.Title = BusinessResourceManager.GetStaticTranslation("tNotification_EvaluationRequest") + " : " + objectTitle;
                            // Unlike the other links, this one is absolute and starts with the
                            // configured domain.
                            item.Href = CfgVar.DOMAIN + "Presentation/EvaluationResponse/Response/" + row["oId"];
                            break;
                    }
                    //Events shared with an external platform are not shown
                    if (typeId != "E" || !Services.Common.IsShare)
                    {
                        //Only one item per title
                        if (!items.Any(x => x.Title.Equals(item.Title, StringComparison.OrdinalIgnoreCase)))
                        {
                            // The duplicate check runs on the finished title and compares
                            // ordinally while ignoring case. The first row wins, so a later
                            // duplicate is dropped and not counted even if it is new.
                            items.Add(item);
                            if (item.IsNew)
                            {
                                result.NumberNewNotifications++;
                            }
                        }
                    }
                }
            }

            // Items is assigned even when empty, so callers get a list rather than null.
            result.items = items;

            return result;
        }
    }
}
