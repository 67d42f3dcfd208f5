/*
 * Reads and writes newsletter components through ServicesNewsLetterCompo, and reconciles a
 * back-office newsletter editor form holding up to three component slots with the components
 * already stored. Save first turns each slot's type, quantity and tag id from form text into
 * values. It then loads the stored components and uses their count to decide, slot by slot,
 * whether to create a new component or to update or delete the one at the same list position. It
 * finally reloads the list into the editor and returns it. The CRUD wrappers pass straight through
 * to the service layer, except Create.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Security;
using Entities;
using Services;

// << Do not remove the following line. It is required by the globalization utility
// #Tag

namespace Business
{
  public static class BusinessNewsLetterCompo
  {
    #region [ CRUD Methods ]
    /// <summary>
    /// The service Create returns the new component's id, which is read back through GetByNLCompoId
    /// so the caller gets the stored entity rather than the input values.
    /// </summary>
    public static EntityNewsLetterCompo Create(int newsLetterId, int quantity, string type, int tagId)
    {
      return GetByNLCompoId(ServicesNewsLetterCompo.Create(newsLetterId, quantity, type, tagId));
    }

    public static List<EntityNewsLetterCompo> GetByNLId(int newsLetterId)
    {
      return ServicesNewsLetterCompo.GetByNLId(newsLetterId);
    }

    public static EntityNewsLetterCompo GetByNLCompoId(int newsLetterCompoId)
    {
      return ServicesNewsLetterCompo.GetByNLCompoId(newsLetterCompoId);
    }
    
    public static int Delete(int newsletterCompoId)
    {
      return ServicesNewsLetterCompo.Delete(newsletterCompoId);
    }

    public static int Update(EntityNewsLetterCompo NLCompo)
    {
      return ServicesNewsLetterCompo.Update(NLCompo);
    }

    /// <summary>
    /// save action is used both for update and create verbs  
    /// </summary>
    public static List<EntityNewsLetterCompo> Save(Models.Areas.BackOffice.EditorFor.EditorForNewsLetter editor,
                                                              HttpRequestBase request, int projectId = 0, int? projectMemberId = null)
    {
      // A null editor skips all work, and the final editor?.NewsLetterCompos then returns null.
      if (editor != null)
      {
        List<EntityNewsLetterCompo> NLCompos = new List<EntityNewsLetterCompo>();
        EntityNewsLetterCompo NLCompo1 = null;
        EntityNewsLetterCompo NLCompo2 = null;
        EntityNewsLetterCompo NLCompo3 = null;

        string nlCompoType1ToCreate = string.Empty;
        string nlCompoType2ToCreate = string.Empty;
        string nlCompoType3ToCreate = string.Empty;

        int idNL = 0;
        // The form's Id field wins when it parses as an integer; otherwise the id of the bound
        // NewsLetter is used, and 0 when that is absent too.
        if (!int.TryParse(editor.Id?.Value, out idNL)) idNL = editor.NewsLetter?.NewsLetterId ?? 0;

        // The same rule is applied to each of the three slots: a trimmed type that is a key of
        // NewsLetterCompoType is kept. Anything else takes the key of the dictionary's empty-key
        // entry, or null if there is no such entry, since FirstOrDefault then yields a default
        // pair.
        if (!string.IsNullOrEmpty(editor.TypeComponent1?.Value?.Trim()))
        {
          if (BusinessConstants.NewsLetterCompoType.ContainsKey(editor.TypeComponent1?.Value?.Trim()))
          {
            nlCompoType1ToCreate = BusinessConstants.NewsLetterCompoType.Where(x => x.Key == editor.TypeComponent1?.Value?.Trim()).FirstOrDefault().Key;
          }
          else
          {
            nlCompoType1ToCreate = BusinessConstants.NewsLetterCompoType.Where(x => x.Key == "").FirstOrDefault().Key;

          }
        }
        else
        {
          nlCompoType1ToCreate = BusinessConstants.NewsLetterCompoType.Where(x => x.Key == "").FirstOrDefault().Key;
        }

        if (!string.IsNullOrEmpty(editor.TypeComponent2?.Value?.Trim()))
        {
          if (BusinessConstants.NewsLetterCompoType.ContainsKey(editor.TypeComponent2?.Value?.Trim()))
          {
            nlCompoType2ToCreate = BusinessConstants.NewsLetterCompoType.Where(x => x.Key == editor.TypeComponent2?.Value?.Trim()).FirstOrDefault().Key;
          }
          else
          {
            nlCompoType2ToCreate = BusinessConstants.NewsLetterCompoType.Where(x => x.Key == "").FirstOrDefault().Key;

          }
        }
        else
        {
          nlCompoType2ToCreate = BusinessConstants.NewsLetterCompoType.Where(x => x.Key == "").FirstOrDefault().Key;
        }

        if (!string.IsNullOrEmpty(editor.TypeComponent3?.Value?.Trim()))
        {
          if (BusinessConstants.NewsLetterCompoType.ContainsKey(editor.TypeComponent3?.Value?.Trim()))
          {
            nlCompoType3ToCreate = BusinessConstants.NewsLetterCompoType.Where(x => x.Key == editor.TypeComponent3?.Value?.Trim()).FirstOrDefault().Key;
          }
          else
          {
            nlCompoType3ToCreate = BusinessConstants.NewsLetterCompoType.Where(x => x.Key == "").FirstOrDefault().Key;

          }
        }
        else
        {
          nlCompoType3ToCreate = BusinessConstants.NewsLetterCompoType.Where(x => x.Key == "").FirstOrDefault().Key;
        }

        // TryParse leaves 0 when a field is missing or not numeric, so a blank quantity or tag id
        // counts as 0.
        int quantityNLC1 = 0;
        int.TryParse(editor.Quantity1?.Value, out quantityNLC1);
        int quantityNLC2 = 0;
        int.TryParse(editor.Quantity2?.Value, out quantityNLC2);
        int quantityNLC3 = 0;
        int.TryParse(editor.Quantity3?.Value, out quantityNLC3);
        
        int idNLC1 = 0;
        int.TryParse(editor.TagId1?.Value, out idNLC1);
        int idNLC2 = 0;
        int.TryParse(editor.TagId2?.Value, out idNLC2);
        int idNLC3 = 0;
        int.TryParse(editor.TagId3?.Value, out idNLC3);

        // The stored count decides which slots are new. For example, with 1 stored component, slot
        // 1 updates it while slots 2 and 3 may be created; with 3 stored, all three are updated or
        // deleted and nothing is created.
        editor.NewsLetterCompos = GetByNLId(idNL);

        int nbCompos = editor.NewsLetterCompos.Count;

        if (editor.NewsLetterCompos.Count == 0)
        {
          // Slot 1 is created only with both a type and a positive quantity, whereas slots 2 and 3
          // below need only one of the two.
          if (!string.IsNullOrEmpty(nlCompoType1ToCreate) && quantityNLC1 > 0)
          {
            NLCompo1 = Create(idNL, (int)quantityNLC1, nlCompoType1ToCreate, idNLC1);
          }
          
          if (NLCompo1 != null && NLCompo1.NewsLetterCompoId > 0)
            NLCompos.Add(NLCompo1);
        }

        if (editor.NewsLetterCompos.Count == 0 || editor.NewsLetterCompos.Count == 1)
        {
          if (!string.IsNullOrEmpty(nlCompoType2ToCreate) || quantityNLC2 > 0)
          {
            NLCompo2 = Create(idNL, (int)quantityNLC2, nlCompoType2ToCreate, idNLC2);
          }
          
          if (NLCompo2 != null && NLCompo2.NewsLetterCompoId > 0)
            NLCompos.Add(NLCompo2);
        }
        
        if (editor.NewsLetterCompos.Count == 0 || editor.NewsLetterCompos.Count == 1 || editor.NewsLetterCompos.Count == 2)
        {

          if (!string.IsNullOrEmpty(nlCompoType3ToCreate) || quantityNLC3 > 0)
          {
            NLCompo3 = Create(idNL, (int)quantityNLC3, nlCompoType3ToCreate, idNLC3);
          }
          if (NLCompo3 != null && NLCompo3.NewsLetterCompoId > 0)
            NLCompos.Add(NLCompo3);
        }

        // Position 0 takes slot 1's values when its resolved type is non-empty; otherwise the
        // stored component is deleted.
        if (editor.NewsLetterCompos.Count == 1 || editor.NewsLetterCompos.Count > 1)
        {
          if (!string.IsNullOrEmpty(nlCompoType1ToCreate))
          {
            editor.NewsLetterCompos[0].Quantity = quantityNLC1;
            editor.NewsLetterCompos[0].Type = nlCompoType1ToCreate;
            // A tag id that did not parse to a positive number is stored as -1.
            editor.NewsLetterCompos[0].TagId = (idNLC1 > 0) ? idNLC1 : -1;
            Update(editor.NewsLetterCompos[0]);
          }
          else
          {
            Delete(editor.NewsLetterCompos[0].NewsLetterCompoId);
          }
        }

        if (editor.NewsLetterCompos.Count == 2 || editor.NewsLetterCompos.Count > 2)
        {
          // Unlike slot 1, this test uses the raw form text. A non-empty but unknown type
          // therefore updates the component with the fallback type instead of deleting it.
          if (!string.IsNullOrEmpty(editor.TypeComponent2?.Value?.Trim()))
          {
            editor.NewsLetterCompos[1].Quantity = quantityNLC2;
            editor.NewsLetterCompos[1].Type = nlCompoType2ToCreate;
            editor.NewsLetterCompos[1].TagId = (idNLC2 > 0) ? idNLC2 : -1;
            Update(editor.NewsLetterCompos[1]);
          }
          else
          {
            Delete(editor.NewsLetterCompos[1].NewsLetterCompoId);
          }
        }

        // Position 2 is handled only when exactly three components are stored.
        if (editor.NewsLetterCompos.Count == 3)
        {
          if (!string.IsNullOrEmpty(editor.TypeComponent3?.Value?.Trim()))
          {
            editor.NewsLetterCompos[2].Quantity = quantityNLC3;
            editor.NewsLetterCompos[2].Type = nlCompoType3ToCreate;
            editor.NewsLetterCompos[2].TagId = (idNLC3 > 0) ? idNLC3 : -1;
            Update(editor.NewsLetterCompos[2]);
          }
          else
          {
            Delete(editor.NewsLetterCompos[2].NewsLetterCompoId);
          }
        }

        // The list is reloaded because the creates, updates and deletes above leave the earlier
        // copy out of date.
        editor.NewsLetterCompos = GetByNLId(idNL);
      }

      return editor?.NewsLetterCompos;
    }

  }
  #endregion
}
