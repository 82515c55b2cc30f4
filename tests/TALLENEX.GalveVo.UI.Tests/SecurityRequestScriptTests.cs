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
                foreach (var isin in new[] { "US0378331005", "GB0002634946" })
                {
                    GridCommand(chromium, "New");
                    chromium.WaitFor(() => (bool)chromium.Run("return !!document.querySelector('input[id$=_grdRequestedItems_DXEditor3_I]');"));
                    chromium.Run("['ISIN',arguments[0],'Equity'].forEach(function(v,i){document.querySelector('input[id$=_grdRequestedItems_DXEditor'+(i+1)+'_I]').value=v;});", isin);
                    GridCommand(chromium, "Update");
                    chromium.WaitFor(() => (bool)chromium.Run("return " + Grid + ".innerText.indexOf(arguments[0])>=0&&!document.querySelector('input[id$=_grdRequestedItems_DXEditor1_I]');", isin));
                }
                chromium.Run(Grid + ".dataset.drawn='1';");
                Toolbar(chromium, "Save");
                // saved, the template is loaded again through cbpMain, which draws the grid anew
                chromium.WaitFor(() => (bool)chromium.Run("return !!" + Grid + "&&!" + Grid + ".dataset.drawn&&!cbpMain.InCallback();"));

                OpenVendor(chromium);
                chromium.Run("var t=arguments[0];Array.prototype.filter.call(document.querySelectorAll('[id$=_grdFormTemplates] tr'),function(r){return r.innerText.indexOf(t)>=0;})[0].click();", name);
                chromium.WaitFor(() => (bool)chromium.Run("return document.querySelector('input[name$=\"$txtName\"]').value==arguments[0];", name));
                chromium.Run("document.querySelector('a[id$=_hypViewMode]').click();");
                chromium.WaitFor(() => (bool)chromium.Run("return !!" + Grid + "&&" + Grid + ".innerText.indexOf('GB0002634946')>=0;"));
                Assert.Matches("Sec id[\\s\\S]*ISIN\\s+US0378331005\\s+Equity[\\s\\S]*ISIN\\s+GB0002634946\\s+Equity", (string)chromium.Run("return " + Grid + ".innerText;"));
            }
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

        private static void GridCommand(Chromium chromium, string command)
        {
            chromium.Run("var t=arguments[0];Array.prototype.filter.call(" + Grid + ".querySelectorAll('a'),function(a){return a.textContent==t;})[0].click();", command);
        }
    }
}
