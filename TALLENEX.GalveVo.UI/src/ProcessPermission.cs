namespace TALLENEX.GalveVo.UI
{
    #region

    using System.Security;

    using TALLENEX.GalveVo.Presentation.Helpers;

    #endregion

    // following methods use a DataSet within the web app        

    // however the process mnemotecnic should be generic, so can be a class itself
    internal static class ProcessPermission
    {
        /// <summary>
        /// All mnemotecnics are described alphabetically.
        /// </summary>
        internal static class Mnemotecnics
        {
            /// <summary>
            /// represents process =    View Acquisition - Phase in the Transfer Service
            /// </summary>
            internal const string Acquisition_View = "Acquisition.View";

            /// <summary>
            /// represents process =    Create New Acquisition Rule
            /// </summary>
            internal const string AcquisitionRule_Create = "AcquisitionRule.Create";

            /// <summary>
            /// represents process =    Generate Report
            /// </summary>
            internal const string Administration_RunReport = "Administration.RunReport";

            /// <summary>
            /// represents process =    Create A New Composition
            /// </summary>
            internal const string Composition_CreateOrEdit = "Composition.CreateOrEdit";

            /// <summary>
            /// represents process =    View Composition (Available In Second Process Bar)
            /// </summary>
            internal const string Composition_View = "Composition.View";

            /// <summary>
            /// represents process =    Overwrite
            /// </summary>
            internal const string Exception_Overwrite = "Exception.Overwrite";

            /// <summary>
            /// represents process =    View Exceptions Handling
            /// </summary>
            internal const string Exception_View = "Exception.View";

            /// <summary>
            /// represents process =    Create New Extensibility Rule
            /// </summary>
            internal const string ExtensibilityRule_Create = "ExtensibilityRule.Create";

            /// <summary>
            /// represents process =    Can Run Extensibility Rules (Via Overwrite)
            /// </summary>
            internal const string ExtensibilityRule_Run = "ExtensibilityRule.Run";

            /// <summary>
            /// represents process =    View Extensibility
            /// </summary>
            internal const string ExtensibilityRule_View = "ExtensibilityRule.View";

            /// <summary>
            /// represents process =    Create New Import
            /// </summary>
            internal const string Import_Create = "Import.Create";

            /// <summary>
            /// represents process =    View Imports (Available In First Or Fourth Process Bar)
            /// </summary>
            internal const string Import_View = "Import.View";

            /// <summary>
            /// represents process =    Edit Reference Data/Create New Value List
            /// </summary>
            internal const string Lookup_Create = "Lookup.Create";

            /// <summary>
            /// represents process =    Create New Mapping Rule
            /// </summary>
            internal const string MappingRule_CreateOrEdit = "MappingRule.CreateOrEdit";

            /// <summary>
            /// represents process =    View Mapping Rules
            /// </summary>
            internal const string MappingRule_View = "MappingRule.View";

            /// <summary>
            /// represents process =    Create New Matching Rule
            /// </summary>
            internal const string MatchingRule_CreateOrEdit = "MatchingRule.CreateOrEdit";

            /// <summary>
            /// represents process =    View Matching Rules
            /// </summary>
            internal const string MatchingRule_View = "MatchingRule.View";

            /// <summary>
            /// represents process =    Create New Override Rule
            /// </summary>
            internal const string OverrideRules_Create = "OverrideRules.Create";

            /// <summary>
            /// represents process =    View Reference Data (Available From Main Menu)
            /// </summary>
            internal const string ReferenceData_View = "ReferenceData.View";

            /// <summary>
            /// represents process =    Create New Schedule
            /// </summary>
            internal const string Schedule_Create = "Schedule.Create";

            /// <summary>
            /// represents process =    View Schedules
            /// </summary>
            internal const string Schedule_View = "Schedule.View";

            /// <summary>
            /// represents process =    Apply Patches
            /// </summary>
            internal const string SysAdmin_ApplyPatch = "SysAdmin.ApplyPatch";

            /// <summary>
            /// represents process =    Access To System Administration Area (Available In Main Menu)
            /// </summary>
            internal const string SysAdmin_View = "SysAdmin.View";

            /// <summary>
            /// represents process =    Create New Rules
            /// </summary>
            internal const string Tag_Create = "Tag.Create";

            /// <summary>
            /// represents process =    Create New User From Administration
            /// </summary>
            internal const string User_Create = "User.Create";

            /// <summary>
            /// represents process =    Delete User From Administration
            /// </summary>
            internal const string User_Delete = "User.Delete";

            /// <summary>
            /// represents process =    Allow New Process To User Role From Administration
            /// </summary>
            internal const string User_Grant = "User.Grant";

            /// <summary>
            /// represents process =    Access Administration - User Management (Available In Administration)
            /// </summary>
            internal const string User_View = "User.View";

            /// <summary>
            /// represents process =    Edit Visualisation Properties
            /// </summary>
            internal const string Visualisation_Edit = "Visualisation.Edit";

            /// <summary>
            /// represents process =    View Visualisation
            /// </summary>
            internal const string Visualisation_View = "Visualisation.View";

            /// <summary>
            /// represents process =    View Log (View Comments Etc)
            /// </summary>
            internal const string Workflow_ViewLog = "Workflow.ViewLog";
        }

        /// <summary>
        /// Findsout if a process is allowed based on a userName. In practice the userName will be current user
        /// </summary>
        /// <param name="userName">the username in question</param>
        /// <param name="processMnemotecnic">the process name in question</param>
        /// <returns>bool</returns>
        private static bool IsAllowed(string userName, string processMnemotecnic)
        {
            // The result comes only from the out parameter of the stored query; the adapter's own
            // return value is ignored.
            bool isAllowed;
            // The adapter is disposed right after the one query, so every permission check opens
            // its own connection and nothing is cached between calls.
            using (var adapter = new TALLENEX.GalveVo.UI.App_Classes.UiDataSetTableAdapters.QueriesTableAdapter())
            {
                // The user name and mnemotecnic are passed exactly as given; the match against the
                // granted processes is done by the database, so a code with a typo simply comes
                // back as not allowed.
                adapter.IsPermissionGrantedForUser(userName, processMnemotecnic, out isAllowed);
            }

            // Any value the query writes as false denies the process; callers treat that as the
            // whole answer.
            return isAllowed;
        }

        /// <summary>
        /// Find out if a process is allowed by current user
        /// </summary>
        /// <param name="processMnemotecnic">process mnemotecnic to find out</param>
        /// <returns>bool</returns>
        internal static bool IsAllowed(string processMnemotecnic)
        {
            // The current user is taken from the session on each call, so a check made before
            // sign-in uses whatever name the session holds at that moment.
            return IsAllowed(SessionCommon.UserName, processMnemotecnic);
        }
        
        /// <summary>
        /// Throws an exception if provided user is not allowed to call process(action)
        /// </summary>
        /// <param name="userID">userID to check</param>
        /// <param name="processMnemotecnic">process mnemotecnic </param>
        private static void ThrowIfNotAllowed(string userID, string processMnemotecnic)
        {
            // This shares the database check with IsAllowed, so a denial here and a false from
            // IsAllowed always agree for the same user and code.
            if (!IsAllowed(userID, processMnemotecnic))
            {
                // SecurityException stops the request unless a caller catches it; the message is
                // shown to end users, so it names no process or user.
                throw new SecurityException(
                        "You are not allowed to run the operation requested.  Please talk to the administrator.");
            }
        }

        /// <summary>
        /// Throws an exception if current user is not allowed to call process(action)
        /// </summary>
        /// <param name="processMnemotecnic">process mnemotecnic</param>
        internal static void ThrowIfNotAllowed(string processMnemotecnic)
        {
            // Use this at the start of an action so nothing runs for a user without the grant; the
            // check happens before any work, not after.
            ThrowIfNotAllowed(SessionCommon.UserName, processMnemotecnic);
        }
    }

}
