using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// Serves the web site (027) with serve.sh on a free port of 127.0.0.1 for the tests of this class, and stops it
    /// afterwards. The SQL Server stand-in with the GalveVo schema must be running (README, "The database").
    /// </summary>
    public class UiSiteFixture : IDisposable
    {
        public UiSiteFixture()
        {
            Root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(Root, "serve.sh")))
            {
                Root = Path.GetDirectoryName(Root);
            }
            Site = Path.Combine(Root, "TALLENEX.GalveVo.UI");

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            UserName = "uitest" + Guid.NewGuid().ToString("N").Substring(0, 8);
            CreateUser(UserName, Password);
            // The data model the tests work on is in the database before the site reads (and caches) the metadata.
            TestModel.LdmEntity();
            TestModel.SourceEntity();
            Serve("start TALLENEX.GalveVo.UI " + Port);

            // nginx listens before the Mono FastCGI server answers, and the first request compiles the site.
            for (var attempt = 1; ; attempt++)
            {
                var status = new Browser(this).Get("Default.aspx").Status;
                if (status != HttpStatusCode.BadGateway && status != HttpStatusCode.GatewayTimeout && status != 0 || attempt == 180)
                {
                    break;
                }
                Thread.Sleep(1000);
            }
        }

        public string Root { get; private set; }

        public string Site { get; private set; }

        public int Port { get; private set; }

        /// <summary>A user the fixture made for the tests (see CreateUser), and its password.</summary>
        public string UserName { get; private set; }

        public const string Password = "Ui-tests-1";

        /// <summary>A connection to the site's database; the caller disposes it.</summary>
        public static SqlConnection OpenDatabase()
        {
            var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnectionString"].ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>A command of the given SQL on the connection, its parameters given as pairs of name and value.</summary>
        public static SqlCommand Command(SqlConnection connection, string sql, params object[] parameters)
        {
            var command = new SqlCommand(sql, connection);
            for (var i = 0; i < parameters.Length; i += 2)
            {
                command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
            }
            return command;
        }

        /// <summary>Runs the SQL with its parameters (name, value, name, value ...) on the connection.</summary>
        public static void Execute(SqlConnection connection, string sql, params object[] parameters)
        {
            using (var command = Command(connection, sql, parameters))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>Runs the SQL with its parameters (name, value, name, value ...) and returns its first value.</summary>
        public static object Scalar(SqlConnection connection, string sql, params object[] parameters)
        {
            using (var command = Command(connection, sql, parameters))
            {
                return command.ExecuteScalar();
            }
        }

        /// <summary>A browser signed in as the fixture's user, on the shell page.</summary>
        public Browser SignIn()
        {
            var browser = new Browser(this);
            var form = browser.Get("Default.aspx");
            var signedIn = browser.Submit("Default.aspx", form, "btnLogin",
                new Dictionary<string, string> { { "tbLogin", UserName }, { "tbPassword", Password } });
            Assert.Equal("/pagACInvest.aspx", new Uri(new Uri("http://x/"), signedIn.Location ?? string.Empty).AbsolutePath);
            return browser;
        }

        // A user is made with the membership procedure the provider calls; its password is kept in clear
        // (format 0), which the provider honours per user when it checks a sign-in. Returns the user's id.
        public static Guid CreateUser(string userName, string password)
        {
            using (var connection = OpenDatabase())
            using (var create = new SqlCommand("dbo.aspnet_Membership_CreateUser", connection) { CommandType = CommandType.StoredProcedure })
            {
                create.Parameters.AddWithValue("@ApplicationName", "/");
                create.Parameters.AddWithValue("@UserName", userName);
                create.Parameters.AddWithValue("@Password", password);
                create.Parameters.AddWithValue("@PasswordSalt", string.Empty);
                create.Parameters.AddWithValue("@IsApproved", true);
                create.Parameters.AddWithValue("@CurrentTimeUtc", DateTime.UtcNow);
                create.Parameters.AddWithValue("@PasswordFormat", 0);
                create.Parameters.Add("@UserId", SqlDbType.UniqueIdentifier).Direction = ParameterDirection.Output;
                create.ExecuteNonQuery();
                return (Guid)create.Parameters["@UserId"].Value;
            }
        }

        public static void DeleteUser(string userName)
        {
            using (var connection = OpenDatabase())
            using (var delete = new SqlCommand("dbo.aspnet_Users_DeleteUser", connection) { CommandType = CommandType.StoredProcedure })
            {
                delete.Parameters.AddWithValue("@ApplicationName", "/");
                delete.Parameters.AddWithValue("@UserName", userName);
                delete.Parameters.AddWithValue("@TablesToDeleteFrom", 15);
                delete.Parameters.Add("@NumTablesDeletedFrom", SqlDbType.Int).Direction = ParameterDirection.Output;
                delete.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            Serve("stop " + Port);
            DeleteUser(UserName);
        }

        /// <summary>Runs serve.sh with the arguments (e.g. the services site some screens call, on the port the site's Web.config names).</summary>
        internal void Serve(string arguments)
        {
            var start = new ProcessStartInfo("bash", "serve.sh " + arguments) { WorkingDirectory = Root, UseShellExecute = false };
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }
    }

    /// <summary>A client that keeps its cookies (forms ticket, session) and does not follow redirects.</summary>
    public class Browser
    {
        private readonly UiSiteFixture _site;
        private readonly CookieContainer _cookies = new CookieContainer();

        public Browser(UiSiteFixture site)
        {
            _site = site;
        }

        public Answer Get(string path)
        {
            return Send(path, null);
        }

        /// <summary>Posts the page's form back with the given fields changed, as its button named button would.</summary>
        public Answer Submit(string path, Answer page, string button, IDictionary<string, string> fields)
        {
            var values = FormValues(page);
            foreach (var field in fields)
            {
                values[FieldName(page, field.Key)] = field.Value;
            }
            values[FieldName(page, button)] = "x";
            return Send(path, Encode(values));
        }

        /// <summary>Posts the page's form back to the control with the given id with the given argument, as its client __doPostBack would.</summary>
        public Answer PostBack(string path, Answer page, string id, string argument, IDictionary<string, string> fields)
        {
            var values = FormValues(page);
            foreach (var field in fields)
            {
                values[FieldName(page, field.Key)] = field.Value;
            }
            values["__EVENTTARGET"] = FieldName(page, id);
            values["__EVENTARGUMENT"] = argument;
            return Send(path, Encode(values));
        }

        /// <summary>Sends the page's form as an ASP.NET callback to the control with the given id, as its client PerformCallback(argument) would.</summary>
        public Answer Callback(string path, Answer page, string id, string argument)
        {
            return Callback(path, page, id, argument, new Dictionary<string, string>());
        }

        /// <summary>As Callback, with the given fields of the form changed first (what the user typed).</summary>
        public Answer Callback(string path, Answer page, string id, string argument, IDictionary<string, string> fields)
        {
            var values = FormValues(page);
            foreach (var field in fields)
            {
                values[FieldName(page, field.Key)] = field.Value;
            }
            values["__CALLBACKID"] = FieldName(page, id);
            values["__CALLBACKPARAM"] = argument;
            return Send(path, Encode(values));
        }

        /// <summary>
        /// As Callback, continuing from an earlier callback's answer: its fields (editors, the grid's state) are posted
        /// too, with the given fields changed; a field is named by its id as in that answer.
        /// </summary>
        public Answer Callback(string path, Answer page, string id, string argument, Answer previous, IDictionary<string, string> fields)
        {
            var values = FormValues(page);
            foreach (var value in FormValues(previous))
            {
                values[value.Key] = value.Value;
            }
            foreach (var field in fields)
            {
                values[FieldName(previous, field.Key)] = field.Value;
            }
            values["__CALLBACKID"] = FieldName(page, id);
            values["__CALLBACKPARAM"] = argument;
            return Send(path, Encode(values));
        }

        private static Dictionary<string, string> FormValues(Answer page)
        {
            var values = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(page.Body, "<input[^>]*>"))
            {
                var name = Attribute(input.Value, "name");
                var type = Attribute(input.Value, "type");
                var cleared = (type == "checkbox" || type == "radio") && !Regex.IsMatch(input.Value, "\\schecked[\\s=/>]");
                if (name != null && type != "submit" && type != "button" && !cleared)
                {
                    values[name] = WebUtility.HtmlDecode(Attribute(input.Value, "value") ?? string.Empty);
                }
            }
            return values;
        }

        private static string Encode(Dictionary<string, string> values)
        {
            // WebUtility.UrlEncode, as Uri.EscapeDataString refuses texts over 32766 characters (a large view state).
            return string.Join("&", values.Select(v => WebUtility.UrlEncode(v.Key) + "=" + WebUtility.UrlEncode(v.Value)));
        }

        /// <summary>The value the select box with the given id gives the option with the given text.</summary>
        public static string Option(Answer answer, string id, string text)
        {
            var select = Regex.Match(answer.Body, "<select name=\"[^\"]*\\$" + id + "\".*?</select>", RegexOptions.Singleline).Value;
            var option = Regex.Match(select, "<option value=\"(\\d+)\"[^>]*>\\s*" + Regex.Escape(text) + "\\s*<");
            Assert.True(option.Success, id + " offers no " + text);
            return option.Groups[1].Value;
        }

        /// <summary>The name the form gives the control with the given id: its field's name, or for a control without a field
        /// (a callback panel) the name its callback script sends; a name with '$' is taken as it is.</summary>
        public static string FieldName(Answer page, string id)
        {
            var match = Regex.Match(page.Body, "name=\"([^\"]*\\$)?" + Regex.Escape(id) + "\"");
            if (!match.Success)
            {
                // a control with no field of its own (a callback panel, a callback control) is named by its callback script
                match = Regex.Match(page.Body, "WebForm_DoCallback\\('([^']*\\$)?" + Regex.Escape(id) + "'");
            }
            if (!match.Success && id.Contains("$"))
            {
                return id; // a full name, e.g. of a control a callback has shown since the page was sent
            }
            Assert.True(match.Success, "The page has no field " + id);
            return (match.Groups[1].Value) + id;
        }

        private static string Attribute(string tag, string name)
        {
            var match = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return match.Success ? match.Groups[1].Value : null;
        }

        private Answer Send(string path, string form)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + _site.Port + "/" + path);
            request.AllowAutoRedirect = false;
            request.CookieContainer = _cookies;
            request.Timeout = 300000;
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                var bytes = Encoding.UTF8.GetBytes(form);
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return new Answer(response);
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                using (var response = (HttpWebResponse)ex.Response)
                {
                    return new Answer(response);
                }
            }
            catch (WebException)
            {
                return new Answer();
            }
        }
    }

    public class Answer
    {
        public Answer()
        {
            Body = string.Empty;
        }

        public Answer(HttpWebResponse response)
        {
            Status = response.StatusCode;
            Location = response.Headers["Location"];
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                Body = reader.ReadToEnd();
            }
        }

        public HttpStatusCode Status { get; private set; }

        public string Location { get; private set; }

        public string Body { get; private set; }

        /// <summary>A page that rendered (200) or sent the visitor to sign in; anything else, with the error's title.</summary>
        public string Failure
        {
            get
            {
                var signIn = (Status == HttpStatusCode.Found || Status == HttpStatusCode.Redirect)
                             && Location != null && Location.IndexOf("default.aspx", StringComparison.OrdinalIgnoreCase) >= 0;
                if (Status == HttpStatusCode.OK && !Body.Contains("Server Error in") || signIn)
                {
                    return null;
                }
                var title = Regex.Match(Body, "<title>([^<]*)</title>", RegexOptions.IgnoreCase).Groups[1].Value.Trim();
                var detail = Regex.Match(Body, "class=\"exceptionMessage\"[^>]*>([^<]*)<", RegexOptions.IgnoreCase).Groups[1].Value.Trim();
                return (int)Status + " " + Location + " " + WebUtility.HtmlDecode(title + " " + detail);
            }
        }
    }

    /// <summary>The test classes of the site share one served site and its user.</summary>
    [CollectionDefinition("UI site")]
    public class UiSiteCollection : ICollectionFixture<UiSiteFixture>
    {
    }

    [Collection("UI site")]
    public class UiSiteTests
    {
        private readonly UiSiteFixture _site;

        public UiSiteTests(UiSiteFixture site)
        {
            _site = site;
        }

        [Fact]
        public void SignInFormRefusesAnEmptyAndAWrongSignInWithItsMessage()
        {
            var browser = new Browser(_site);
            var form = browser.Get("Default.aspx");
            Assert.Equal(HttpStatusCode.OK, form.Status);

            var empty = browser.Submit("Default.aspx", form, "btnLogin", new Dictionary<string, string>());
            Assert.Equal(HttpStatusCode.OK, empty.Status);
            Assert.Contains("Enter your user name.", empty.Body);

            var wrong = browser.Submit("Default.aspx", form, "btnLogin",
                new Dictionary<string, string> { { "tbLogin", "nobody" }, { "tbPassword", "wrong-password" } });
            Assert.Equal(HttpStatusCode.OK, wrong.Status);
            Assert.Contains("Invalid Username and Password.", wrong.Body);
        }

        // The query strings the popups are opened with (client script of the screens that open them).
        private static readonly Dictionary<string, string> PopupArguments = new Dictionary<string, string>
        {
            { "popAuditDetail.aspx", "cvdetailID=1" },
            { "popExceptionMatchingDetail.aspx", "parameterString=1|1" },
            { "popOverwriteHistory.aspx", "cvid=1&bucketid=1&colname1=record_name&ruleId=1&ruleVersionId=1&val=x" },
            { "popRuleAttributeSelection.aspx", "proc=1&colID=1&coltype=ldm&CVID=1&rulescope=1&parentPopup=popupRuleWindow&returnJSMethod=setValue" },
            { "popExceptionDetail.aspx", "par=1&rule=1&rt=1&proc=1" },
        };

        // Pages that fail for want of what is not the markup's: left out of the check, with the reason.
        private static readonly Dictionary<string, string> KnownGaps = new Dictionary<string, string>
        {
            { "popAuditDetail.aspx", "ctlAuditSummary binds AuditInterfaceDataSource, which has no SelectCommand: database/schema holds no table of audit rows by CVDetailID/AuditID" },
            { "popOverwriteHistory.aspx", "the database holds no composition rule version (ruleVersionId), so the rule's Columns are null: needs a composition view, rule and override history" },
            { "popColumnSelection.aspx", "lists the columns of the composition the composition screen holds in the session (RulesCompositionTests opens it so); a new browser has none" },
        };

        // User controls that fail for want of what is not the markup's: left out of the check, with the reason.
        private static readonly Dictionary<string, string> KnownControlGaps = new Dictionary<string, string>
        {
            { "ctlChart.ascx", "a dashboard widget: reads the adm.dashboard_script row of the DashboardDataID its host sets; the table holds none" },
            { "ctlGauge.ascx", "a dashboard widget: needs the GaugeStyle its host sets and that style's ~/images/GaugeStyles layout" },
            { "ctlAuditSummary.ascx", "binds AuditInterfaceDataSource, which has no SelectCommand: database/schema holds no table of audit rows by CVDetailID/AuditID" },
            { "ctlExceptionMatchingDetail.ascx", "needs its parameterString, the query string of popExceptionMatchingDetail, which hosts it" },
        };

        [Fact]
        public void SeverityBoxCallbackSelectsTheSeverityItNames()
        {
            var browser = new Browser(_site);
            var form = browser.Get("popManualException.aspx?cvid=0");
            var answer = browser.Callback("popManualException.aspx?cvid=0", form, "cboSeverity", "severity~5");

            Assert.Null(answer.Failure);
            Assert.Matches("selected=\"selected\">\\s*Error\\s*<", answer.Body);
        }

        [Fact]
        public void EveryPageLoadsOrSendsToSignIn()
        {
            var failures = Directory.GetFiles(_site.Site, "*.aspx")
                .Select(page => Path.GetFileName(page))
                .Where(page => !KnownGaps.ContainsKey(page))
                .Select(page => new { page, failure = new Browser(_site).Get(PopupArguments.ContainsKey(page) ? page + "?" + PopupArguments[page] : page).Failure })
                .Where(p => p.failure != null)
                .Select(p => p.page + ": " + p.failure)
                .ToList();

            Assert.True(failures.Count == 0, string.Join(Environment.NewLine, failures));
        }

        /// <summary>
        /// Signs in as a new user and opens every tab of adm.ui_tab_control in the shell, and each other user control
        /// of the site that the shell can host through a tab row added for the test.
        /// </summary>
        [Fact]
        public void EveryUserControlLoadsInTheShell()
        {
            var connection = UiSiteFixture.OpenDatabase();
            var hosted = new[] { "ctlSplash", "ctlTagData", "ctlTagRule" }; // plain UserControls: hosted by pages and edit forms
            var tabs = new Dictionary<int, string>();
            try
            {
                using (var command = new SqlCommand("SELECT DISTINCT tabid, control FROM adm.ui_tab_control", connection))
                using (var reader = command.ExecuteReader())
                {
                    var controls = new List<string>();
                    while (reader.Read())
                    {
                        tabs[reader.GetInt32(0)] = Path.GetFileName(reader.GetString(1));
                        controls.Add(Path.GetFileName(reader.GetString(1)));
                    }
                    reader.Close();
                    var extra = Directory.GetFiles(Path.Combine(_site.Site, "UserControls"), "*.ascx")
                        .Select(Path.GetFileName)
                        .Where(c => !controls.Contains(c) && !hosted.Contains(Path.GetFileNameWithoutExtension(c)))
                        .ToList();
                    for (var i = 0; i < extra.Count; i++)
                    {
                        Execute(connection, "INSERT INTO adm.ui_tab_control (tabid, control, tab_pos, control_order) VALUES (@tabid, @control, 'Main', 0)",
                            99000 + i, "~/UserControls/" + extra[i]);
                        tabs[99000 + i] = extra[i];
                    }
                }

                var browser = _site.SignIn();

                var failures = tabs
                    .Where(tab => !KnownControlGaps.ContainsKey(tab.Value))
                    .Select(tab => new { tab, answer = browser.Get("pagACInvest.aspx?tabid=" + tab.Key) })
                    .Where(t => t.answer.Status != HttpStatusCode.OK || t.answer.Failure != null)
                    .Select(t => "tab " + t.tab.Key + " (" + t.tab.Value + "): " + t.answer.Failure)
                    .ToList();

                Assert.True(failures.Count == 0, string.Join(Environment.NewLine, failures));
            }
            finally
            {
                Execute(connection, "DELETE FROM adm.ui_tab_control WHERE tabid >= @tabid AND control <> @control", 99000, string.Empty);
                connection.Dispose();
            }
        }

        private static void Execute(SqlConnection connection, string sql, int tabid, string control)
        {
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@tabid", tabid);
                command.Parameters.AddWithValue("@control", control);
                command.ExecuteNonQuery();
            }
        }
    }
}
