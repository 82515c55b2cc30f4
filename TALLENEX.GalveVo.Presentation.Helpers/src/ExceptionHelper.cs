/*
 * Wraps ExceptionManagerService for the presentation layer: it fetches one exception or all
 * exceptions of a process as ExceptionData, sends updates, and answers questions about severities.
 * Activity and process names are parsed into ActivityType, and the enum's numeric value goes to
 * the service as the id. Severity lists are kept in the current HttpContext cache under
 * EXCEPTION_SEVERITIES, linked by a CacheDependency to a marker entry named by
 * EXCEPTION_HELPER_CACHE_KEY. Replacing that marker through RemoveFromCache evicts the list, so
 * the next severity call reloads it from the service.
 */
using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.GalveVo.Service.ExceptionManager;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.TM.Utilities;
using System.Web.Caching;
using System.Web;

namespace TALLENEX.GalveVo.Presentation.Helpers
{
    public class ExceptionHelper
    {
        //used in presentation layer
        public const string EXCEPTION_HELPER_CACHE_KEY = "EXCEPTION_HELPER_CACHE_DEP";
        public const string EXCEPTION_SEVERITIES = "EXCEPTION_SEVERITIES";

        public ExceptionData GetExceptionById(long id, string activityName)
        {
            // The name is matched case-sensitively, and an unknown name makes Enum.Parse throw
            // before any service call.
            int activityId = Convert.ToInt32(
                (ActivityType)Enum.Parse(typeof(ActivityType), activityName, false));

            return GetExceptionById(id, activityId);
        }


        public ExceptionData GetExceptionById(long exceptionId, int activityId)
        {
            var request = new GetExceptionByIdRequest()
            {
                ExceptionId = exceptionId,
                ExceptionActivityType = activityId
            };

            var exceptionManager = new ExceptionManagerService();
            var response = exceptionManager.GetExceptionById(request);

            return CreateExceptionDataWithExtras(response.GalveVoException);
        }

        public List<ExceptionData> GetExceptionsForProcess(string processName, bool includeClosed)
        {
            var exceptionManager = new ExceptionManagerService();
            var request = new ListExceptionsByProcessRequest()
            {
                GalveVoProcessId = Convert.ToInt32((ActivityType)Enum.Parse(typeof(ActivityType), processName)),
                ExcludeClosed = !includeClosed
            };

            var response = exceptionManager.ListExceptionsByProcess(request);

            return CreateListOfExceptionDataWithExtras(response.GalveVoExceptions);
        }

        /// <summary>
        /// Collapses chains of related exceptions. An item is dropped if any listed item names its
        /// Id as OriginalExceptionId. Among items sharing one OriginalExceptionId, only the one at
        /// the highest list position survives. Example: [A(Id 1), B(Id 2, orig 1), C(Id 3, orig 1)]
        /// gives originalExc {1}. A goes because 1 is in the set, B goes because index 1 is below
        /// the maximum index 2, and C is returned alone.
        /// </summary>
        public List<ExceptionData> GetGrouppedExceptionsForProcess(string processName, bool includeClosed) {
            List<ExceptionData> exceptions = GetExceptionsForProcess(processName, includeClosed);
            // Pairs each item with its position in the list, so "latest" means the last one in
            // service order.
            var excCol= exceptions.Select((v, index) => new { Id = index, ExceptionId = v.Id, OrigExceptionId = v.OriginalExceptionId });
            var originalExc= new HashSet<long?>(excCol.Where(v => v.OrigExceptionId != null).Select(v => v.OrigExceptionId).ToList());
            return exceptions.Where((v, index) => 
                                    !originalExc.Contains(v.Id) 
                                    && (v.OriginalExceptionId==null 
                                            || excCol.Where(a=> a.OrigExceptionId==v.OriginalExceptionId).Max(a=>a.Id)==index)
                                    ).ToList();
        }

        private List<ExceptionData> CreateListOfExceptionDataWithExtras(List<GalveVoException> exceptions)
        {
            List<ExceptionData> exceptionDataList = new List<ExceptionData>();

            foreach (var exception in exceptions)
            {
                exceptionDataList.Add(CreateExceptionDataWithExtras(exception));
            }

            return exceptionDataList;
        }

        private ExceptionData CreateExceptionDataWithExtras(GalveVoException exception)
        {
            return new ExceptionData(exception);
        }

        public void Update(ExceptionData exception, int activityId, string userId, bool UpdateValue)
        {
            var exceptionManager = new ExceptionManagerService();
            var request = new UpdateExceptionRequest()
            {
                GalveVoException = new GalveVoExceptionUpdate()
            };


            // Only these fields and the activity id are copied into the update request.
            request.GalveVoException.AssignedTo = exception.AssignedUserGroup;
            request.GalveVoException.Comment = exception.Comment;
            request.GalveVoException.Id = exception.Id;
            request.GalveVoException.OverwriteUser = exception.OverwriteUser;
            request.GalveVoException.OverwriteValue = exception.OverwriteValue;

            request.GalveVoException.ActivityId = activityId;
            request.UserId = userId;
            request.SaveHistoryAsync = true;
            exceptionManager.UpdateException(request);
        }

