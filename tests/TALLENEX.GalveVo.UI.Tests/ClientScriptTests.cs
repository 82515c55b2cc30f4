using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// The site as a browser shows it: the scripts its pages name, the sign-in page's panels, the captions of the
    /// composition form, and (in headless Chromium, as only the page's script shows them) the jobs that run through the
    /// DevExpress stand-in's client objects.
    /// </summary>
    [Collection("UI site")]
    public class ClientScriptTests
    {
        private readonly UiSiteFixture _site;

        public ClientScriptTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>Every script the sign-in page names is served (WebForms.js, as .NET names System.Web's callback script, answered 404 under Mono).</summary>
        [Fact]
        public void EveryScriptThePageNamesIsServed()
        {
            var browser = new Browser(_site);
            var page = browser.Get("Default.aspx");
            var scripts = Regex.Matches(page.Body, "<script[^>]* src=\"/?([^\"]+)\"");
            Assert.True(scripts.Count > 0);
            foreach (Match script in scripts)
            {
                var path = WebUtility.HtmlDecode(script.Groups[1].Value);
                Assert.True(HttpStatusCode.OK == browser.Get(path).Status, path + " is not served");
            }
        }

        /// <summary>
        /// A user whose password has expired is asked for it, a new one and its confirmation, each captioned, in place of
        /// the sign-in boxes, which alone show at first; the change signs the user in.
        /// </summary>
        [Fact]
        public void AnExpiredPasswordIsChangedInItsOwnPanelAndSignsIn()
        {
            var user = "expired" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var id = UiSiteFixture.CreateUser(user, UiSiteFixture.Password);
            try
            {
                using (var connection = UiSiteFixture.OpenDatabase())
                {
                    UiSiteFixture.Execute(connection, "UPDATE adm.aspnet_Membership SET LastPasswordChangedDate = DATEADD(day, -60, GETUTCDATE()) WHERE UserId = @id", "@id", id);
                }
                var browser = new Browser(_site);
                var form = browser.Get("Default.aspx");
                Assert.Contains("$tbLogin\"", form.Body);
                Assert.DoesNotContain("txtAciCurrentPassword", form.Body);

                var expired = browser.Submit("Default.aspx", form, "btnLogin", new Dictionary<string, string> { { "tbLogin", user }, { "tbPassword", UiSiteFixture.Password } });
                Assert.DoesNotContain("$tbLogin\"", expired.Body);
                foreach (var caption in new[] { "Current password\" for=\"popLogin_txtAciCurrentPassword_I", "New password\" for=\"popLogin_txtAciNewPassword_I",
                             "Confirm new password\" for=\"popLogin_txtAciConfirmNewPassword_I" })
                {
                    var parts = caption.Split('"');
                    Assert.Contains("<label for=\"" + parts[2] + "\">" + parts[0] + "</label>", expired.Body);
                }

                var signedIn = browser.Submit("Default.aspx", expired, "btnApplyChangePwd", new Dictionary<string, string>
                {
                    { "txtAciCurrentPassword", UiSiteFixture.Password }, { "txtAciNewPassword", "Changed-pw-2" }, { "txtAciConfirmNewPassword", "Changed-pw-2" },
                });
                Assert.Equal("/pagACInvest.aspx", new Uri(new Uri("http://x/"), signedIn.Location ?? string.Empty).AbsolutePath);
            }
            finally
            {
                UiSiteFixture.DeleteUser(user);
            }
        }

        /// <summary>Each box and list of the composition form, and the new composition's name, carries its caption.</summary>
        [Fact]
        public void CompositionFormCaptionsItsInputs()
        {
            var page = _site.SignIn().Get("pagACInvest.aspx?tabid=700");
            foreach (var caption in new[]
                     {
                         "txtName:Composition name", "txtMemo:Notes", "cboFocus:Focus", "cboDefaultDS:Default data source", "cboScope:Scope",
                         "cboRefDataSource:Reference data sources", "cboDefaultSourceQuality:Default source matching quality", "cboDataSource:Data sources",
                         "cboOtherSourcesQuality:Other sources matching quality", "txtNewName:Composition name",
                     })
            {
                var parts = caption.Split(':');
                Assert.Matches("<label for=\"[^\"]*_" + parts[0] + "_I\">" + parts[1] + "</label>", page.Body);
            }
        }

        /// <summary>Ticking a role's box on the process permissions grants it the process, and unticking revokes it.</summary>
        [Fact]
        public void ProcessPermissionBoxGrantsAndRevokesTheProcess()
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                var role = Convert.ToInt32(UiSiteFixture.Scalar(connection, "DECLARE @id int = (SELECT ISNULL(MAX(roleid), 0) + 1 FROM adm.ui_role) "
                    + "INSERT INTO adm.ui_role (roleid, rolesdesc, defaulttab, roleorder) VALUES (@id, @name, 205, 99) SELECT @id",
                    "@name", "uitest" + Guid.NewGuid().ToString("N").Substring(0, 8)));
                UiSiteFixture.Execute(connection, "INSERT INTO adm.ui_user_role (roleid, username) VALUES (1, @user)", "@user", _site.UserName);
                try
                {
                    using (var chromium = new Chromium(_site))
                    {
                        chromium.SignIn();
                        chromium.Go("pagACInvest.aspx?tabid=953");
                        // The role's box of the first process: its CheckedChanged handler names the process and the role.
                        var box = @"Array.prototype.filter.call(document.querySelectorAll('input[type=checkbox]'),function(b){return new RegExp('ChkChg\\|\\d+\\|" + role + @"\\|').test(b.getAttribute('onchange'));})[0]";
                        var process = Convert.ToInt32(chromium.Run("var b=" + box + @";b.click();return /ChkChg\|(\d+)\|/.exec(b.getAttribute('onchange'))[1];"));
                        const string Granted = "SELECT COUNT(*) FROM adm.ui_permission WHERE roleId = @role AND processId = @process";
                        chromium.WaitFor(() => Convert.ToInt32(UiSiteFixture.Scalar(connection, Granted, "@role", role, "@process", process)) == 1);

                        chromium.WaitFor(() => (bool)chromium.Run("return !CbPnl.InCallback();"));
                        chromium.Run(box + ".click();");
                        chromium.WaitFor(() => Convert.ToInt32(UiSiteFixture.Scalar(connection, Granted, "@role", role, "@process", process)) == 0);
                    }
                }
                finally
                {
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.ui_user_role WHERE username = @user", "@user", _site.UserName);
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.ui_permission WHERE roleId = @role DELETE FROM adm.ui_role WHERE roleId = @role", "@role", role);
                }
            }
        }

        /// <summary>
        /// A new composition's columns: Add columns opens the column picker for the chosen focus in its popup, whose ticked
        /// attributes become the composition's columns; a column name's context menu deletes its column.
        /// </summary>
        [Fact]
        public void CompositionColumnsComeFromThePickerAndGoByTheColumnMenu()
        {
            var entity = TestModel.LdmEntity();
            using (var chromium = new Chromium(_site))
            {
                OpenColumnPicker(chromium, entity.Item2);
                Assert.Equal("Select Attributes from: LDM." + entity.Item2, chromium.Run("return document.getElementById(c_popColumnPicker.id).querySelector('.dxpcHeader').firstChild.nodeValue;"));
                Assert.Equal("800px 500px", chromium.Run("var p=document.getElementById(c_popColumnPicker.id);return p.style.width+' '+p.style.height;"));

                UseAllColumns(chromium);
                const string Columns = "return Array.prototype.map.call(document.querySelectorAll('input[id*=_grdComposition_][id$=_I][type=text]'),function(c){return c.value;}).join(',');";
                chromium.WaitFor(() => ((string)chromium.Run(Columns)).Contains("security_name"));
                var columns = ((string)chromium.Run(Columns)).Split(',');
                Assert.Contains("isin", columns);
                Assert.Contains("AC ID", columns);

                chromium.Run("var c=document.querySelector('input[id*=_grdComposition_][id$=_I][type=text]'),r=c.getBoundingClientRect();"
                             + "c.dispatchEvent(new MouseEvent('contextmenu',{bubbles:true,cancelable:true,clientX:r.left+5,clientY:r.top+5}));");
                Assert.Equal("", chromium.Run("return document.getElementById(c_popCompGridContextMenu.id).style.display;"));
                chromium.Run("Array.prototype.filter.call(document.getElementById(c_popCompGridContextMenu.id).querySelectorAll('a'),function(a){return a.textContent=='Delete column';})[0].click();");
                chromium.WaitFor(() => (string)chromium.Run(Columns) == string.Join(",", columns, 1, columns.Length - 1));
            }
        }

        /// <summary>
        /// A callback that fails shows its error alone: OK of Acquisition's New Data Source with no name fails in its SQL,
        /// and the one alert holds that error without the panel's markup after it.
        /// </summary>
        [Fact]
        public void AFailedCallbackAlertsItsErrorAlone()
        {
            using (var chromium = new Chromium(_site))
            {
                chromium.SignIn();
                chromium.Go("pagACInvest.aspx?tabid=800");
                chromium.Run("window.alerts=[];window.alert=function(m){alerts.push(m);};document.querySelector('input[value=\"New Data Source\"]').click();"
                             + "document.getElementById(popupNewSchema.id).querySelector('input[value=OK]').click();");
                chromium.WaitFor(() => ((object[])chromium.Run("return alerts;")).Length > 0 && !(bool)chromium.Run("return cbpCreateNewSchema.InCallback();"));

                var alerts = (object[])chromium.Run("return alerts;");
                Assert.Single(alerts);
                Assert.DoesNotContain("<div", (string)alerts[0]);
            }
        }

        /// <summary>Signs in and makes a new composition on the composition tab (returns once the tab shows its id).</summary>
        internal static void NewComposition(Chromium chromium)
        {
            chromium.SignIn();
            chromium.Go("pagACInvest.aspx?tabid=700");
            chromium.Run("document.querySelector('input[value=\"New composition\"]').click();"
                         + "document.getElementById(document.querySelector('label[for$=_txtNewName_I]').htmlFor).value=arguments[0];"
                         + "document.querySelector('input[value=Create]').click();", "uitestcomp" + Guid.NewGuid().ToString("N").Substring(0, 8));
            chromium.WaitFor(() => (bool)chromium.Run("var l=document.querySelector('[id$=_lblRuleId]');return !!l&&/^\\d+$/.test(l.textContent);"));
        }

        /// <summary>Chooses the ldm entity as the composition's focus in its list, as a user does.</summary>
        internal static void ChooseFocus(Chromium chromium, string focus)
        {
            chromium.Run("var f=document.getElementById(document.querySelector('label[for$=_cboFocus_I]').htmlFor);"
                         + "for(var i=0;i<f.options.length;i++)if(f.options[i].text=='LDM.'+arguments[0])f.selectedIndex=i;f.dispatchEvent(new Event('change'));", focus);
        }

        /// <summary>
        /// A new composition over the ldm entity (NewComposition, ChooseFocus) whose Add columns opens the column picker
        /// (returns once the picker's page is loaded).
        /// </summary>
        internal static void OpenColumnPicker(Chromium chromium, string focus)
        {
            NewComposition(chromium);
            ChooseFocus(chromium, focus);
            chromium.Run("document.querySelector('input[value=\"Add columns\"]').click();");
            chromium.WaitFor(() => (bool)chromium.Run("try{return !!" + Picker + ".cbkUseColumns;}catch(x){return false;}"));
        }

        /// <summary>Ticks every attribute in the open column picker and uses them as the composition's columns.</summary>
        internal static void UseAllColumns(Chromium chromium)
        {
            chromium.Run(Picker + ".cbpMain.PerformCallback('selectall~1');");
            chromium.WaitFor(() => (bool)chromium.Run("return !" + Picker + ".cbpMain.InCallback();"));
            chromium.Run(Picker + ".document.querySelector('input[value=\"Use the ticked columns\"]').click();");
        }

        private const string Picker = "document.getElementById(c_popColumnPicker.id).querySelector('iframe').contentWindow";

        /// <summary>The simple rule selector's chosen function takes the number of parameters given on its entry's context menu.</summary>
        [Fact]
        public void SimpleRuleSelectorEntryTakesTheFunctionsParameterCount()
        {
            var name = "uitest_fn_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var id = RulesCompositionTests.CreateFunction(_site.SignIn(), name);
            using (var chromium = new Chromium(_site))
            {
                chromium.SignIn();
                chromium.Go("popSimpleRuleSelector.aspx?colID=1&CVID=0&rulescope=simple&proc=MAP&coltype=function&parentPopup=c_popRuleSelection&returnJSMethod=CloseRuleSelection_MAP");
                chromium.Run("cbpFunctionFinder.PerformCallback('ruleid~' + arguments[0]);", id);
                const string Entries = "return Array.prototype.map.call(document.querySelectorAll('[id*=_grdRule_] a'),function(a){return a.textContent;}).join(',');";
                chromium.WaitFor(() => (string)chromium.Run(Entries) == name);

                chromium.Run("window.prompt=function(){return '2';};var a=document.querySelector('[id*=_grdRule_] a');"
                             + "a.dispatchEvent(new MouseEvent('contextmenu',{bubbles:true,cancelable:true}));");
                chromium.WaitFor(() => (string)chromium.Run(Entries) == name + ",<..Parameter..>,<..Parameter..>");
            }
        }
        /// <summary>
        /// The override of an exception's cell: its data box's button opens the action menu, whose Fixed value opens the
        /// fixed-value entry in the rule popup, sized and placed as the code-behind's script asks.
        /// </summary>
        [Fact]
        public void OverrideActionMenuOpensTheFixedValueEntry()
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                var exception = Convert.ToInt64(UiSiteFixture.Scalar(connection, "INSERT INTO adm.exception_entry (activity_id, exception_type_id, exception_severity_id, source_row_id, "
                    + "exception_message, composition_name, composition_column_name, composition_view_id, output_value, date_raised, last_updated_date, last_updated_user) "
                    + "VALUES (5, 1, 1, 7, 'price out of range', 'uitest', 'Price', 4711, '12.5', getdate(), getdate(), 'uitest'); SELECT SCOPE_IDENTITY()"));
                try
                {
                    using (var chromium = new Chromium(_site))
                    {
                        chromium.SignIn();
                        chromium.Go("popManualException.aspx?ovd=1&defPopupName=c_popOverride&exid=" + exception);
                        chromium.Run("document.querySelector('[id$=_bteOvdInfoData] input[type=button]').click();");
                        const string Menu = "document.getElementById(c_popActionMenu.id)";
                        Assert.Equal("", chromium.Run("return " + Menu + ".style.display;"));
                        chromium.Run("Array.prototype.filter.call(" + Menu + ".querySelectorAll('a'),function(a){return a.textContent=='Fixed value';})[0].click();");

                        const string Popup = "var p=document.getElementById(c_popRuleSelection.id),f=p.querySelector('iframe');";
                        chromium.WaitFor(() => (bool)chromium.Run(Popup + "return !!f&&!!f.contentWindow.document.body&&f.contentWindow.document.body.innerText.indexOf('Fixed value')>=0;"));
                        Assert.StartsWith("popRuleFixedValueEntry.aspx?cvID=4711&", (string)chromium.Run(Popup + "return f.getAttribute('src');"));
                        Assert.Equal("650px 190px true", chromium.Run(Popup + "return p.style.width+' '+p.style.height+' '+(p.style.display==''&&p.style.left.length>0);"));
                    }
                }
                finally
                {
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.exception_entry WHERE exception_entry_id = @id", "@id", exception);
                }
            }
        }
    }

    /// <summary>
    /// Headless Chromium signed in to the served site, driven through chromedriver's WebDriver protocol (Debian's chromium and
    /// chromium-driver): it opens pages and runs script in them.
    /// </summary>
    public sealed class Chromium : IDisposable
    {
        private readonly UiSiteFixture _site;
        private readonly Process _driver;
        private readonly string _driverUrl;
        private readonly string _profile;
        private readonly string _session;

        public Chromium(UiSiteFixture site)
        {
            _site = site;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _driverUrl = "http://127.0.0.1:" + port + "/";
            _driver = Process.Start(new ProcessStartInfo("chromedriver", "--port=" + port) { UseShellExecute = false, RedirectStandardOutput = true });
            _profile = Path.Combine(Path.GetTempPath(), "chromium-" + Guid.NewGuid().ToString("N"));
            WaitFor(() => Send("GET", "status", null) != null);
            var options = new Dictionary<string, object>
            {
                { "binary", "/usr/bin/chromium" },
                { "args", new[] { "--headless", "--no-sandbox", "--disable-gpu", "--disable-quic", "--no-first-run", "--disable-background-networking",
                                  "--disable-component-update", "--disable-sync", "--window-size=1400,1000", "--user-data-dir=" + _profile } },
            };
            var capabilities = new Dictionary<string, object> { { "alwaysMatch", new Dictionary<string, object> { { "browserName", "chrome" }, { "goog:chromeOptions", options } } } };
            var created = (IDictionary)Send("POST", "session", new Dictionary<string, object> { { "capabilities", capabilities } });
            _session = "session/" + created["sessionId"] + "/";
        }

        /// <summary>Signs the fixture's user in on the sign-in page, as a user types and clicks.</summary>
        public void SignIn()
        {
            Go("Default.aspx");
            Run("document.getElementsByName('popLogin$tbLogin')[0].value=arguments[0];document.getElementsByName('popLogin$tbPassword')[0].value=arguments[1];"
                + "document.getElementsByName('popLogin$btnLogin')[0].click();", _site.UserName, UiSiteFixture.Password);
            WaitFor(() => ((string)Run("return location.pathname;")).EndsWith("/pagACInvest.aspx", StringComparison.Ordinal));
        }

        public void Go(string path)
        {
            Send("POST", _session + "url", new Dictionary<string, object> { { "url", "http://127.0.0.1:" + _site.Port + "/" + path } });
        }

        /// <summary>Runs the script (a function body; its arguments in arguments[]) in the page and returns what it returns.</summary>
        public object Run(string script, params object[] args)
        {
            return Send("POST", _session + "execute/sync", new Dictionary<string, object> { { "script", script }, { "args", args } });
        }

        /// <summary>Clicks the first element that the selector finds, as a user does: at its centre, which it must have.</summary>
        public void Click(string selector)
        {
            var element = (IDictionary)Send("POST", _session + "element", new Dictionary<string, object> { { "using", "css selector" }, { "value", selector } });
            Send("POST", _session + "element/" + element["element-6066-11e4-a52e-4f735466cecf"] + "/click", new Dictionary<string, object>());
        }

        /// <summary>Waits up to 120 s for the condition (callbacks answer after a while under load).</summary>
        public void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(120), "The page did not come to the expected state.");
                Thread.Sleep(250);
            }
        }

        private object Send(string method, string path, object body)
        {
            var request = (HttpWebRequest)WebRequest.Create(_driverUrl + path);
            request.Method = method;
            request.Timeout = 300000;
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(body));
                request.ContentType = "application/json";
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    var answer = (IDictionary)new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(reader.ReadToEnd());
                    return answer["value"];
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                {
                    throw new InvalidOperationException(reader.ReadToEnd());
                }
            }
            catch (WebException) when (method == "GET")
            {
                return null; // chromedriver not listening yet
            }
        }

        public void Dispose()
        {
            try
            {
                if (_session != null)
                {
                    Send("DELETE", _session.TrimEnd('/'), null);
                }
            }
            finally
            {
                _driver.Kill();
                _driver.Dispose();
                if (Directory.Exists(_profile))
                {
                    Directory.Delete(_profile, true);
                }
            }
        }
    }
}
