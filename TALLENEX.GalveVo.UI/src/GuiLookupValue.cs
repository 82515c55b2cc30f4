/*
 * Gives pages a simple view of lookup codes and a set of static calls that read, add, change and
 * delete the codes held under one attribute lookup. Each static call builds a new LookupManager
 * around the session's DDL service and forwards to it, so no state is kept between calls.
 * ImportCsv is the only multi-step path: it decodes an uploaded file, checks its header, and
 * collects and checks every row before any row is passed to Insert. An error found in any row
 * therefore stops the import before anything is written.
 */
using System;
using System.Collections.Generic;
using System.Web;
using TALLENEX.GalveVo.Utilities.Lookups;
using TALLENEX.TM.Framework.DDL;
using System.IO;
using System.Text;

namespace TALLENEX.GalveVo.UI
{
    public class GuiLookupValue
    {
        public long                             Id { get; set; }
        public string                           Code { get; set; }
        public string                           Text { get; set; }

        /// <summary>
        /// Shows the code and text joined by " - ", for example Id 5, Code "A", Text "Alpha" gives
        /// "A - Alpha"; an Id of 0 means no value is chosen and gives "(none)".
        /// </summary>
        public string                           Caption { get { return (Id != 0) ? string.Format("{0} - {1}", Code, Text) : "(none)"; } }

        /// <summary>
        /// Reads the list kept in session state under a fixed key; when that entry is missing or
        /// holds another type, a new empty list is returned but not stored, so items added to it
        /// are lost.
        /// </summary>
        [Obsolete]
        internal static List<GuiLookupValue>    GuiLookupValues
        {
            get { return HttpContext.Current.Session["GuiLookupValue.List"] as List<GuiLookupValue> ?? new List<GuiLookupValue>(); }
            private set { HttpContext.Current.Session["GuiLookupValue.List"] = value; }
        }

        public GuiLookupValue(long id, string code, string text)
        {
            Id=id;
            Code=code;
            Text=text;
        }

        public static List<GuiLookupValue> Select(long attributeLookupId)
        {
            LookupManager                   ddlService = new LookupManager(SessionCommon.DdlService);
            List<GuiLookupValue>            guiLookupValues = new List<GuiLookupValue>();
            // A null lookup is not an error here and yields an empty list.
            AttributeLookup                 atLookup = ddlService.GetAttributeLookup(attributeLookupId);

            if(atLookup != null)
                foreach(LookupValue lv in atLookup.LookupValues)
                    guiLookupValues.Add(new GuiLookupValue(lv.ID, lv.LookupCode, lv.LookupValueText));

            return guiLookupValues;
        }

        public static void Insert(long attributeLookupId, string code, string text)
        {
            LookupManager                   ddlService = new LookupManager(SessionCommon.DdlService);
            ddlService.AddLookupValue(attributeLookupId, code, text);
        }

        public static void DeleteAllCodesFromLookup(long attributeLookupId)
        {
            LookupManager ddlService = new LookupManager(SessionCommon.DdlService);
            ddlService.DeleteLookupValues(attributeLookupId);
        }

        /// <summary>
        /// Update lookup code and text.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="code"></param>
        /// <param name="text"></param>
        /// <returns>
        /// Rows Affected.
        /// </returns>
        public static int Update(long id, string code, string text)
        {
            // The return value is the constant 1 whatever UpdateLookupValue did.
            LookupManager                   ddlService = new LookupManager(SessionCommon.DdlService);
            ddlService.UpdateLookupValue(id, code, text);
            return 1;
        }

        public static int Delete(long id)
        {
            LookupManager                   ddlService = new LookupManager(SessionCommon.DdlService);
            ddlService.DeleteLookupValue(id);
            return 1;
        }

        public static int Delete(LookupValue lookupVal)
        {
            LookupManager ddlService = new LookupManager(SessionCommon.DdlService);
            ddlService.DeleteLookupValue(lookupVal);
            return 1;
        }

        /// <summary>
        /// Reads a UTF-8 file whose first line names exactly the two columns Code and Text, in
        /// either order, and adds one lookup value per later line under the given lookup. Fields
        /// are split on every comma with no quoting, so a code or text that holds a comma changes
        /// the field count and the row is rejected.
        /// </summary>
        public static void ImportCsv(int attributeLookupID, byte[] bytes)
        {
            string[] expectedColumns = new string[] { "Code", "Text" };
            Dictionary<string, int> columns = new Dictionary<string, int>();

            // UTF8Encoding.GetString keeps a leading byte order mark as the character U+FEFF, so
            // it is trimmed off here; otherwise the first header would not equal "Code" or "Text".
            using (StringReader reader = new StringReader(new UTF8Encoding().GetString(bytes).TrimStart('\uFEFF')))
            {
                // With empty input ReadLine returns null, and the Split call then throws a
                // NullReferenceException rather than one of the ApplicationExceptions below.
                string line = reader.ReadLine();
                string[] headers = line.Split(',');

                if (headers.Length != expectedColumns.Length)
                    throw new ApplicationException("Invalid number of columns found in the header row.");

                foreach (string expectedColumn in expectedColumns)
                {
                    // Header names must match exactly: case and spaces both
                    // count.
                    int column = Array.FindIndex(headers, delegate(string c) { return c == expectedColumn; });
                    if (column < 0)
                        throw new ApplicationException(string.Format("Column '{0}' could not be found in the header row.", expectedColumn));

                    // Stores each expected name with its position in the file, for example the
                    // header "Text,Code" gives Code 1 and Text 0.
                    columns.Add(expectedColumn, column);
                }

                Dictionary<string, LookupValueStruc> lookupValues = new Dictionary<string, LookupValueStruc>();
                int rowNumber = 0;
                while ((line = reader.ReadLine()) != null)
                {
                    // Rows are counted from the first data line, so row 1 in a message is the
                    // second line of the file. A blank line splits into one field and fails the
                    // count check.
                    rowNumber++;

                    string[] values = line.Split(',');
                    if (values.Length != expectedColumns.Length)
                        throw new ApplicationException(string.Format("Invalid number of columns found in row {0}.", rowNumber));

                    string code = values[columns[expectedColumns[0]]];
                    string text = values[columns[expectedColumns[1]]];

                    // Dictionary.Add throws ArgumentException when the key is already present,
                    // which is reported as a duplicate. Keys use the default case-sensitive
                    // comparison, so "a" and "A" are both accepted.
                    try
                    {
                        lookupValues.Add(code, new LookupValueStruc { AttributeLookupId = attributeLookupID, LookupCode = code, LookupText = text });
                    }
                    catch (ArgumentException)
                    {
                        throw new ApplicationException(string.Format("Duplicate code '{0}' found in row {1}", code, rowNumber));
                    }
                }

                // Inserts run only after every row has passed the checks, one call per code.
                // Dictionary enumeration order is not guaranteed, so codes may be inserted in a
                // different order than in the file.
                foreach (LookupValueStruc lv in lookupValues.Values)
                    Insert(lv.AttributeLookupId, lv.LookupCode, lv.LookupText);
            }
        }

        #region Classes

        /// <summary>
        /// Holds one checked row between parsing and insertion.
        /// </summary>
        private struct LookupValueStruc
        {
            public int      AttributeLookupId;
            public string   LookupCode;
            public string   LookupText;
        }
        #endregion Classes
    }
}