        /// <summary>
        /// On a cache miss the list comes from the service and is cached first. The unfiltered
        /// result is the cached list instance itself, so changes a caller makes to it also change
        /// the cached copy.
        /// </summary>
        public static List<GalveVoExceptionSeverity> ListAllSeverities(bool includeOnlyInitialSeverities)
        {
           
             object exceptionSeverities = GetCacheItem(EXCEPTION_SEVERITIES);

            if (exceptionSeverities != null)
            {
                if (!includeOnlyInitialSeverities)
                {
                    return exceptionSeverities as List<GalveVoExceptionSeverity>;
                }
                else
                {
                    // The cached entry is filtered into a new list, so the cache always holds
                    // every severity.
                    return InitialSeverities(exceptionSeverities as List<GalveVoExceptionSeverity>);
                }
            }
            else 
            {
                var exceptionSeveritiesList = new ExceptionManagerService().ListAllSeverities().GalveVoSeverities;
                // If the service returns null, StoreInCache removes the key instead, and the null
                // then reaches the caller.
                StoreInCache(EXCEPTION_SEVERITIES, exceptionSeveritiesList, EXCEPTION_HELPER_CACHE_KEY);

                if (!includeOnlyInitialSeverities)
                {
                    return exceptionSeveritiesList;
                }
                else
                {
                    return InitialSeverities(exceptionSeveritiesList);
                }
            }
        }

        /// <summary>
        /// Reads through the same cache as ListAllSeverities and compares Name with exact,
        /// case-sensitive equality.
        /// </summary>
        public static bool IsSeverityActionable(string severity)
        {
            object exceptionSeverities = GetCacheItem(EXCEPTION_SEVERITIES);
            List<GalveVoExceptionSeverity> severitiesList = null;

            if (exceptionSeverities != null)
            {
                severitiesList = exceptionSeverities as List<GalveVoExceptionSeverity>;
            }
            else
            {
                var exceptionSeveritiesList = new ExceptionManagerService().ListAllSeverities().GalveVoSeverities;
                StoreInCache(EXCEPTION_SEVERITIES, exceptionSeveritiesList, EXCEPTION_HELPER_CACHE_KEY);
                severitiesList = exceptionSeveritiesList;
            }
            // Returns false when no severity has this name, as well as when the matching one is
            // not actionable.
            return severitiesList.Any(a => a.Name == severity && a.IsActionable);
        }

        /// <summary>
        /// Behaves like the name overload but matches on Id.
        /// </summary>
        public static bool IsSeverityActionable(long severityId)
        {
            object exceptionSeverities = GetCacheItem(EXCEPTION_SEVERITIES);
            List<GalveVoExceptionSeverity> severitiesList = null;


            if (exceptionSeverities != null)
            {
                severitiesList = exceptionSeverities as List<GalveVoExceptionSeverity>;
            }
            else
            {
                var exceptionSeveritiesList = new ExceptionManagerService().ListAllSeverities().GalveVoSeverities;
                StoreInCache(EXCEPTION_SEVERITIES, exceptionSeveritiesList, EXCEPTION_HELPER_CACHE_KEY);
                severitiesList = exceptionSeveritiesList;
            }
            return severitiesList.Any(a => a.Id == severityId && a.IsActionable);
        }
        private static List<GalveVoExceptionSeverity> InitialSeverities(List<GalveVoExceptionSeverity> exceptionSeverities)
        {
            // Only entries whose Id is 0 are dropped.
            return exceptionSeverities.Where(e => e.Id != 0).ToList();
        }

        #region Cache

        public static void StoreInCache(string key, object items, string depCacheKey)
        {
            // The array lets the single marker key be passed to CacheDependency.
            string[] dependencyCacheKeys = { depCacheKey };

            // The marker must exist first, because a CacheDependency on an absent cache key
            // invalidates the new entry at once.
            if (System.Web.HttpContext.Current.Cache[dependencyCacheKeys[0]] == null)
            {
                System.Web.HttpContext.Current.Cache[dependencyCacheKeys[0]] = new object();
            }

            if (items == null)
            {
                // Null items clear the key, so a stale list is not served after a null reload.
                System.Web.HttpContext.Current.Cache.Remove(key);
            }
            else
            {
                // Insert overwrites any existing entry under the key and ties it to the marker.
                System.Web.HttpContext.Current.Cache.Insert(
                    key,
                    items,
                     new System.Web.Caching.CacheDependency(null, dependencyCacheKeys));
            }
        }

        public static object GetCacheItem(string key)
        {
            // Returns null on a miss or after the entry was invalidated through the marker.
            return System.Web.HttpContext.Current.Cache[key];
        }

        /// <summary>
        /// Only the first key is used. Storing a new object under the marker invalidates every
        /// entry that depends on it. If the marker is absent, nothing is done.
        /// </summary>
        public static void RemoveFromCache(string[] dependencyKeys)
        {
            if (System.Web.HttpContext.Current.Cache[dependencyKeys[0]] != null)
            {
                System.Web.HttpContext.Current.Cache[dependencyKeys[0]] = new object();
            }
        }

        #endregion

    }
}
