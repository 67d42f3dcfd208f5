/*
 * Evicts cached string entries whose keys are a fixed prefix plus an id, so later reads must
 * rebuild them. One method clears the four resource keys for an id, the other the two
 * project-member keys.
 */
using mltctrl;
using System;

namespace Business
{
	public static class BusinessCacheManager
    {
        public static void ResetCacheResource(Int32 resourceId)
        {
            // Keys are the prefix followed by the decimal id, e.g. resourceId 42 gives
            // "CachedIdea_42"; a key that differs in any character from the one used when caching
            // is left in place.
            CacheManager<String>.Remove(String.Format("CachedIdea_{0}", resourceId));
            CacheManager<String>.Remove(String.Format("CachedSpocGetInfo_{0}", resourceId));
            CacheManager<String>.Remove(String.Format("CachedSpocBeanGetInfo_{0}", resourceId));

            CacheManager<String>.Remove(String.Format("CachedIdeaLong_{0}", resourceId));
        }

        public static void ResetCacheProjectMember(int projectMemberId)
        {
            CacheManager<String>.Remove(String.Format("CachedPMember_Long_{0}", projectMemberId));
            CacheManager<String>.Remove(String.Format("CachedPMember_Delegated_{0}", projectMemberId));
        }
    }
}
