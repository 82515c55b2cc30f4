/*
 * Serves lookup lists for the data request screens from the shared cache, loading each list from
 * its template, admin or lookup class only when the cache has nothing usable. Every getter follows
 * the same steps: read the key, check for null, load, then store the loaded list with its
 * dependency keys. Every stored list depends on DataRequestDependencyCacheKey. The schema template
 * list and the two per-id lookup lists also depend on their own base key and use a key suffixed
 * with the schema name or id. The getters share no state besides the cache, so they can be called
 * in any order.
 */
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.DataRequest;
using TALLENEX.GalveVo.Framework.ContractModel.Import;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.GalveVo.Service.DataRequest;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Service.Import.ImportHelpers;

namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// Lookup lists kept in the shared cache under fixed keys, all tied to the same dependency key,
    /// so removing that entry clears every list at once.
    /// </summary>
    public static class DataRequest
    {
        /// <summary>
        /// Every Add call below names this key as a dependency; no shown method stores or reads a
        /// value under it.
        /// </summary>
        public const string DataRequestDependencyCacheKey = "DataRequestDependencyCacheKey";
        /// <summary>
        /// Used both as a prefix and as a dependency name: schema "abc" gives the entry key
        /// "FormTemplateList_abc", which depends on "FormTemplateList" itself.
        /// </summary>
        public const string FormTemplateListKey = "FormTemplateList";
        public const string ProgramListKey = "ProgramListKey";
        public const string ReplyFileListKey = "ReplyFileListKey";
        public const string InputItemsListKey = "InputItemsListKey";
        public const string ReportTemplateListKey = "ReportTemplateListKey";
        public const string ConnectionListKey = "ConnectionListKey";
        public const string ScheduleListKey = "ScheduleListKey";
        public const string LUVListKey = "LUVListKey";
        /// <summary>
        /// Same prefix-plus-dependency pattern: id 42 gives the key
        /// "TemplateSecLUVItemsListKey_42".
        /// </summary>
        public const string TemplateSecLUVItemsListKey = "TemplateSecLUVItemsListKey";
        public const string TemplateYKeyLUVItemsListKey = "TemplateYKeyLUVItemsListKey";
        public const string RequestedGridColumn1List = "RequestedGridColumn1List";
        public const string RequestedGridColumn3List = "RequestedGridColumn3List";

        public static IList<DataRequestTemplateData> GetTemplateList(string schemaName, DDLService ddlService, SimpleDataAccess dal)
        {
            // The cache key includes schemaName, so each schema gets its own cached list; the
            // entry also depends on FormTemplateListKey, which the form invalidates after a save.
            string cacheKey = FormTemplateListKey + "_" + schemaName;
            // The "as" cast gives null on a miss and also when the cached value has another type,
            // and either case causes a reload.
            IList<DataRequestTemplateData> formTemplate = Common.GetItem(cacheKey) as IList<DataRequestTemplateData>;
            if (formTemplate == null)
            {
                // The direct cast needs GetBySchemaName to return a List; any other IList
                // implementation throws InvalidCastException here.
                formTemplate = (List<DataRequestTemplateData>)DataRequestTemplate.GetBySchemaName(schemaName, false, ddlService, dal);
                // Two dependency keys are registered, so removing either one drops this entry.
                Common.AddItemToCache(cacheKey, formTemplate, new[] { DataRequestDependencyCacheKey, FormTemplateListKey });
            }
            return formTemplate;
        }

        public static List<DataRequestProgramData> GetProgramList(BloombergDataRequestTemplate bloombergDataRequestTemplate)
        {
            // The key has no suffix, so one program list is shared by all callers, and the
            // template argument is used only when the list is loaded.
            List<DataRequestProgramData> programList = Common.GetItem(ProgramListKey) as List<DataRequestProgramData>;
            if (programList == null)
            {
                // If the result is not a List of this type, the "as" cast gives null and a null
                // goes into the cache.
                programList = bloombergDataRequestTemplate.GetAllPrograms() as List<DataRequestProgramData>;
                Common.AddItemToCache(ProgramListKey, programList, DataRequestDependencyCacheKey);
            }
            return programList;
        }

        public static List<DataRequestTemplateReplyFileData> GetReplyFileList(BloombergDataRequestTemplate bloombergDataRequestTemplate)
        {
            List<DataRequestTemplateReplyFileData> replyFileList =
                               Common.GetItem(ReplyFileListKey) as List<DataRequestTemplateReplyFileData>;
            if (replyFileList == null)
            {
                // As with programs, the passed template is used only on a miss, and a result that
                // is not a List is stored as null.
                replyFileList = bloombergDataRequestTemplate.GetAllReplyFiles() as List<DataRequestTemplateReplyFileData>;
                Common.AddItemToCache(ReplyFileListKey, replyFileList, DataRequestDependencyCacheKey);
            }
            return replyFileList;
        }

        public static List<ImportDataFileFtpLocation> GetConnectionList()
        {
            // The admin object is created even when the list comes from the cache.
            var importDataFileFtpLocationAdmin = new ImportDataFileFtpLocationAdmin(new DDLService());
            List<ImportDataFileFtpLocation> connectionList =
                               Common.GetItem(ConnectionListKey) as List<ImportDataFileFtpLocation>;
            if (connectionList == null)
            {
                // The admin object created above is used only on this miss path.
                connectionList = importDataFileFtpLocationAdmin.GetFileFtpLocations();
                Common.AddItemToCache(ConnectionListKey, connectionList, DataRequestDependencyCacheKey);
            }
            return connectionList;
        }
        public static IList<DataRequestInputListItemData> GetInputItemsList(ReutersDataRequestTemplate reutersDataRequestTemplate)
        {
            IList<DataRequestInputListItemData> inputList = Common.GetItem(InputItemsListKey) as IList<DataRequestInputListItemData>;
            if (inputList == null)
            {
                // GetAllInputLists already returns an IList, so no cast is needed and the result
                // is stored as it is.
                inputList = reutersDataRequestTemplate.GetAllInputLists();
                Common.AddItemToCache(InputItemsListKey, inputList, DataRequestDependencyCacheKey);
            }
            return inputList;
        }
        public static IList<DataRequestReportTemplateItemData> GetReportTemplateList(ReutersDataRequestTemplate reutersDataRequestTemplate)
        {
            var reportTemplateList = Common.GetItem(ReportTemplateListKey) as IList<DataRequestReportTemplateItemData>;
            if (reportTemplateList == null)
            {
                // A single unsuffixed key means every caller gets the same report template list,
                // whichever template object it passes.
                reportTemplateList = reutersDataRequestTemplate.GetAllReportTemplates();
                Common.AddItemToCache(ReportTemplateListKey, reportTemplateList, DataRequestDependencyCacheKey);
            }
            return reportTemplateList;
        }

        public static IList<DataRequestScheduleItemData> GetScheduleList(ReutersDataRequestTemplate reutersDataRequestTemplate)
        {
            IList<DataRequestScheduleItemData> scheduleList = Common.GetItem(ScheduleListKey) as IList<DataRequestScheduleItemData>;
            if (scheduleList == null)
            {
                // Schedules follow the same single-key pattern, so a schedule list loaded through
                // one template serves all later calls until the dependency is removed.
                scheduleList = reutersDataRequestTemplate.GetAllSchedules();
                Common.AddItemToCache(ScheduleListKey, scheduleList, DataRequestDependencyCacheKey);
            }
            return scheduleList;
        }

        public static List<GuiAttributeLookup> GetLUVList()
        {
            List<GuiAttributeLookup> luvList =
                Common.GetItem(LUVListKey) as List<GuiAttributeLookup>;
            if (luvList == null)
            {
                // The "dreq" argument is passed as it stands, and the result is cached under one
                // key for all callers.
                luvList = GuiAttributeLookup.Select("dreq");
                Common.AddItemToCache(LUVListKey, luvList, DataRequestDependencyCacheKey);
            }
            return luvList;
        }

        /// <summary>
        /// The cache key includes attrLUVId, so each id gets its own cached values; the entry
        /// also depends on TemplateSecLUVItemsListKey, which the form invalidates.
        /// </summary>
        public static List<GuiLookupValue> GetTemplateSecLUVItemsList(long attrLUVId)
        {
            string cacheKey = TemplateSecLUVItemsListKey + "_" + attrLUVId;
            List<GuiLookupValue> templateSecLUVItemsList =
                Common.GetItem(cacheKey) as List<GuiLookupValue>;
            if (templateSecLUVItemsList == null)
            {
                templateSecLUVItemsList = GuiLookupValue.Select(attrLUVId);
                // A blank entry with id -1 is put first so a drop-down can show no selection.
                var newItem = new GuiLookupValue(-1, "", "");
                // The insert runs on the freshly loaded list before it is cached, so the blank
                // entry is added once and is not added again on later cache hits.
                templateSecLUVItemsList.Insert(0, newItem);
                Common.AddItemToCache(cacheKey, templateSecLUVItemsList, new[] { DataRequestDependencyCacheKey, TemplateSecLUVItemsListKey });
            }
            return templateSecLUVItemsList;
        }

        /// <summary>
        /// Works the same way as GetTemplateSecLUVItemsList, but under its own key prefix and
        /// dependency, so the two lists for the same id are cached and removed separately.
        /// </summary>
        public static List<GuiLookupValue> GetTemplateYKeyLUVItemsList(long attrLUVId)
        {
            string cacheKey = TemplateYKeyLUVItemsListKey + "_" + attrLUVId;
            List<GuiLookupValue> templateYKeyLUVItemsList =
                Common.GetItem(cacheKey) as List<GuiLookupValue>;
            if (templateYKeyLUVItemsList == null)
            {
                templateYKeyLUVItemsList = GuiLookupValue.Select(attrLUVId);
                var newItem = new GuiLookupValue(-1, "", "");
                // The -1 entry goes first here as well, giving the drop-down a way to show no
                // selection.
                templateYKeyLUVItemsList.Insert(0, newItem);
                Common.AddItemToCache(cacheKey, templateYKeyLUVItemsList, new[] { DataRequestDependencyCacheKey, TemplateYKeyLUVItemsListKey });
            }
            // On a hit, the caller gets the list that is already in the cache, including its
            // leading blank entry.
            return templateYKeyLUVItemsList;
        }
    }
}
