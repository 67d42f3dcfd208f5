/*
 * Deletes theme categories, first removing an optional linked thematic and writing a trace entry
 * when the category drop succeeds.
 */
using Entities;
using Services;

namespace Business
{
    public static class BusinessCategory
    {
        public static EntityCategory Get(int tagId)
        {
            return ServicesCategory.Get(tagId);
        }

        /// <summary>
        /// Returns false without any call for a non-positive id. The category is loaded before the
        /// drop so that its label is still available for the trace log.
        /// </summary>
        public static bool Delete(int categoryId, int thematicId)
        {
            if (categoryId > 0)
            {
                var category = Get(categoryId);

                if(thematicId > 0)
                {
                    BusinessThematic.Delete(thematicId);
                }

                var returnCode = ServicesCategory.Drop(categoryId, "Thematic_Id");

                if (returnCode)
                {
                    new TraceLogManager("deleted", "theme", (int?)category.TagId, new { category.Label});
                }

                return returnCode;
            }
            return false;
        }
    }
}
