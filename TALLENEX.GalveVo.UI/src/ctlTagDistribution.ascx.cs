/*
 * Edits the tag rules of one fixed rule type in ASPxGridView1. Insert and update read the
 * ctlTagRule edit form and save through TaggerRulesManager, while delete removes a rule by RuleId.
 * Every handler cancels the grid's own data operation and reloads the grid through
 * TagRulesUIHelper.
 */
using System;
using TALLENEX.GalveVo.Service.Tagging;
using DevExpress.Web.Data;

namespace TALLENEX.GalveVo.UI
{
    public partial class ctlTagDistribution : BaseControl
    {
        /// <summary>
        /// Rule type id passed to every load and save in this control.
        /// </summary>
        private long CurrentTagRuleTypeId = 37;
        #region Public Methods
        protected void Page_Load(object sender, EventArgs e)
        {
            // The grid is repopulated on every request, postbacks included.
            TagRulesUIHelper.PopulateGrid(ASPxGridView1, CurrentTagRuleTypeId);
        }

        protected void ASPxGridView1_RowInserting(Object sender, ASPxDataInsertingEventArgs e)
        {
            var ctlTagRuleControl = ASPxGridView1.FindEditFormTemplateControl("ctlTagRuleControl") as ctlTagRule;
            var taggerRulesManager = new TaggerRulesManager();
            // A rule id of 0 goes with a new rule. e.Cancel stops the grid from attempting its own
            // insert, and CancelEdit closes the edit form before the reload.
            taggerRulesManager.SaveRule(TagRulesUIHelper.BuildRequest(ctlTagRuleControl, CurrentTagRuleTypeId, 0L));
            e.Cancel = true;
            this.ASPxGridView1.CancelEdit();
            TagRulesUIHelper.PopulateGrid(ASPxGridView1, CurrentTagRuleTypeId);
        }

        protected void ASPxGridView1_RowUpdating(object sender, ASPxDataUpdatingEventArgs e)
        {
            var ctlTagRuleControl = ASPxGridView1.FindEditFormTemplateControl("ctlTagRuleControl") as ctlTagRule;
            var taggerRulesManager = new TaggerRulesManager();
            // The row's RuleId key must be a boxed long; it identifies the rule being saved.
            taggerRulesManager.SaveRule(TagRulesUIHelper.BuildRequest(ctlTagRuleControl, CurrentTagRuleTypeId, (long)e.Keys["RuleId"]));
            e.Cancel = true;
            this.ASPxGridView1.CancelEdit();
            TagRulesUIHelper.PopulateGrid(ASPxGridView1, CurrentTagRuleTypeId);
        }

        protected void ASPxGridView1_RowDeleting(object sender, ASPxDataDeletingEventArgs e)
        {
            var taggerRulesManager = new TaggerRulesManager();
            var request = new TALLENEX.GalveVo.Framework.ContractModel.Tagger.DeleteRuleRequest();
            request.RuleId = (long)e.Keys["RuleId"];
            taggerRulesManager.DeleteRule(request);
            // No edit form is open on delete, so only the grid's own delete is cancelled before
            // the reload.
            e.Cancel = true;
            TagRulesUIHelper.PopulateGrid(ASPxGridView1, CurrentTagRuleTypeId);
        }
        #endregion
    }
}
