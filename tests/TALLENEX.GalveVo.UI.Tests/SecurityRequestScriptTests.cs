using System;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// Security data requests (tab 810) in headless Chromium, as only the page's script runs them: the toolbar's items, the
    /// view link, the template list's rows and the request grid's buttons call back what cltSecurityRequestForm handles.
    /// </summary>
    [Collection("UI site")]
    public class SecurityRequestScriptTests
    {
        private const string Grid = "document.querySelector('[id$=_grdRequestedItems]')";
        private const string Lookups = "document.querySelector('[id$=_popSelectLookup] [id$=_Gv]')";

        private readonly UiSiteFixture _site;

        public SecurityRequestScriptTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// Bloomberg chosen, the toolbar's New shows its design panel alone, whose popups add its program and reply file and
        /// whose connections popup gives it a connection; Save stores the template and lists it; the Data
        /// Request link opens its request, whose securities the grid's New and Update enter and Save stores; the template's
        /// row, chosen again on a new page, lists them.
        /// </summary>
        [Fact]
        public void BloombergRequestIsDesignedAndSavedThroughTheToolbar()
        {
            var name = "bbgui" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var chromium = new Chromium(_site))
            {
                chromium.SignIn();
                Design(chromium, name);
                EnterItems(chromium, "US0378331005", "GB0002634946");
                SaveRequest(chromium);
                OpenRequest(chromium, name, "GB0002634946");
                Assert.Matches("Sec id[\\s\\S]*ISIN\\s+US0378331005\\s+Equity[\\s\\S]*ISIN\\s+GB0002634946\\s+Equity", (string)chromium.Run("return " + Grid + ".innerText;"));
            }
        }

        /// <summary>
        /// A request of three securities, saved: the grid's Edit changes one (its security and yellow key), its Delete removes
        /// another, and Save stores the two, which the template's row, chosen again, lists with the change.
        /// </summary>
        [Fact]
        public void RequestedSecuritiesAreEditedAndDeletedThroughTheGrid()
        {
            var name = "bbged" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var chromium = new Chromium(_site))
            {
                chromium.SignIn();
                Design(chromium, name);
                EnterItems(chromium, "US0378331005", "GB0002634946", "DE0007164600");
                SaveRequest(chromium);
                GridCommand(chromium, "Edit", "GB0002634946");
                chromium.WaitFor(() => (bool)chromium.Run("var e=document.querySelector('input[id$=_grdRequestedItems_DXEditor2_I]');return !!e&&e.value=='GB0002634946';"));
                chromium.Run("['GB00B03MLX29','Corp'].forEach(function(v,i){document.querySelector('input[id$=_grdRequestedItems_DXEditor'+(i+2)+'_I]').value=v;});");
                GridCommand(chromium, "Update");
                chromium.WaitFor(() => (bool)chromium.Run("return " + Grid + ".innerText.indexOf('GB00B03MLX29')>=0&&!document.querySelector('input[id$=_grdRequestedItems_DXEditor1_I]');"));
                GridCommand(chromium, "Delete", "US0378331005");
                chromium.WaitFor(() => (bool)chromium.Run("return " + Grid + ".innerText.indexOf('US0378331005')<0;"));
                SaveRequest(chromium);

                OpenRequest(chromium, name, "GB00B03MLX29");
                var listed = (string)chromium.Run("return " + Grid + ".innerText;");
                Assert.Matches("ISIN\\s+GB00B03MLX29\\s+Corp[\\s\\S]*ISIN\\s+DE0007164600\\s+Equity", listed);
                Assert.DoesNotContain("US0378331005", listed);
            }
        }

        /// <summary>
        /// The design panel's Lookups opens the dreq lookups: one added with New is renamed with Edit and Update (the popup stays
        /// open for the edit) and removed with Delete.
        /// </summary>
        [Fact]
        public void DreqLookupIsRenamedThenDeleted()
        {
            var name = "luv" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                // New asks for Lookup.Create, which the Administrator role (1) has
                UiSiteFixture.Execute(connection, "INSERT INTO adm.ui_user_role (roleid, username) VALUES (1, @user)", "@user", _site.UserName);
                try
                {
                    using (var chromium = new Chromium(_site))
                    {
                        chromium.SignIn();
                        OpenVendor(chromium);
                        Toolbar(chromium, "New");
                        chromium.WaitFor(() => (bool)chromium.Run("return !!document.querySelector('[id$=_btnSecIdLUVLookups]');"));
                        chromium.Run("document.querySelector('[id$=_btnSecIdLUVLookups]').click();");
                        chromium.WaitFor(() => (bool)chromium.Run("return !!" + Lookups + "&&!cbpPopSelectLookup.InCallback();"));
                        foreach (var step in new[] { "New||" + name, "Edit|" + name + "|" + name + "x" })
                        {
                            var parts = step.Split('|');
                            GridCommand(chromium, parts[0], parts[1], Lookups);
                            chromium.WaitFor(() => (bool)chromium.Run("return !!document.querySelector('input[id$=_Gv_DXEditor1_I]');"));
                            chromium.Run("document.querySelector('input[id$=_Gv_DXEditor1_I]').value=arguments[0];", parts[2]);
                            GridCommand(chromium, "Update", "", Lookups);
                            chromium.WaitFor(() => (bool)chromium.Run("return !document.querySelector('input[id$=_Gv_DXEditor1_I]')&&" + Lookups + ".innerText.indexOf(arguments[0])>=0;", parts[2]));
                        }
                        Assert.NotEqual("none", chromium.Run("return document.querySelector('[id$=_popSelectLookup]').style.display;"));
                        GridCommand(chromium, "Delete", name + "x", Lookups);
                        chromium.WaitFor(() => (bool)chromium.Run("return " + Lookups + ".innerText.indexOf(arguments[0])<0;", name));
                    }
                }
                finally
                {
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.ui_user_role WHERE username = @user", "@user", _site.UserName);
                }
            }
        }

        // Designs a Bloomberg template through the toolbar and saves it (it is listed), then opens its request with the Data
        // Request link.
        private static void Design(Chromium chromium, string name)
        {
            OpenVendor(chromium);
            Toolbar(chromium, "New");
            chromium.WaitFor(() => (bool)chromium.Run("return !!document.querySelector('[id$=_cbpBloomberg] [id$=_cboProgram]');"));
            Assert.Equal(false, chromium.Run("return !!document.querySelector('[id$=_cbpReuters]');"));
            // a list's New opens its popup, whose OK adds the name typed to the list and selects it
            foreach (var add in new[] { "NewReplyFile|txtPopReplyFile|cboReplyFile", "NewProgram|txtPopProgName|cboProgram" })
            {
                var parts = add.Split('|');
                chromium.Run("document.querySelector('[id$=_btn" + parts[0] + "]').click();document.querySelector('input[id$=_" + parts[1] + "_I]').value=arguments[0];"
                             + "document.querySelector('[id$=_btn" + parts[0] + "OK]').click();", name);
                chromium.WaitFor(() => Selected(chromium, parts[2]) == name);
            }
            // Connections opens the connections popup: a connection saved there and used is selected
            const string Popup = "document.querySelector('[id$=_popMaintainConnections] iframe').contentWindow";
            chromium.Run("document.querySelector('[id$=_btnConnections]').click();");
            chromium.WaitFor(() => (bool)chromium.Run("var f=document.querySelector('[id$=_popMaintainConnections] iframe');return !!f&&!!f.contentWindow.grdConnections;"));
            chromium.Run("var d=" + Popup + ".document,v={txtPopConnName:arguments[0],txtPopAccount:'feed',txtPopPwd:'secret',txtPopHost:'ftp.example.org',txtPopHostPort:'21',txtPopDir:'/out'};"
                         + "for(var k in v)d.querySelector('input[name$=\"$'+k+'\"]').value=v[k];d.querySelector('input[name$=\"$chkPopActive\"]').checked=true;d.querySelector('[id$=_btnPopConnSave]').click();", name);
            chromium.WaitFor(() => (bool)chromium.Run("var w=" + Popup + ";return /^\\d+$/.test(w.lblPopConnID.GetText())&&!w.cbpMain.InCallback();"));
            chromium.Run(Popup + ".document.querySelector('[id$=_btnUse]').click();");
            chromium.WaitFor(() => Selected(chromium, "cboConnection") == name);
            chromium.Run("var v={txtName:arguments[0],txtBloombergSecId:'Sec id',txtBloombergSecurity:'Security',txtBloombergYellowKey:'Yellow key'};"
                         + "for(var k in v)document.querySelector('input[name$=\"$'+k+'\"]').value=v[k];", name);
            Toolbar(chromium, "Save");
            chromium.WaitFor(() => (bool)chromium.Run("return document.querySelector('[id$=_grdFormTemplates]').innerText.indexOf(arguments[0])>=0"
                                                      + "&&/^\\d+$/.test(document.querySelector('[id$=_lblID]').textContent);", name));

            chromium.Run("document.querySelector('a[id$=_hypViewMode]').click();");
            chromium.WaitFor(() => (bool)chromium.Run("return !!" + Grid + "&&document.querySelector('a[id$=_hypViewMode]').textContent=='Form Design';"));
        }

        // Enters each security (an ISIN of Equity) with the request grid's New and Update.
        private static void EnterItems(Chromium chromium, params string[] isins)
        {
            foreach (var isin in isins)
            {
                GridCommand(chromium, "New");
                chromium.WaitFor(() => (bool)chromium.Run("return !!document.querySelector('input[id$=_grdRequestedItems_DXEditor3_I]');"));
                chromium.Run("['ISIN',arguments[0],'Equity'].forEach(function(v,i){document.querySelector('input[id$=_grdRequestedItems_DXEditor'+(i+1)+'_I]').value=v;});", isin);
                GridCommand(chromium, "Update");
                chromium.WaitFor(() => (bool)chromium.Run("return " + Grid + ".innerText.indexOf(arguments[0])>=0&&!document.querySelector('input[id$=_grdRequestedItems_DXEditor1_I]');", isin));
            }
        }

        // Saves the request with the toolbar's Save.
        private static void SaveRequest(Chromium chromium)
        {
            chromium.Run(Grid + ".dataset.drawn='1';");
            Toolbar(chromium, "Save");
            // saved, the template is loaded again through cbpMain, which draws the grid anew
            chromium.WaitFor(() => (bool)chromium.Run("return !!" + Grid + "&&!" + Grid + ".dataset.drawn&&!cbpMain.InCallback();"));
        }

        // Chooses the template's row on a new page and opens its request, which lists the item shown.
        private static void OpenRequest(Chromium chromium, string name, string shown)
        {
            OpenVendor(chromium);
            chromium.Run("var t=arguments[0];Array.prototype.filter.call(document.querySelectorAll('[id$=_grdFormTemplates] tr'),function(r){return r.innerText.indexOf(t)>=0;})[0].click();", name);
            chromium.WaitFor(() => (bool)chromium.Run("return document.querySelector('input[name$=\"$txtName\"]').value==arguments[0];", name));
            chromium.Run("document.querySelector('a[id$=_hypViewMode]').click();");
            chromium.WaitFor(() => (bool)chromium.Run("return !!" + Grid + "&&" + Grid + ".innerText.indexOf(arguments[0])>=0;", shown));
        }

        // Opens the tab and chooses Bloomberg in the vendor box, whose callback lists its templates.
        private static void OpenVendor(Chromium chromium)
        {
            chromium.Go("pagACInvest.aspx?tabid=810");
            chromium.Run("var f=document.querySelector('select[id$=_cbxSchema_I]');for(var i=0;i<f.options.length;i++)if(f.options[i].text=='Bloomberg')f.selectedIndex=i;"
                         + "f.dispatchEvent(new Event('change'));");
            chromium.WaitFor(() => (bool)chromium.Run("return !cbpReloadFormTemplates.InCallback();"));
        }

        // The text of the item chosen in the list box.
        private static string Selected(Chromium chromium, string list)
        {
            return (string)chromium.Run("var f=document.querySelector('select[id$=_'+arguments[0]+'_I]');return f&&f.selectedIndex>=0?f.options[f.selectedIndex].text.trim():'';", list);
        }

        private static void Toolbar(Chromium chromium, string item)
        {
            chromium.Run("var t=arguments[0];Array.prototype.filter.call(document.querySelectorAll('[id$=_mnuToolbarActions] a'),function(a){return a.textContent==t;})[0].click();", item);
        }

        // Clicks the command's link in the grid, in the row that shows the text given.
        private static void GridCommand(Chromium chromium, string command, string row = "", string grid = Grid)
        {
            chromium.Run("var t=arguments[0],r=arguments[1];Array.prototype.filter.call(" + grid + ".querySelectorAll('a'),function(a){return a.textContent==t&&a.closest('tr').innerText.indexOf(r)>=0;})[0].click();", command, row);
        }
    }
}
