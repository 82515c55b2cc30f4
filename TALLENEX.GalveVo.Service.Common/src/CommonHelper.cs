/*
 * Turns lists of ids into comma-separated, single-quoted text suited to a SQL IN list. The numeric
 * overloads build the text by repeated formatting and then cut the trailing comma. The string
 * overload doubles embedded apostrophes and joins the values with quoted separators.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TALLENEX.GalveVo.Service.Common
{
    public static class CommonHelper
    {
        public static string GetListOfIds(List<long> listOfIds)
        {
            string str = string.Empty;
            foreach (long id in listOfIds)
            {
                // Each pass appends a space, the quoted id and a comma. So [1, 2] builds " '1',
                // '2'," and the final comma is cut to give " '1', '2'". An empty list returns
                // empty text.
                str = string.Format("{0} '{1}',", str, id);
            }

            return str.Length == 0 ? str : str.Substring(0, str.Length - 1);
        }

        public static string GetListOfIds(List<int> listOfIds)
        {
            string str = string.Empty;
            foreach (int id in listOfIds)
            {
                str = string.Format("{0} '{1}',", str, id);
            }

            return str.Length == 0 ? str : str.Substring(0, str.Length - 1);
        }

        public static string GetListOfIds(List<string> listOfStrings)
        {
            var str = new string[listOfStrings.Count];
            listOfStrings.CopyTo(str);
            for (int i = 0; i < str.Length; i++)
            {
                // Doubling each apostrophe keeps a value such as it's a single literal, it''s.
                // Null entries stay null and Join renders them as empty. An empty list gives ''
                // here, not empty text as in the numeric overloads.
                str[i] = str[i] == null ? null : str[i].Replace("'", "''");
            }
            return string.Format("'{0}'", string.Join("','", str));
        }

        public static string GetListOfIds(IList<long> listOfIds)
        {
            string idList = String.Empty;
            foreach (long id in listOfIds)
            {
                idList = String.Format("{0} '{1}',", idList, id);
            }
            return idList.Length == 0 ? idList : idList.Substring(0, idList.Length - 1);
        }
    }
}
