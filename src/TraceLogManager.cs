using System;
using System.Collections.Generic;
using System.Web;
using Entities;
using kernel;
using kernel.Enums;
using Models;
using Models.Areas.Presentation;
using Services;

namespace Business
{
    /// <summary>
    /// Records member activity in the trace log and, outside hub projects, updates badges and
    /// experience points. Each instance does its work inside its constructor.
    /// </summary>
    public class TraceLogManager
    {
        public TraceLogManager(string verb, string _object, int? objectId)
            : this(verb, _object, objectId, null)
        {
        }

        /// <summary>
        /// Permet d'ajouter une entrée dans le traceLog
        /// l'entrée est executé dans un thread secondaire, pour ne pas bloquer le thread principal le temps de l'éxecution 
        /// (notamment pour le calcul du niveau )
        /// </summary>
        /// <param name="verb">action effectué sur l'objet</param>
        /// <param name="_object">nature de l'objet traité</param>
        /// <param name="objectId">identifiant unique de l'objet</param>
        /// <param name="additionnalInfo">information complementaire a l'objet</param>
        /// <param name="enabledForBatch">
        /// indique si l'opération provient des batch, dans ce cas il faut forcer l'ajout
        /// a faire pour toutes les actions executé par les batch : 
        /// - envoi de proposition de suggestion avec seuil
        /// </param>
        public TraceLogManager(string verb, string _object, int? objectId, object additionnalInfo, bool enabledForBatch = false)
        {
            // Exceptions are logged and swallowed so that tracing never breaks the request that
            // triggered it.
            try
            {
                //ne sauvegardé pas dans le tracelog les actions pour les visiteurs
                if ((HttpContext.Current != null && HttpContext.Current.Session != null && BusinessCommon.CurrentPMember != null && !BusinessCommon.CurrentPMember.IsHidden) || enabledForBatch == true) 
                {
                    int _objectId = objectId ?? 0;
                    string _additionnalInfo = string.Empty;
                    if (additionnalInfo != null)
                    {
                        // type not string
                        if (!additionnalInfo.GetType().Name.Equals("String"))
                        {
                            // je le sérialise pour le mettre en forme json
                            _additionnalInfo = Newtonsoft.Json.JsonConvert.SerializeObject(additionnalInfo);
                        }
                        else
                        {
                            // je le passe tel quel
                            _additionnalInfo = additionnalInfo != null ? additionnalInfo.ToString() : null;
                        }
                    }

                    // Context values are read here on the request thread, because
                    // HttpContext.Current is unavailable inside the background task.
                    if (enabledForBatch == false)
                    {
                        if (BusinessCommon.Consumer != null && BusinessCommon.CurrentPMember != null &&
                            BusinessCommon.CurrentPMember.PMemberId != 0 && BusinessCommon.CurrentProject != null)
                        {

                            int projectMemberId = BusinessCommon.CurrentPMember.PMemberId;
                            int memberId = BusinessCommon.CurrentMemberId;
                            int projectId = BusinessCommon.CurrentProjectId;
                            int consumerId = BusinessCommon.Consumer.ConsumerId;
                            ProjectKind projectKind = BusinessCommon.CurrentProject.Kind;
                            bool badgeEnabled = FeaturesManager.Badges.IsBadgeEnabled;
                            bool experienceEnabled = FeaturesManager.IsExperienceEnabled;

                            // The task is not awaited: the request does not wait for badge or
                            // experience calculation, and errors reach only the log in
                            // UpdateTraceLog.
                            System.Threading.Tasks.Task.Run(() => UpdateTraceLog(verb, _object, _objectId, _additionnalInfo, memberId, consumerId, projectId, projectMemberId, badgeEnabled, experienceEnabled, projectKind));
                        }
                    }
                    else // on force l'ajout
                    {
                            // Batch calls run synchronously with fixed ids of 1, a Personal
                            // project kind, and badges and experience turned off.
                            UpdateTraceLog(verb, _object, _objectId, _additionnalInfo, 1, 1, 1, 1, false, false, ProjectKind.Personal);
                    }

                }
            }
            catch (Exception ex)
            {
                BusinessElmah.Log(ex, "error on tracelog treatment");
            }

        }

        private static void UpdateTraceLog(string verb, string _object, int objectId, string additionnalInfo, int memberId, int consumerId, int projectId, int projectMemberId, bool badgeEnabled, bool experienceEnabled, ProjectKind projectKind)
        {
            try
            {
                ServicesTracelog.Send(memberId, consumerId, projectId, verb, _object, objectId, additionnalInfo, "");

                // Hub projects get only the trace log entry, never badges or experience.
                if (projectKind != ProjectKind.Hub)
                {
                    if (badgeEnabled)
                    {
                        // update badges
                        ServicesTracelog.UpdateBadges(verb, _object, objectId, projectId, projectMemberId,
                            memberId, consumerId);
                    }

                    if (experienceEnabled)
                    {
                        // update experience
                        ServicesTracelog.UpdateExperiencePoint(consumerId, verb, _object, memberId, projectId, objectId);
                    }
                }
            }
            catch (Exception ex)
            {
                BusinessElmah.Log(ex, "error on tracelog update");
            }
        }

