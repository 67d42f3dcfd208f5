/*
 * Static facade over the spoc services for the current project. It resolves which spoc or idea id
 * to use, saves spoc editor forms, builds the launch URL, and reads and updates each member's
 * per-bean progress. In Training projects, lookups are redirected either from an idea to its
 * parent (Get, GetSpoc) or from a shared spoc to the current project's child copy
 * (GetSpocFromShare, GetSpocId). Progress methods read a member's bean status rows from
 * GetPMStats, where a status of "Completed" marks a finished bean. ValidateBean and ValidateBeans
 * write that status back through UpdatePMStat. Many methods read the current project and member
 * from Services.Common or BusinessCommon, so a project and member context must be set before
 * calling them.
 */
namespace Business
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Reflection;
	using System.Web;
	using System.Xml;
	using Dal.Spoc;
	using DataProviders.Spoc;
	using DataProviders.Tracking;
	using Entities;
	using kernel;
	using kernel.Enums;
	using Models;
	using Models.Areas.BackOffice.EditorFor;
	using mltctrl;
	using Services;
	using spoc;
	using System.Web.Mvc;

	public static class BusinessSpoc
	{
		/// <summary>
		/// In Training projects, builds the spoc from the idea's parent when spocId names an idea
		/// with a positive parent id. Otherwise, or when the lookup finds nothing, it builds from
		/// spocId itself. Example: idea 12 with ParentIdeaId 5 yields Spoc(5), while idea 12
		/// without a parent yields Spoc(12).
		/// </summary>
		public static spoc.Spoc GetSpoc(int spocId)
		{
			spoc.Spoc spoc = null;
			if (Services.Common.CurrentProject.Kind == ProjectKind.Training)
			{
				// Get the parent LP. This is ugly, but it would require a lot more effort to use the "real" spoc id for the summary
				EntityIdea learningPath = ServicesIdea.Get(spocId);
				if (learningPath != null && learningPath.IdeaId > 0 && learningPath.ParentIdeaId.HasValue && learningPath.ParentIdeaId.Value > 0)
				{
					spoc = new spoc.Spoc(learningPath.ParentIdeaId.Value);
				}
			}

			if (spoc == null)
			{
				spoc = new spoc.Spoc(spocId);
			}

			return spoc;
		}

		/// <summary>
		/// Uses the same parent redirection as GetSpoc but returns the service entity. Unlike
		/// GetSpoc, it accepts any parent value, including zero. It falls back to spocId only when
		/// the parent lookup returns null.
		/// </summary>
		public static EntitySpoc Get(int spocId)
		{
			EntitySpoc spoc = null;
			if (Services.Common.CurrentProject.Kind == ProjectKind.Training)
			{
				// Get the parent LP. This is ugly, but it would require a lot more effort to use the "real" spoc id for the summary
				EntityIdea learningPath = ServicesIdea.Get(spocId);
				if (learningPath != null && learningPath.IdeaId > 0 && learningPath.ParentIdeaId.HasValue)
				{
					spoc = ServicesSpoc.Get(learningPath.ParentIdeaId.Value);
				}
			}

			if (spoc == null)
			{
				spoc = ServicesSpoc.Get(spocId);
			}

			return spoc;
		}

		public static int? GetDefaultFreePromotion(int spocId)
		{
			return ServicesSpoc.GetDefaultSessionFree(spocId);
		}

		/// <summary>
		/// Reads the entity for spocId directly, without the Training parent redirection that Get
		/// applies.
		/// </summary>
		public static EntitySpoc GetCurrentSpoc(int spocId)
		{
			return ServicesSpoc.Get(spocId);
		}

		/// <summary>
		/// For a shared spoc in a Training project, picks the first child idea owned by the current
		/// project. Example: children in projects 3 and 7 with current project 7 give the spoc of
		/// the project-7 child. Any other case uses the shared id.
		/// </summary>
		public static spoc.Spoc GetSpocFromShare(int shareSpocId)
		{
			spoc.Spoc spoc = null;
			var ideas = ServicesIdea.GetByParentId(shareSpocId);
			if (ideas.Any(x => x.ProjectId == Services.Common.CurrentProjectId) &&
				Services.Common.CurrentProject.Kind == ProjectKind.Training)
			{
				spoc = new spoc.Spoc(ideas.Where(x => x.ProjectId == Services.Common.CurrentProjectId).First().IdeaId);
			}

			if (spoc == null)
			{
				spoc = new spoc.Spoc(shareSpocId);
			}

			return spoc;
		}

		/// <summary>
		/// Get Spoc ID from section ID (handle copy in backoffice)
		/// </summary>
		/// <param name="sectionId">Id de la section</param>
		/// <returns>Id du parcours original</returns>
		public static int GetSpocId(int sectionId)
		{
			// The section records the shared parent spoc id. In a Training project the id returned
			// is that of the first child copy owned by the current project, if one exists.
			var section = new SpocSection(sectionId);

			var ideas = ServicesIdea.GetByParentId(section.SpocId);
			if (ideas.Any(x => x.ProjectId == Services.Common.CurrentProjectId) &&
				Services.Common.CurrentProject.Kind == ProjectKind.Training)
			{
				return ideas.Where(x => x.ProjectId == Services.Common.CurrentProjectId).First().IdeaId;
			}
			return section.SpocId;
		}

		public static void CreateFromIdea(int resourceId)
		{
			ServicesSpoc.CreateFromIdea(resourceId);
		}

		public static DataSet GetInstructorDashboard(int sessionId, int? organizationId = null)
		{
			return ServicesSpoc.GetInstructorDashboard(sessionId, organizationId);
		}

		/// <summary>
		/// Adds the member as designer. In Studio projects it then syncs the draft list for the
		/// spoc's idea and author, passing the designer list's current member ids.
		/// </summary>
		public static bool AddDesigner(int spocId, int projectMemberId)
		{
			var spoc = new spoc.Spoc(spocId);
			if (spoc != null)
			{
				spoc.AddDesigner(projectMemberId);

				if (Services.Common.CurrentProject.Kind == ProjectKind.Studio)
				{
					List<int> resourceList = null;
					if (spoc.DesignerListId > 0)
					{
						// When DesignerListId is zero or less, resourceList stays null and is
						// passed on as null to AddUserToDraftList.
						resourceList = ServicesList.GetMembers(spoc.DesignerListId, null).Select(x => x.PMemberId).ToList();
					}
					BusinessStudio.AddUserToDraftList(spoc.IdeaId, spoc.AuthorId, resourceList, true);
				}

				return true;
			}

			return false;
		}

		// Used to add a user to a session (ASP.NET form)
		public static bool AddProjectMemberToSession(int projectMemberId, int sessionId, bool? mandatory = null, bool isStateless = false)
		{
			// Stateless calls and calls outside an HTTP request register with inviter id 0, so
			// CurrentPMember is not read.
			var session = new SpocSession(sessionId);
			int inviterId = 0;
			if (!isStateless && HttpContext.Current != null && HttpContext.Current.Request != null)
			{
				inviterId = Business.BusinessCommon.CurrentPMember.PMemberId;
			}
			// Success means RegisterSession returned a value greater than zero.
			if (session.RegisterSession(projectMemberId, true, inviterId, mandatory) > 0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// An idea counts as a spoc only when the service returns an entity with a positive
		/// DesignerListId.
		/// </summary>
		public static bool IsSpoc(int ideaId)
		{
			var spoc = ServicesSpoc.Get(ideaId);
			if (spoc != null && spoc.DesignerListId > 0)
				return true;

			return false;
		}

		/// <summary>
		/// Acts only when the editor carries a resource with a non-zero IdeaId. The resource is
		/// returned unchanged as a reference.
		/// </summary>
		public static EntityIdea Save(EditorForResource editor, HttpRequestBase request, TempDataDictionary tempData)
		{
			if (editor != null && editor.Resource != null && editor.Resource.IdeaId != 0)
			{
				// if m is not a spoc, it should also create a session
				if (!IsSpoc(editor.Resource.IdeaId))
				{
					// Converts a plain idea into a spoc. The cache entries keyed by the idea id
					// are dropped before CreateFromIdea runs.
					CacheManager<string>.Remove(string.Format("CachedIdea_{0}", editor.Resource.IdeaId));
					CacheManager<string>.Remove(string.Format("CachedSpocGetInfo_{0}", editor.Resource.IdeaId));

					ServicesSpoc.CreateFromIdea(editor.Resource.IdeaId);

					if (Services.Common.CurrentProject.Kind == ProjectKind.Studio)
					{
						// Studio projects also get a session in state OPEN that starts now and
						// ends 1000 years later. It is flagged with SYS_SpocShareSession and
						// titled "Share session". The author is then added to the draft list.
						int newSessionId = ServicesSpoc.AddSession(DateTime.Now, DateTime.Now.AddYears(1000), "OPEN", 0, ServicesSpoc.Get(editor.Resource.IdeaId), false);

						ServicesMessage.SetExtProp("SYS_SpocShareSession", "true", newSessionId);
						var sessionMessage = ServicesMessage.Get(newSessionId);
						sessionMessage.Title = "Share session";
						ServicesMessage.Save(sessionMessage);

						BusinessStudio.AddUserToDraftList(editor.Resource.IdeaId, editor.Resource.AuthorId, null, true);
					}
				}

				// The caches are cleared again, whether or not a conversion happened, before the
				// spoc is read for updating.
				CacheManager<string>.Remove(string.Format("CachedIdea_{0}", editor.Resource.IdeaId));
				CacheManager<string>.Remove(string.Format("CachedSpocGetInfo_{0}", editor.Resource.IdeaId));

				var m = ServicesSpoc.Get(editor.Resource.IdeaId);
				// Authors are saved before the entity fields below are written, which means they
				// are saved even if a later step fails.
				BusinessResource.SaveAuthors(ref editor, true);

				// Illustration
				try
				{
					// Only copies an illustration whose path is non-blank, is not already under
					// the thumbnails, spoc_media or spoc folders, and does not contain "http" in
					// any casing. The file name is the last segment after / or \; for example,
					// "uploads\img\a.png" gives "a.png". Any failure is logged and the save
					// continues.
					if (!string.IsNullOrWhiteSpace(editor.Illustration.Path) && !editor.Illustration.Path.Contains("/thumbnails/") && !editor.Illustration.Path.Contains("/spoc_media/") && !editor.Illustration.Path.Contains("/spoc/") && !editor.Illustration.Path.ToLower().Contains("http"))
					{
						string file = editor.Illustration.Path.Split('/', '\\')[editor.Illustration.Path.Split('/', '\\').Length - 1];
						m.Illustration = ServicesSpoc.SaveIllustration(CfgVar.MEDIA_STORAGE_PATH + 2.ToString() + "\\" + file, editor.Resource.IdeaId, editor.Resource.ProjectId);
					}
				}
				catch (Exception ex)
				{
					BusinessElmah.Log(ex, "");
				}

				// Null editor fields fall back to empty text and false.
				m.InfoGoal = editor.InfoGoal?.Value ?? string.Empty;
				m.InfoStudent = editor.InfoStudent?.Value ?? string.Empty;
				m.IsSessionLibre = editor.FreeSession?.Value ?? false;

				// The idea fields are saved first, then the spoc-specific fields through Update.
				ServicesIdea.Save(m, true);
				ServicesSpoc.Update(m);
			}

			return editor.Resource;
		}

		/// <summary>
		/// Builds the URL that starts or resumes the spoc for the current member. It returns empty
		/// text for non-spocs, and also when a session is needed but none is known. When
		/// hasFreeSession is set, the given sessionId is replaced by the spoc's default free
		/// session.
		/// </summary>
		public static string GetLaunchButtonUrl(int id, int sessionId, bool hasFreeSession, int? sessionsCount = null)
		{
			if (!IsSpoc(id))
				return string.Empty;

			var learningPath = ServicesSpoc.Get(id);
			spoc.Spoc spoc = GetSpoc(id);

			// Get a free session if any
			if (hasFreeSession)
				sessionId = ServicesSpoc.GetDefaultSessionFree(id);

			// On récupère les sessions disponibles
			int countSessions = sessionsCount.HasValue ? sessionsCount.Value : Services.ServicesPMember.GetIdeaEvents(id, "ACCEPTED", false, false, Business.BusinessCommon.CurrentPMember.PMemberId).Count;

			// A session id is required when the member has several accepted sessions or none. With
			// exactly one, sessionId may stay 0.
			if (countSessions > 1 || countSessions == 0)
			{
				if (sessionId == 0)
					return string.Empty;
			}

			int nextSectionId = -1;
			int nextBeanId = -1;
			var dsUserBeanStatuses = ServicesSpoc.GetPMStats(spoc.SpocId, BusinessCommon.CurrentPMember.PMemberId, sessionId, -1, -1);

			// Si aucune section n'est commencée, on détecte une première et on y envoit le user
			if (Utils.IsDataSetValid(dsUserBeanStatuses) && dsUserBeanStatuses.Tables["result"].Rows.Count <= 0)
			{
				// No status rows means nothing has been started. If the first section has beans,
				// the member is sent there without a session id.
				var sections = ServicesSpoc.GetSections(spoc.IdeaId);
				if (sections.Any() && ServicesSpocSection.GetBeans(sections.First().SectionId).Any())
				{
					if (hasFreeSession)
						return "/spoc/content.aspx?s=" + sections.First().SectionId.ToString() + "&freeSession=1";

					return "/spoc/content.aspx?s=" + sections.First().SectionId.ToString();
				}
			}

			// search first 'not completed' bean to start
			bool firstStop = true;
			// firstSectionId and firstBeanId take the first row. nextSectionId and nextBeanId end
			// on the first non-completed row, or stay on the first row when every row is
			// completed. A failed parse keeps the previous value.
			int firstSectionId = 0;
			int firstBeanId = 0;

			foreach (DataRow row in dsUserBeanStatuses.Tables["result"].Rows)
			{
				// Statuses are lowercased here, so any casing of "completed" counts as finished.
				var status = Utils.Nvl(row["status"].ToString(), "notstarted").ToLower();
				if (firstStop)
				{
					try { nextSectionId = Int32.Parse(row["section_id"].ToString()); } catch (Exception) { }
					try { nextBeanId = Int32.Parse(row["bean_id"].ToString()); } catch (Exception) { }
					firstStop = false;

					firstSectionId = nextSectionId;
					firstBeanId = nextBeanId;
				}

				if (status != "completed")
				{
					try { nextSectionId = Int32.Parse(row["section_id"].ToString()); } catch (Exception) { }
					try { nextBeanId = Int32.Parse(row["bean_id"].ToString()); break; } catch (Exception) { break; }
				}
			}

			string url = "/spoc/";

			// When no usable row gave a section, falls back to the spoc's first section and that
			// section's first bean, or 0 when either is missing.
			if (nextSectionId < 1)
			{
				// fetch
				var section = ServicesSpoc.GetSections(spoc.SpocId).FirstOrDefault();
				nextSectionId = section == null ? 0 : section.SectionId;
				if (nextSectionId > 0)
				{
					var bean = ServicesSpocSection.GetBeans(nextSectionId).FirstOrDefault();
					nextBeanId = bean == null ? 0 : bean.BeanId;
				}
			}

			// Take Date from Data Base
			if (nextSectionId > 0)
			{
				var entitySection = ServicesSpocSection.Get(nextSectionId);
				// The section's date_from decides the target. If it is less than one day ahead, or
				// in the past, or missing, the URL resumes at the next bean. Otherwise it restarts
				// at the first row. Example: a date_from three days ahead yields the first
				// section's URL.
				DataSet ds = ServicesSpocSection.IsAvailable(nextSectionId, sessionId);
				DateTime now = DateTime.Now.ToUniversalTime();
				DateTime endDate = default(DateTime).ToUniversalTime();

				try
				{
					if (ds.Tables["Result"].Rows.Count > 0)
					{
						DateTime.TryParse(ds.Tables["Result"].Rows[0]["date_from"].ToString(), out endDate);
					}

					if ((endDate - now).TotalDays < 1)
					{
						url += "content.aspx?s=" + nextSectionId;
						if (nextBeanId > 0)
							url += "&b=" + nextBeanId;

						if (hasFreeSession)
							url += "&freeSession=1";
						return url + "&session_id=" + sessionId.ToString();
					}
					else
					{
						url += "content.aspx?s=" + firstSectionId;
						if (firstBeanId > 0)
							url += "&b=" + firstBeanId;

						if (hasFreeSession)
							url += "&freeSession=1";
						return url + "&session_id=" + sessionId.ToString();
					}
				}
				catch (Exception) { }
			}

			// Reached when no section id is found or reading the availability data throws. The
			// content page is then addressed by idea id.
			return $"/spoc/content.aspx?i={id}&session_id={sessionId}";
		}

		// Dispo pour blended (toutes les autres reservations de l'utilisateur)
		public static IEnumerable<EntitySpoc> GetBlendisable(int resourceId)
		{
			return ServicesSpoc.GetBlendisable(resourceId);
		}

		public static List<EntityMessage> GetSessionsFromBean(int promotionId, int beanId)
		{
			return ServicesSpoc.GetSessionsFromBean(promotionId, beanId);
		}

		public static IEnumerable<int> GetPresentialResourcesId(int spocId)
		{
			return ServicesSpoc.GetPresentialResourcesId(spocId);
		}

		public static string GetIllustration(string prefix, EntitySpoc learningPath)
		{
			return ServicesSpoc.GetIllustration(prefix, learningPath);
		}

		// presentialResourceId : dispo dans le rs
		public static IEnumerable<EntityMessage> GetBlendisableSessions(int? presentialResourceId)
		{
			// A missing resource id yields no sessions. Otherwise, returns the resource's upcoming
			// sessions except those with EventType CANCELED.
			if (!presentialResourceId.HasValue)
				return Enumerable.Empty<EntityMessage>();

			return BusinessEvent.GetUpcomingResourcesSessions(presentialResourceId.Value).Where(x => x.EventType != "CANCELED");
		}

		/// <summary>
		/// Marks the bean Completed for this member and session once its check passes.
		/// Already-completed beans, and calls in share mode, return true without any change.
		/// </summary>
		public static bool ValidateBean(int projectMemberId, int beanId, int sessionId)
		{
			var bean = new SpocBean(beanId);
			if (bean.GetPMStatus(projectMemberId, sessionId) != "Completed" && !BusinessCommon.IsShare)
			{
				// Quiz beans need the member's score to reach a minimum, taken from the quiz or,
				// when CustomParameter is set, from the bean's own parameters. Example: a minimum
				// of 70 and a score of 65 returns false.
				if (bean.QuizId > 0)
				{
					int score = -1;
					if (!bean.CustomParameter)
						score = (new SpocQuiz(bean.QuizId)).MinCompletionScore;
					else
						score = Int32.Parse(bean.GetCustomParam().Tables["result"].Rows[0]["MinCompletionScore"].ToString());

					if (Int32.Parse(bean.GetPMStat(projectMemberId, sessionId).Tables["result"].Rows[0]["score"].ToString()) < score)
						return false;
				}
				else if (!String.IsNullOrWhiteSpace(bean.ValidationNext))
				{
					// invocation validation côté server ...
					int ideaId = bean.IdeaId;
					try
					{
						// Beans with ValidationNext name a validator in the
						// SPOC_VALIDATION_NEXT_BTN configuration. The matching validationItem
						// supplies the dll, namespace, class and method, and the dll is loaded
						// from the bin folder. Any exception is logged and returns false.
						XmlNode validationItem = Utils.GetXml(CfgVar.SPOC_VALIDATION_NEXT_BTN).SelectSingleNode("config/validationItems/validationItem[@validationId=\"" + bean.ValidationNext.Trim() + "\"]");
						String dllName = validationItem.Attributes["dll"].Value;
						String nameSpaceName = validationItem.Attributes["namespace"].Value;
						String className = validationItem.Attributes["class"].Value;
						String methodName = validationItem.Attributes["method"].Value;

						Type t = Assembly.LoadFrom(Utils.GetBinFullPath() + dllName).GetType(nameSpaceName + "." + className);
						object imp = null;
						// Abstract types leave the instance null, so only a static method can then
						// be invoked.
						if (!t.IsAbstract)
						{
							imp = Activator.CreateInstance(t);
						}
						MethodInfo method = t.GetMethod(methodName);
						// A method name that cannot be found counts as a passed check.
						if (method != null)
						{
							int scormSessionId = -1;
							if (HttpContext.Current.Session["CurrentScormSession"] != null)
							{
								Int32.TryParse(HttpContext.Current.Session["CurrentScormSession"].ToString(), out scormSessionId);
							}

							ParameterInfo[] parameters = method.GetParameters();
							// The call receives (ideaId, member id, sessionId) and must return
							// bool. The current member id is passed unless the HTTP session holds
							// a positive CurrentScormSession; in that case projectMemberId is
							// passed instead.
							object[] parametersArray = new object[] { ideaId, BusinessCommon.CurrentMemberId, sessionId };
							if (scormSessionId > 0)
							{
								parametersArray = new object[] { ideaId, projectMemberId, sessionId };
							}
							if (!(bool)method.Invoke(imp, parametersArray))
							{
								return false;
							}
						}
					}
					catch (Exception ex)
					{
						BusinessElmah.Log(ex, "Cannot read validation bean method");
						return false;
					}
				}

				// Only reached after the quiz or validator checks pass, or when the bean has
				// neither.
				bean.UpdatePMStat(projectMemberId, sessionId, "Completed");
				return true;
			}

			return true;
		}

		// In case the user hasn't validated all the beans and all the Scorms completions need to be checked
		public static void ValidateBeans(int projectMemberId, int learningPathId, int sessionId)
		{
			// Marks as Completed each non-completed bean whose learn resource in the current
			// project reports a completed SCORM status. Rows whose bean id does not parse to a
			// positive number are skipped.
			var ds = new spoc.Spoc(learningPathId).GetPMStats(projectMemberId, sessionId);
			if (Utils.IsDataSetValid(ds))
			{
				foreach (DataRow row in ds.Tables[0].Rows)
				{
					if (row["status"]?.ToString() != "Completed")
					{
						int beanId;
						if (Int32.TryParse(row["bean_id"]?.ToString(), out beanId) && beanId > 0)
						{
							var bean = new SpocBean(beanId);
							if (bean != null)
							{
								EntityIdea learnResource = BusinessResource.GetLearnResource(bean.IdeaId, BusinessCommon.CurrentProject.ProjectId);
								if (learnResource != null)
								{
									// The resource status is judged by BusinessScorm.IsCompleted;
									// a null ResourceTraining passes null to it.
									if (BusinessScorm.IsCompleted(learnResource.ResourceTraining?.Status))
										bean.UpdatePMStat(projectMemberId, sessionId, "Completed");
								}
							}
						}
					}
				}
			}
		}

		// Return the sections that are already validated
		public static List<int> GetValidatedSections(int projectMemberId, int learningPathId)
		{
			// Uses the first accepted event of the current member as the session. Starting from
			// every section of the spoc, removes each section that still has a non-completed bean.
			// Example: sections 4 and 5 with an open bean in 5 returns [4]. With no accepted
			// event, the result is an empty list.
			var events = Services.ServicesPMember.GetIdeaEvents(learningPathId, "ACCEPTED", false, false, BusinessCommon.CurrentPMember.PMemberId);
			if (events.Any())
			{
				EntitySpoc entitySpoc = Get(learningPathId);
				var ds = new spoc.Spoc(entitySpoc.IdeaId).GetPMStats(projectMemberId, events.First().EventId);
				if (Utils.IsDataSetValid(ds))
				{
					var sectionIds = entitySpoc.Sections.Select(x => x.SectionId).ToList();
					foreach (DataRow row in ds.Tables[0].Rows)
					{
						if (row["status"]?.ToString() != "Completed")
						{
							int beanId;
							if (Int32.TryParse(row["bean_id"]?.ToString(), out beanId) && beanId > 0)
							{
								// remove the section id from the list if the bean is not validated yet
								int sectionId;
								if (Int32.TryParse(row["section_id"]?.ToString(), out sectionId) && sectionId > 0)
								{
									// Several open beans in one section remove it only once, since
									// the list holds each section id a single time.
									sectionIds.Remove(sectionId);
								}
							}
						}
					}

					return sectionIds;
				}
			}

			return new List<int>();
		}

		/// <summary>
		/// Returns the first non-completed bean after currentBeanId in row order. If there is none,
		/// it returns the first non-completed bean overall, or -1 when that is the current bean or
		/// when every bean is completed. Example: with rows 1 completed, 2 open and 3 open, current
		/// 2 gives 3 and current 3 gives 2. Statuses are matched case-sensitively here.
		/// </summary>
		public static int GetNextBean(spoc.Spoc hubSpoc, int projectMemberId, int sessionId, int currentBeanId)
		{
			var ds = hubSpoc.GetPMStats(projectMemberId, sessionId);
			bool getNextOne = false;
			var uncompletedBeans = new List<int>();
			foreach (DataRow row in ds.Tables["result"].Rows)
			{
				uncompletedBeans.Add(Int32.Parse(row["bean_id"].ToString()));
			}

			foreach (DataRow row in ds.Tables["result"].Rows)
			{
				if (row["status"]?.ToString() == "Completed")
				{
					// Completed rows are skipped before the current bean is checked. A completed
					// current bean therefore never sets getNextOne, and the fallback below
					// applies.
					uncompletedBeans.Remove(Int32.Parse(row["bean_id"].ToString()));
					continue;
				}

				if (getNextOne)
				{
					return Int32.Parse(row["bean_id"].ToString());
				}

				if (currentBeanId == Int32.Parse(row["bean_id"].ToString()))
				{
					getNextOne = true;
				}
			}

			int nextUncompletedBean = -1;
			if (uncompletedBeans.Any())
				nextUncompletedBean = uncompletedBeans.First();

			if (nextUncompletedBean != currentBeanId)
				return nextUncompletedBean;

			return -1;
		}

		/// <summary>
		/// True only when every status row reads "completed" in any casing. A null or empty status
		/// counts as not completed, and a spoc with no rows counts as completed.
		/// </summary>
		public static bool IsCompleted(spoc.Spoc hubSpoc, int projectMemberId, int sessionId)
		{
			foreach (DataRow row in hubSpoc.GetPMStats(projectMemberId, sessionId).Tables["result"].Rows)
			{
				if (row["status"]?.ToString().ToLower() != "completed")
				{
					return false;
				}
			}

			return true;
		}

		public static EntitySpocSection GetSection(int sectionId)
		{
			return ServicesSpocSection.Get(sectionId);
		}

		public static List<EntitySpocSection> GetSections(int resourceId)
		{
			return ServicesSpoc.GetSections(resourceId);
		}

		public static void AttachToEvent(int sessionId, int resourceId, bool freeSession)
		{
			ServicesSpoc.AttachToEvent(sessionId, resourceId, freeSession);
		}

		public static List<LearningPathSections> GetAllLearningPathSection(string promotionType)
		{
			return ServicesSpoc.GetSections(promotionType);
		}

		public static bool IsInstructor(int learningPathId, int projectMemberId)
		{
			return ServicesSpoc.IsInstructor(learningPathId, projectMemberId) ? true : false;
		}

		public static int LearningPathScoreFromLastValidatedScorm(int hubLearningPathId, int projectMemberId)
		{
			return ServicesSpoc.LearningPathScoreFromLastValidatedScorm(hubLearningPathId, projectMemberId);
		}

		/// <summary>
		/// Copies the spoc into its own project through DuplicateSpocFromStudio, then detaches the
		/// copy. The copy gets no ExtId, parent 0, unpublished status and a " - Duplicated" title
		/// suffix. The current member is added to its draft list with an empty member list. Returns
		/// the copy's SpocId.
		/// </summary>
		public static int Duplicate(int resourceId)
		{
			EntitySpoc spoc = ServicesSpoc.Get(resourceId);
			spoc.Spoc spoc2 = BusinessResource.DuplicateSpocFromStudio(spoc, spoc.ProjectId, Services.Common.CurrentPMember);
			EntityIdea idea = (EntityIdea)Get(spoc2.IdeaId);
			idea.ExtId = null;
			idea.ParentIdeaId = 0;
			idea.Published = false;
			idea.Title = idea.Title + " - Duplicated";
			ServicesIdea.Save(idea, true);
			BusinessStudio.AddUserToDraftList(spoc2.IdeaId, Services.Common.CurrentPMember.PMemberId, new List<int>(), true);
			return spoc2.SpocId;
		}

		/// <summary>
		/// A section is available unless date_from is less than one second in the past, which
		/// includes any future date. A missing row or an unparsable date leaves it available.
		/// Example: a date_from one hour ahead returns false.
		/// </summary>
		public static bool SectionIsAvailable(int sectionId, int sessionId)
		{
			DataSet ds = DalSpocSection.IsAvailable(sectionId, sessionId);
			if (ds.Tables["Result"].Rows.Count > 0)
			{
				DateTime now = DateTime.Now.ToUniversalTime();
				DateTime endDate;
				DateTime.TryParse(ds.Tables["Result"].Rows[0]["date_from"].ToString(), out endDate);
				var totalDays = DateTime.Now.ToUniversalTime() - endDate;

				if ((totalDays).TotalSeconds < 1)
				{
					return false;
				}
			}

			return true;
		}
	}
}
