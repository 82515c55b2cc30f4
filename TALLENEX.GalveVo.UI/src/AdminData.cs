/*
 * Reads role rows from the adm.ui_role table into DataTables and lists the PNG files in the site's
 * images folder as relative URLs. Each list can start with a placeholder entry: '<..All..>' for
 * roles, '<..None..>' for icons. The SQL methods build a fresh connection from the default
 * connection string on every call. The icon methods resolve the folder through the current HTTP
 * context, so they only work inside a request.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Data ;
using System.Data.SqlClient ;

namespace TALLENEX.GalveVo.UI
{
    public class AdminData
    {
        /// <summary>
        /// Resolved once per instance, when the object is constructed.
        /// </summary>
        private readonly string ConnectionString = TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString();

        public AdminData()
        {

        }

        public DataTable GetRolesAll()
        {
            // UNION adds a pseudo-role with id 0 and order 0, so it sorts ahead of every role with
            // a positive roleorder. UNION also drops duplicate rows, and the ORDER BY applies to
            // the combined result.
            string TSQLquery = "Select 0 as roleid,'<..All..>' as rolesdesc, 0 as roleorder ";
            TSQLquery += " union select roleid,rolesdesc, roleorder from adm.ui_role order by roleorder";

            SqlConnection cnn = new SqlConnection(this.ConnectionString); 
            SqlCommand cmd = new SqlCommand(TSQLquery, cnn);
            DataSet ds = new DataSet();
            SqlDataAdapter dap = new SqlDataAdapter(cmd);
            // Fill opens the closed connection itself and closes it again afterwards.
            dap.Fill(ds, "GetRolesAll");
            DataTable dt = new DataTable();
            dt = ds.Tables["GetRolesAll"];
            cnn.Close(); 
            cnn.Dispose();
            return dt;
        }

        public DataTable GetRoles()
        {
            string TSQLquery = "select roleid,rolesdesc, roleorder from adm.ui_role order by roleorder";

            SqlConnection cnn = new SqlConnection(this.ConnectionString);
            SqlCommand cmd = new SqlCommand(TSQLquery, cnn);
            DataSet ds = new DataSet();
            SqlDataAdapter dap = new SqlDataAdapter(cmd);
            dap.Fill(ds, "GetRoles");
            DataTable dt = new DataTable();
            dt = ds.Tables["GetRoles"];
            cnn.Close();
            cnn.Dispose();
            return dt;
        }

        public List<string> GetIcons()
        {
            HttpContext context = HttpContext.Current;
            string imgDir = context.Server.MapPath("~/images");
            List<string> iconList = new List<string>();
            // A missing images folder yields an empty list rather than an exception.
            if (Directory.Exists(imgDir))
            {
                foreach (string fullName in Directory.GetFiles(imgDir))
                {
                    if (IsImageName(fullName))
                    {
                        iconList.Add("images" + "/" + PopFileName(fullName));
                    }
                }
            }
            return iconList;
        }
        public List<string> GetIconsNone()
        {
            HttpContext context = HttpContext.Current;
            string imgDir = context.Server.MapPath("~/images");
            List<string> iconList = new List<string>();
            // The placeholder is always the first entry, even when the folder is missing or holds
            // no PNG files.
            iconList.Add("<..None..>");
            if (Directory.Exists(imgDir))
            {
                foreach (string fullName in Directory.GetFiles(imgDir))
                {
                    if (IsImageName(fullName))
                    {
                        iconList.Add("images" + "/" + PopFileName(fullName));
                    }
                }
            }
            return iconList;
        }
        private bool IsImageName(string name)
        {
            // Compares on the lower-cased file name, so 'Logo.PNG' counts as an image.
            name = PopFileName(name).ToLower();
            return name.EndsWith(".png");
        }
        private string PopFileName(string path)
        {
            string res = path;
            // Keeps the text after the last backslash, e.g. 'C:\site\images\a.png' gives 'a.png'.
            // With no backslash, LastIndexOf returns -1, so the whole string is kept; strings
            // under four characters are returned unchanged.
            if (path.Length >= 4)
                res = path.Substring(path.LastIndexOf("\\") + 1);
            return res;
        }

      }
}
