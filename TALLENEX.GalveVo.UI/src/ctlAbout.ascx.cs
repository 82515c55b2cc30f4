/*
 * Fills a memo on the About control with the requesting browser's capabilities as ASP.NET reports
 * them. It then adds the application version and build text, the default database name and the
 * server's current date. Page_Load builds one newline-separated string from these, and each
 * private helper supplies a single value.
 */
using System;
using System.Text.RegularExpressions;
using TALLENEX.TM.Framework.DDL;
using DevExpress.Web.ASPxEditors;

using System.Data.SqlClient;
namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// Has no state of its own. Everything shown is rebuilt on every load.
    /// </summary>
    public class ctlAbout : BaseControl
    {
        protected ASPxLabel ASPxLabel1;
        protected ASPxMemo txtBrowser;

        protected void Page_Load(object sender, EventArgs e)
        {
            System.Web.HttpBrowserCapabilities browser = Request.Browser;
            // Each line is "label = value". The JavaScript line shows the ECMAScript version
            // number rather than a yes/no value.
            string s = "Browser Type = " + browser.Type
              + "\nName = " + browser.Browser + "\nVersion = " + browser.Version
              + "\nMajor Version = " + browser.MajorVersion
              + "\nMinor Version = " + browser.MinorVersion
              + "\nPlatform = " + browser.Platform
              + "\nIs Beta = " + browser.Beta
              + "\nIs Crawler = " + browser.Crawler
              + "\nIs AOL = " + browser.AOL
              + "\nIs Win16 = " + browser.Win16
              + "\nIs Win32 = " + browser.Win32
              + "\nSupports Frames = " + browser.Frames
              + "\nSupports Tables = " + browser.Tables
              + "\nSupports Cookies = " + browser.Cookies
              + "\nSupports VBScript = " + browser.VBScript
              + "\nSupports JavaScript = " + browser.EcmaScriptVersion.ToString()
              + "\nSupports Java Applets = " + browser.JavaApplets
              + "\nSupports ActiveX Controls = " + browser.ActiveXControls
              + "\nVersion = " + GetVersion()
              + "\nBuild = " + GetBuild()
              + "\nDatabase = " + GetDatabaseName()
              + "\nDate = " + System.DateTime.Now.Date.ToShortDateString()
              + "\n";

            // The text is recomputed and replaces the memo's contents on every request, postbacks
            // included.
            txtBrowser.Text = s;
        }


        private string GetVersion()
        {
            return Service.Common.VersionInformation.GetVersionInformation();
        }

        private string GetBuild()
        {
            return Service.Common.VersionInformation.GetBuildInformation();
        }

        /// <summary>
        /// Takes the database name out of the default connection string by pattern, not by a
        /// connection string parser.
        /// </summary>
        private static string GetDatabaseName()
        {
            var databaseName = string.Empty;
            var connectionString = DDLService.GetDefaultConnectionString();
            // Matches only a catalog name made of word characters and followed by a semicolon.
            // "Data Source=x;Initial Catalog=Sales;" gives "Sales". A catalog name with a hyphen
            // or space, or one with no semicolon after it, leaves the result empty. The match is
            // case-sensitive.
            var pattern = new Regex("Initial Catalog=(\\w+);");

            var match = pattern.Match(connectionString);
            // Group 1 is the captured name. When there is no match, the empty string from the
            // start is returned.
            if (match.Success && 0 < match.Groups.Count)
                databaseName = match.Groups[1].Value;
            return databaseName;
        }


    }
}
