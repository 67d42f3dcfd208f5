/*
 * Finds the ids of the ideas that match keyword, tag, category, status and extended-property
 * filters, and orders them by a chosen sort key. Both Search overloads follow the same path. An
 * optional keyword search yields one id list and a filtered query yields another. The two are
 * intersected when keywords were given, then sorted through Project.SortFoundIdeas. The sort key
 * falls back to the session value "sortList" and then to "relevance", and it is written back to
 * the session. Every GetIdeaArray call also overwrites Session["foundList"], so after a search it
 * holds the last, sorted list. The file also builds the sort drop-down, lists used system tags and
 * runs the digital-assignation query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using mltctrl;
using kernel;
using Services;
using Entities;

// << Do not remove the following line. It is required by the globalization utility
// #Tag

namespace Business
{
  public static class BusinessSearch
  {
    /// <summary>
    /// Returns idea ids as strings, or an empty array when nothing matches.
    /// </summary>
    public static string[] Search(int memberId, int projectId, string sSortOrder, string sBKeywords,
                                   string sCategory, string sSystemTag, string sTagList, int nAuthorId,
                                   string sStatus, bool bFav, bool bHighlighted, bool bExtProp, string sExtProp,
                                   string sExtPropValue, string language, string sSort, string extPropPublish = null)
    {
      string[] found;
      var proj = new Project(projectId);
      var bIsContext = false;
      DataSet ds1;
      var idea1 = new string[0];
      var idea2 = new string[0];
      
      if (!string.IsNullOrEmpty(sBKeywords))
      {
        bIsContext = true;
        // Keyword matching only runs when keywords are present; its ids later restrict the
        // filtered results.
        idea1 = GetIdeaArray(proj.SearchIdeas(sBKeywords));
      }
      
      if (!string.IsNullOrEmpty(sSystemTag))
      {
        // The system tag is appended to the tag list with a comma only when the list is non-empty:
        // "a,b" plus "c" gives "a,b,c", and an empty list gives "c".
        sTagList = sTagList + (string.IsNullOrEmpty(sTagList) ? "" : ",") + sSystemTag;
      }

      bool ignoreUnpublished = false;

      // In share mode the filters are asked to ignore unpublished ideas.
      if (Common.IsShare)
      {
        ignoreUnpublished = true;
      }

      // A visitor is filtered through the Project, a member through their PMember, which also
      // receives extPropPublish.
      if (memberId <= 0) //anonymous member cannot be a Projectmember
      {
        int pmId = ServicesMember.GetProjectMemberId(projectId, memberId); //Always change only for visitor(memberId = 0)

        // Use StoreProc FilterIdeas_LNG with INNER JOIN IDEA_LNG
        if (CfgVar.USE_LNG_FILTERING == 1)
        {
          // The language reaches the filter only when USE_LNG_FILTERING is 1. The extended
          // property key and value are sent only when bExtProp is set.
          ds1 = proj.GetFilteredIdeas(sTagList, sCategory, nAuthorId, sStatus, bFav, pmId, 0, bHighlighted,
            bExtProp ? sExtProp : string.Empty, bExtProp ? sExtPropValue : string.Empty, language, ignoreUnpublished);
        }
        // Use original StoreProc FilterIdeas
        else
        {
          ds1 = proj.GetFilteredIdeas(sTagList, sCategory, nAuthorId, sStatus, bFav, pmId, 0, bHighlighted,
          bExtProp ? sExtProp : string.Empty, bExtProp ? sExtPropValue : string.Empty, string.Empty, ignoreUnpublished);
        }
      }
      else
      {
        int pmId = ServicesMember.GetProjectMemberId(projectId, memberId);

        var pmb = new PMember(pmId);

        // Use StoreProc FilterIdeas_LNG with INNER JOIN IDEA_LNG
        if (CfgVar.USE_LNG_FILTERING == 1)
        {
          ds1 = pmb.GetFilteredIdeas(sTagList, sCategory, nAuthorId, sStatus, bFav, pmId, 0, bHighlighted,
          bExtProp ? sExtProp : string.Empty, bExtProp ? sExtPropValue : string.Empty, language, ignoreUnpublished, false, extPropPublish);
        }
        // Use original StoreProc FilterIdeas
        else
        {
          ds1 = pmb.GetFilteredIdeas(sTagList, sCategory, nAuthorId, sStatus, bFav, pmId, 0, bHighlighted,
          bExtProp ? sExtProp : string.Empty, bExtProp ? sExtPropValue : string.Empty, string.Empty, ignoreUnpublished, false, extPropPublish);
        }
      }

      // The filtered ids are read from the "result" table of the returned DataSet.
      idea2 = GetIdeaArray(ds1.Tables["result"]);

      if (bIsContext)
      {
        // With keywords, only ids found by both the keyword search and the filter are kept.
        found = Utils.Intersection(idea2, idea1);
      }
      else
      {
        found = idea2;
      }

      var cnt = found.Length;
      if (cnt == 1 && (found[0].Trim() == ""))
      {
        cnt = 0;
      }

      // The sort key comes first from the argument, then from the session, then defaults to
      // "relevance". A failing session read is logged and falls through to the default.
      if (string.IsNullOrEmpty(sSort))
      {
        try
        {
          sSort = HttpContext.Current.Session["sortList"]?.ToString();
        }
        catch (Exception ex)
        {
          BusinessElmah.Log(ex);
        }

        if ("" == sSort || null == sSort)
        {
          sSort = "relevance";
        }
      }

      // The chosen key is saved so a later search without a sort key reuses it.
      HttpContext.Current.Session["sortList"] = sSort;
      // Sorting goes through a comma-joined id string, and this GetIdeaArray call leaves the
      // sorted list in Session["foundList"].
      found = GetIdeaArray(proj.SortFoundIdeas(string.Join(",", found), sSort, "").Tables["result"]);
      // Splitting an empty string yields one empty element, so that case becomes an empty array.
      if (found.Count() == 1 && string.IsNullOrEmpty(found[0]))
      {
        found = new string[0];
      }

      return found;
    }

    /// <summary>
    /// Does the same work as the overload above but from an EntityResourceSearch, which it changes
    /// in place. It fills in the tag list, unpublished flag, project member id, row count and
    /// extended property fields before handing the object to the filter services.
    /// </summary>
    public static string[] Search(EntityResourceSearch resourceSearch)
    {
      string[] found;
      var proj = new Project(resourceSearch.ProjectId);
      var bIsContext = false;
      DataSet searchResult;
      var ideaList1 = new string[0];
      var ideaList2 = new string[0];

      if (!string.IsNullOrEmpty(resourceSearch.Keywords))
      {
        bIsContext = true;
        // Keyword matches come from the project's Lucene index rather than from
        // Project.SearchIdeas.
        ideaList1 = Services.ServicesLucenesearcher.Search(resourceSearch.Keywords, proj.LuceneIndexPath).Select(x=>x).ToArray();
      }

      if (!string.IsNullOrEmpty(resourceSearch.SystemTag))
      {
        resourceSearch.TagList = resourceSearch.TagList + (string.IsNullOrEmpty(resourceSearch.TagList) ? "" : ",") + resourceSearch.SystemTag;
      }

      resourceSearch.IgnoreUnpublished = false;

      if (Common.IsShare)
      {
        resourceSearch.IgnoreUnpublished = true;
      }

      var projectMemberId = ServicesMember.GetProjectMemberId(resourceSearch.ProjectId, resourceSearch.MemberId);
      resourceSearch.ProjectMemberId = projectMemberId;
      resourceSearch.RowCount = 0;
      // The extended property key and value are cleared unless ExtendedProperties is set, so the
      // filter services see them only on request.
      resourceSearch.ExtendedPropertyKey = resourceSearch.ExtendedProperties ? resourceSearch.ExtendedPropertyKey : string.Empty;
      resourceSearch.ExtendedPropertyValue = resourceSearch.ExtendedProperties ? resourceSearch.ExtendedPropertyValue : string.Empty;
      resourceSearch.Language = resourceSearch.Language;

      // Visitors go through ServicesProject and members through ServicesPMember, both taking the
      // whole search object.
      if (resourceSearch.MemberId <= 0) //anonymous member cannot be a Projectmember
      {
        //Always change only for visitor(memberId = 0)
        searchResult = Services.ServicesProject.GetFilteredIdeas(resourceSearch);
      }
      else
      {
        searchResult = Services.ServicesPMember.GetFilteredIdeas(resourceSearch);
      }

      ideaList2 = GetIdeaArray(searchResult.Tables["result"]);

      if (bIsContext)
      {
        found = Utils.Intersection(ideaList2, ideaList1);
      }
      else
      {
        found = ideaList2;
      }

      var cnt = found.Length;

      if (cnt == 1 && (found[0].Trim() == ""))
      {
        cnt = 0;
      }

      if (string.IsNullOrEmpty(resourceSearch.Sort))
      {
        try
        {
          resourceSearch.Sort = HttpContext.Current.Session["sortList"]?.ToString();
        }
        catch (Exception ex)
        {
          BusinessElmah.Log(ex);
        }

        if ("" == resourceSearch.Sort || null == resourceSearch.Sort)
        {
          resourceSearch.Sort = "relevance";
        }
      }

      HttpContext.Current.Session["sortList"] = resourceSearch.Sort;

      // For relevance sorting, asterisks in the keywords are replaced by spaces before the
      // keywords are passed to the sort.
      if (resourceSearch.Sort == "relevance" && !string.IsNullOrWhiteSpace(resourceSearch.Keywords))
      {
        resourceSearch.Keywords = resourceSearch.Keywords.Replace("*", " ");
      }

      // A relevance sort with no keywords is sent as "mostviewed". For example, Sort "relevance"
      // with Keywords "" sorts by "mostviewed", while Sort "mostrecent" is passed unchanged.
      found = GetIdeaArray(proj.SortFoundIdeas(string.Join(",", found),
        resourceSearch.Sort == "relevance" && string.IsNullOrWhiteSpace(resourceSearch.Keywords) ? "mostviewed" : resourceSearch.Sort, resourceSearch.Keywords).Tables["result"]);

      if (found.Count() == 1 && string.IsNullOrEmpty(found[0]))
        found = new string[0];
      return found;
    }

    /// <summary>
    /// Turns the "idea_id" column into a comma-joined string and splits it into ids. With
    /// pSessionStore the string is kept in Session["foundList"]; otherwise that entry is cleared.
    /// </summary>
    static string[] GetIdeaArray(DataTable pIdeaTable, bool pSessionStore)
    {
      string ls = Utils.TableToList(pIdeaTable, "idea_id");
      string[] foundList = ls.Split(',');
      if (pSessionStore) 
      {   
        HttpContext.Current.Session["foundList"] = ls;
        return foundList;
      }
      HttpContext.Current.Session["foundList"] = null;
      return foundList;
    }

    /// <summary>
    /// Always stores the list in the session.
    /// </summary>
    static string[] GetIdeaArray(DataTable pIdeaTable)
    {
      return GetIdeaArray(pIdeaTable,true);
    }

    /// <summary>
    /// Returns one EntityTag per system tag that ServicesProject reports as used on ideas, fetched
    /// one by one through ServicesTag.Get, or an empty list when none are used.
    /// </summary>
    public static List<EntityTag> GetSystemTags(string extProp = "", string extPropValue = "")
    {
      IEnumerable<EntitySysTag> lstSystags = Services.ServicesProject.GetUsedSystemTags("idea", 0, BusinessCommon.GuestModeSessionEnabled, extProp, extPropValue);
      List<EntityTag> sysTags = new List<EntityTag>();
      if (lstSystags.Count() > 0)
      {
        foreach(var lstSystag in lstSystags)
        {
          sysTags.Add(ServicesTag.Get(lstSystag.SysTagId));
        }
      }
      return sysTags;
    }

    /// <summary>
    /// Maps sort keys to translated labels. "relevance" is always present, and each other key is
    /// added only when its feature flags are on. The keys match the sort strings that Search passes
    /// to SortFoundIdeas.
    /// </summary>
    public static Dictionary<string,string> BuildSortOrderDropDown()
    {
      Dictionary<string,string> dicList = new Dictionary<string,string>();
      
      dicList.Add("relevance", BusinessResourceManager.GetStaticTranslation("tRelevanceOrder"));
      
      if (FeaturesManager.Search.Sort.MostViewedEnabled)
        dicList.Add("mostviewed", BusinessResourceManager.GetStaticTranslation("tMostViewed"));
      if (FeaturesManager.Search.Sort.MostRecentEnabled)
        dicList.Add("mostrecent", BusinessResourceManager.GetStaticTranslation("tMostRecent"));
      if (FeaturesManager.IsDisplayRating && FeaturesManager.Search.Sort.BestRatedEnabled)
        dicList.Add("bestrated", BusinessResourceManager.GetStaticTranslation("tBestRated"));
      if (FeaturesManager.IsDisplayLike && FeaturesManager.Search.Sort.BestLikedEnabled)
        dicList.Add("bestliked", BusinessResourceManager.GetStaticTranslation("tBestLiked"));
      if (FeaturesManager.Book.IsBookEnabled)
        dicList.Add("book", BusinessResourceManager.GetStaticTranslation("tBookManagement"));
      if (FeaturesManager.Search.Sort.AlphabeticalEnabled)
        dicList.Add("alphabetical", BusinessResourceManager.GetStaticTranslation("tAlphabeticalOrder"));

      return dicList;
    }

    /// <summary>
    /// SearchDigitalAssignations
    /// </summary>
    public static IEnumerable<EntityDigitalAssignations> SearchDigitalAssignations(int projectId, int projectMemberId, string keywordList)
    {

      // The call is built as text. Single quotes in the culture are doubled, and the tag list goes
      // through Utils.txt2sql.
      string sqlStatement = String.Format("exec dbo.GetDigitalAssignations @ProjectId={0}, @ProjectMemberId={1},  @TagList={2}, @Culture='{3}'", projectId, projectMemberId, Utils.txt2sql(keywordList), Convert.ToString(BusinessCommon.CurrentCulture)?.Replace("'", "''"));
      // Obtain Back office visibilty role
      string backOfficeVisibilityRoleName = BusinessCommon.GetCurrentBackOfficeVisibilityRoleName;
      // With a back-office visibility role, the role name, with its quotes doubled, and the
      // current project member id are added as parameters.
      if (!string.IsNullOrEmpty(backOfficeVisibilityRoleName))
      {
        sqlStatement += string.Format(", @Role = '{0}', @RoleProjectMemberId = {1}", backOfficeVisibilityRoleName.Replace("'", "''"), BusinessCommon.CurrentPMember.PMemberId);
      }
      DataSet ds = BusinessCommon.ExecuteDataSet(sqlStatement);
      // Each row of the returned DataSet is mapped to an EntityDigitalAssignations.
      return new Mapper<EntityDigitalAssignations>().MapList(ds);
    }
  }
}
