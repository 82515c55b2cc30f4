/*
 * Moves tag rules and tags between DevExpress editors and tagging service requests. The
 * BuildRequest overloads find child editors by ID and turn combo box values back into ids through
 * each combo's bound DataSource list; SetTagTypeName and SetTagName do the reverse. Every lookup
 * therefore needs the combo's DataSource to be populated when it runs. PopulateGrid binds one rule
 * type's rules to a grid. ApplyTag runs a saved rule and reports the outcome to client script
 * through a grid JS property.
 */
using System;
using System.Collections.Generic;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxPanel;
using TALLENEX.GalveVo.Framework.ContractModel.Tagger;
using DevExpress.Web.ASPxGridView;
using TALLENEX.GalveVo.Service.Tagging;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using System.Web.UI;

namespace TALLENEX.GalveVo.UI
{
    public static class TagRulesUIHelper
    {
        /// <summary>
        /// Casts DataSource to List&lt;TagTypeSummary&gt; and returns the id of the first entry
        /// with that name. If no entry matches, Find returns null and reading TagTypeId throws.
        /// </summary>
        public static long GetTagTypeId(ASPxComboBox cmbTagTypes, string tagTypeName)
        {
            return ((List<TagTypeSummary>)cmbTagTypes.DataSource).Find(t => t.TagTypeName == tagTypeName).TagTypeId;
        }
        
        /// <summary>
        /// Same lookup as GetTagTypeId, but over tags matched by Label; it throws the same way when
        /// no label matches.
        /// </summary>
        private static long GetTagId(ASPxComboBox cmbTags, String label)
        {
            return (((List<Tag>)cmbTags.DataSource).Find(t => t.Label == label)).TagId;
        }

        public static SaveRuleRequest BuildRequest(ctlTagRule ruleControl, long tagRuleTypeId, long ruleId)
        {
            SaveRuleRequest request = new SaveRuleRequest();
            request.Rule = new TagRule();
            request.Rule.Active = ((ASPxCheckBox)ruleControl.FindControl("activeCheckBox")).Checked;
            request.Rule.EntityName = ((ASPxComboBox)ruleControl.FindControl("cmbEntities")).Value.ToString();

            // cmbTags sits inside tagPanel, so a direct FindControl on ruleControl would not find
            // it.
            ASPxComboBox cmbTags = (ASPxComboBox)ruleControl.FindControl("tagPanel").FindControl("cmbTags");
            request.Rule.RuleName = cmbTags.Text.ToString(); //used the Text - which is the label of the tag either in the combobox or if textbox used.
            request.Rule.RuleTypeId = tagRuleTypeId;
            // The combo's Value holds a tag label, which is mapped back to its TagId.
            request.Rule.TagId = GetTagId(cmbTags, cmbTags.Value.ToString());
            request.Rule.WhereClause = " " + ((ASPxMemo)ruleControl.FindControl("whereClause")).Text;
            request.Rule.RuleId = ruleId;
            return request;
        }

        public static SaveTagRequest BuildRequest(ctlTagData dataControl, long tagId)
        {
            SaveTagRequest request = new SaveTagRequest();
            request.Tag = new Tag();
            request.Tag.Label = ((ASPxTextBox)dataControl.FindControl("txtTagLabel")).Text;
            ASPxPanel tagValuePanel = (ASPxPanel)dataControl.FindControl("tagtypeAndDataPanel").FindControl("tagValuePanel");
            // The text box wins when it has text; otherwise the combo's value is used. For
            // example, text "" with combo value "A" gives "A".
            string tagData = (!String.IsNullOrEmpty(((ASPxTextBox)tagValuePanel.FindControl("tbTagData")).Text))
                      ? ((ASPxTextBox)tagValuePanel.FindControl("tbTagData")).Text : ((ASPxComboBox)tagValuePanel.FindControl("cmbTagData")).Value.ToString();
            request.Tag.TagData = tagData;
            // The cmbTagTypes value is a type name, so it is converted back to an id.
            request.Tag.TagTypeId = GetTagTypeId((ASPxComboBox)dataControl.FindControl("cmbTagTypes"), ((ASPxComboBox)dataControl.FindControl("cmbTagTypes")).Value.ToString());
            request.Tag.TagId = tagId;
            return request;
        }

        /// <summary>
        /// Selects by name rather than id because the combo's values are type names.
        /// </summary>
        public static void SetTagTypeName(ASPxComboBox cmbTagTypes, long tagTypeId)
        {
            string tagTypeName = ((List<TagTypeSummary>)cmbTagTypes.DataSource).Find(t => t.TagTypeId == tagTypeId).TagTypeName;
            cmbTagTypes.Value = tagTypeName;
        }

        public static void SetTagName(ASPxComboBox cmbTags, long tagId)
        {
            string label = ((List<Tag>)cmbTags.DataSource).Find(t => t.TagId == tagId).Label;
            cmbTags.Value = label;
        }

        public static void PopulateGrid(ASPxGridView gridView, long ruleTypeId)
        {
            TaggerRulesManager manager = new TaggerRulesManager();
            GetRulesByRuleTypeRequest req = new GetRulesByRuleTypeRequest();

            req.RuleTypeId = ruleTypeId;
            // Binding happens at once, so the grid shows whatever RulesSummary the manager returns
            // for this rule type.
            GetRulesByRuleTypeResponse resp = manager.GetRulesByRuleType(req);
            gridView.DataSource = resp.RulesSummary;

            gridView.DataBind();
        }

        /// <summary>
        /// Overwrites an existing cpTagNowFinished entry rather than adding it again, so repeated
        /// calls in one request are allowed.
        /// </summary>
        public static void SetTagNowProperty(ASPxGridView asPxGridView, string value)
        {
            if (asPxGridView.JSProperties.ContainsKey("cpTagNowFinished"))
            {
                asPxGridView.JSProperties["cpTagNowFinished"] = value;
            }
            else
            {
                asPxGridView.JSProperties.Add("cpTagNowFinished", value);
            }
        }

        /// <summary>
        /// On success the tagged record count is sent. A failed response, or any exception (which
        /// is logged first), sends "-2" instead, so the client always receives a value. The using
        /// block disposes the service client before the response is read.
        /// </summary>
        public static void ApplyTag(long savedRuleId, ASPxGridView asPxGridView)
        {
            try
            {
                //call the tagging service that executes the saved rule
                var clientWrapper = new Framework.ClientFactory.ClientFactory<ITaggerService>();
                ExecuteRuleResponse resp;
                using (ITaggerService client = clientWrapper.GetClient(""))
                {
                    ExecuteRuleRequest req = new ExecuteRuleRequest();
                    req.TagRuleId = savedRuleId;
                    resp = client.ExecuteRule(req);
                }
                if (resp.Success)
                {
                    SetTagNowProperty(asPxGridView, resp.NumberOfRecordsTagged.ToString ());
                }
                else
                {
                    SetTagNowProperty(asPxGridView, "-2");
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError("Tagging error:", ex);
                SetTagNowProperty(asPxGridView, "-2");
            }
        }

    }
}
