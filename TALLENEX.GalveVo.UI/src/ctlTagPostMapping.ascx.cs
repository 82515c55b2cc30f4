/*
 * Manages tag rules of a second rule type in a DevExpress grid, with the same flow as
 * ctlTagPostImport. Each request reloads the grid. Insert and update read the ctlTagRule editor
 * from the edit form and save through TaggerRulesManager, while delete removes the rule by its
 * key. Each of these handlers cancels the grid's built-in operation and reloads. The "runtag"
 * callback saves first through UpdateEdit, then applies the tags of the rule that was just saved.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using TALLENEX.GalveVo.Service.DataRequest;
using TALLENEX.GalveVo.Service.ExceptionManager;
using TALLENEX.GalveVo.Service.Tagging;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.Data;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Utilities.Lookups;
using TALLENEX.GalveVo.Presentation.Helpers;

namespace TALLENEX.GalveVo.UI
{
    public partial class ctlTagPostMapping : BaseControl
    {
        /// <summary>
        /// Rule type id that scopes the grid contents, the new rules and the entity list shown in
        /// the editor.
        /// </summary>
        long CurrentTagRuleTypeId = 33;
        /// <summary>
        /// Set only by the save handlers within one request; it is read by the callback after
        /// UpdateEdit has triggered one of them.
        /// </summary>
        private long _savedRuleId = 0;
        protected void Page_Load(object sender, EventArgs e)
        {

            TagRulesUIHelper.PopulateGrid(ASPxGridView1, CurrentTagRuleTypeId);
            TagRulesUIHelper.SetTagNowProperty(ASPxGridView1, "-1");
        }

        protected void ASPxGridView1_RowInserting(object sender, ASPxDataInsertingEventArgs e)
        {
            ctlTagRule ctlRuleControl = ASPxGridView1.FindEditFormTemplateControl("ctlTagRuleControl") as ctlTagRule;

            TaggerRulesManager manager = new TaggerRulesManager();
            var saveRuleResponse = manager.SaveRule(TagRulesUIHelper.BuildRequest(ctlRuleControl, CurrentTagRuleTypeId, 0));
            _savedRuleId = saveRuleResponse.RuleId;

            // The grid has no data source to write to, so the insert is cancelled after the
            // manager saves it, and the list is rebuilt from storage.
            e.Cancel = true;
            ASPxGridView1.CancelEdit();
            TagRulesUIHelper.PopulateGrid(ASPxGridView1, CurrentTagRuleTypeId);

        }

        protected void ASPxGridView1_RowUpdating(object sender, ASPxDataUpdatingEventArgs e)
        {

            ctlTagRule ctlRuleControl = ASPxGridView1.FindEditFormTemplateControl("ctlTagRuleControl") as ctlTagRule;

            TaggerRulesManager manager = new TaggerRulesManager();
            // Passing the existing key instead of 0 makes SaveRule update that rule rather than
            // create one.
            var saveRuleResponse = manager.SaveRule(TagRulesUIHelper.BuildRequest(ctlRuleControl, CurrentTagRuleTypeId, (long)e.Keys["RuleId"]));
            _savedRuleId = saveRuleResponse.RuleId;


            e.Cancel = true;
            ASPxGridView1.CancelEdit();
            TagRulesUIHelper.PopulateGrid(ASPxGridView1, CurrentTagRuleTypeId);
        }

        protected void ASPxGridView1_RowDeleting(object sender, ASPxDataDeletingEventArgs e)
        {
            TaggerRulesManager manager = new TaggerRulesManager();

            var request = new TALLENEX.GalveVo.Framework.ContractModel.Tagger.DeleteRuleRequest();
            request.RuleId = (long)e.Keys["RuleId"];

            manager.DeleteRule(request);
            // No edit form is open during a delete, so only the default delete is cancelled and
            // the grid is refilled.
            e.Cancel = true;
            TagRulesUIHelper.PopulateGrid(ASPxGridView1, CurrentTagRuleTypeId);

        }

        protected void ASPxGridView1_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            // UpdateEdit comes first so the save handler has set _savedRuleId by the time the
            // condition below is checked.
            ASPxGridView1.UpdateEdit();
            if (e.Parameters.Contains("runtag") && _savedRuleId > 0)
            {
                TagRulesUIHelper.ApplyTag(_savedRuleId, ASPxGridView1);
            }
        }
    }
}