        /// <summary>
        /// lance le traitement de sauvegarde du traceLog, selon le contexte du viewModel passé en parametre
        /// </summary>
        /// <param name="viewModel">contexte </param>
        public static T Handle<T>(T viewModel)
        {
            // The view model is returned unchanged, so a controller can wrap its return value in
            // this call. The type is matched by its simple name, so a renamed view model is
            // silently no longer traced.
            if (viewModel != null)
            {
                try
                {
                    // a partir du contexte , je peux tracer l'action - utilisation du nom de l'object 
                    switch (viewModel.GetType().Name)
                    {
                        case "VMResourceDetail":
                            // lecture d'une ressource 
                            ResourceDetail(viewModel);
                            break;
                        case "VMHubResourceDetail":
                            // lecture d'une ressource 
                            ResourceHubDetail(viewModel);
                            break;
                        case "VMProfil":
                            // lecture profil
                            Profil(viewModel);
                            break;
                        case "VMDisplayBook":
                            // lecture des details d'un livre
                            BookDetails(viewModel);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    BusinessElmah.Log(ex, "cannot handle tracelog");
                }
            }

            return viewModel;
        }

        #region private - helpers handle

        private static void ResourceDetail<T>(T viewModel)
        {
            // The cast goes through object because a generic T cannot be cast directly to a
            // concrete type.
            VMResourceDetail model = (VMResourceDetail)(object)viewModel;
            //on ajoute une ligne dans le log 
            new TraceLogManager("viewed", "idea", model.Resource?.IdeaId, new { Title = model.Resource?.Title });
        }

        private static void ResourceHubDetail<T>(T viewModel)
        {
            VMHubResourceDetail model = (VMHubResourceDetail)(object)viewModel;
            //on ajoute une ligne dans le log 
            new TraceLogManager("viewed", "idea", model.Resource?.IdeaId, new { Title = model.Resource?.Title });
        }

        private static void Profil<T>(T viewModel)
        {
            VMProfil model = (VMProfil)(object)viewModel;
            // Both the viewer's and the viewed member's names and emails are stored in the
            // additional info as JSON.
            new TraceLogManager("viewed", "pmember", model.ProfilUser?.PMemberId,
                new { from_name = BusinessCommon.CurrentPMember?.FullName, from_email = BusinessCommon.CurrentPMember?.Email, to_name = model.ProfilUser?.FullName, to_email = model.ProfilUser?.Email });
        }

        private static void BookDetails<T>(T viewModel)
        {
            VMDisplayBook model = (VMDisplayBook)(object)viewModel;
            //on ajoute une ligne dans le log 
            new TraceLogManager("viewed", "idea", model.BookId, new { model.Title });
        }

        #endregion

        /// <summary>
        /// Retourne l'historique des ressources les plus partagée
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<EntityTraceLog> GetShareDashboardTraceLog()
        {
            return ServicesTracelog.GetIdeasByVerbs(BusinessCommon.CurrentProjectId, "viewed", true, CfgVar.IDEA_SHARE_ACTIVITY_NUMBER);
        }

        /// <summary>
        /// Obtenir historique du membre par member id et current project
        /// </summary>
        /// <param name="projectMemberId"></param>
        /// <returns></returns>
        public static IEnumerable<EntityTraceLog> GetProjectMemberHistorical(int projectMemberId)
        {
            return ServicesTracelog.GetProjectMemberHistorical(projectMemberId);
        }

        /// <summary>
        /// recuperer des donnée de tracelog par verb et par data json object counterField
        /// </summary>
        /// <param name="projectId">target projet contenant les ressources </param>
        /// <param name="verb">verb sur lequel on va selectionner</param>
        /// <param name="objectLog">type de ressource ('idea', etc) </param>
        /// <param name="objectId">objectId (ex : resource.id) </param>
        /// <param name="count"> nb d' éléments à retourner max</param>
        /// <returns></returns>
        public static List<EntityTraceLog> GetByVerbsAndObject(int projectId, string verb, string objectLog, int objectId, int count)
        {
            // The count argument is ignored; the query always asks for at most 2000 entries.
            return ServicesTracelog.GetByVerbsAndObject(projectId, verb, objectLog, objectId, 2000);
        }

        /// <summary>
        /// recuperer un seul element de tracelog
        /// </summary>
        /// <param name="id">trace log id</param>
        /// <returns></returns>
        public static EntityTraceLog Get(int id)
        {
            return ServicesTracelog.Get(id);
        }
    }
}
