using System;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// The page functions that the code-behind's script calls (and the markup defines), run in headless Chromium, and the
    /// exception detail and callback panels as a user sees them.
    /// </summary>
    [Collection("UI site")]
    public class PageFunctionTests
    {
        private readonly UiSiteFixture _site;

        public PageFunctionTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// The fixed value typed in the rule popup that the override's action menu opens comes back through
        /// CloseDataSelection_OVD: the data box shows it and the override keeps the rule made of it.
        /// </summary>
        [Fact]
        public void OverrideTakesBackTheFixedValueOfTheRulePopup()
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                var exception = Convert.ToInt64(UiSiteFixture.Scalar(connection, "INSERT INTO adm.exception_entry (activity_id, exception_type_id, exception_severity_id, source_row_id, "
                    + "exception_message, composition_name, composition_column_name, composition_view_id, output_value, date_raised, last_updated_date, last_updated_user) "
                    + "VALUES (5, 1, 1, 7, 'price out of range', 'uitest', 'Price', 4711, '12.5', getdate(), getdate(), 'uitest'); SELECT SCOPE_IDENTITY()"));
                var value = new Random().Next(100000, 999999) + ".25";
                try
                {
                    using (var chromium = new Chromium(_site))
                    {
                        chromium.SignIn();
                        chromium.Go("popManualException.aspx?ovd=1&defPopupName=c_popOverride&exid=" + exception);
                        chromium.Run("document.querySelector('[id$=_bteOvdInfoData] input[type=button]').click();"
                                     + "Array.prototype.filter.call(document.getElementById(c_popActionMenu.id).querySelectorAll('a'),function(a){return a.textContent=='Fixed value';})[0].click();");
                        const string Entry = "var w=document.getElementById(c_popRuleSelection.id).querySelector('iframe').contentWindow,t=w.document.getElementById('txtFixedValue');";
                        chromium.WaitFor(() => (bool)chromium.Run("try{" + Entry + "return !!t&&!!w.hdnControl;}catch(x){return false;}"));
                        chromium.Run(Entry + "t.value=arguments[0];w.document.querySelector('input[value=OK]').click();", value);

                        chromium.WaitFor(() => (bool)chromium.Run("return hBteOvdData.Contains('ruleId');"));
                        Assert.Equal(value, chromium.Run("return bteOvdInfoData.GetText();"));
                        Assert.Equal("none", chromium.Run("return document.getElementById(c_popRuleSelection.id).style.display;"));
                        var rule = Convert.ToInt32(chromium.Run("return hBteOvdData.Get('ruleId');"));
                        Assert.Equal(value, UiSiteFixture.Scalar(connection, "SELECT rule_name FROM adm.rules WHERE master_rule_id = @id", "@id", rule));
                    }
                }
                finally
                {
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.exception_entry WHERE exception_entry_id = @id", "@id", exception);
                }
            }
        }
    }
}
