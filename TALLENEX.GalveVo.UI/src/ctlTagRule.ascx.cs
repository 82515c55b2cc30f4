/*
 * Edits one tag rule inside a grid's edit form template: the entity, the tag, the active flag and
 * a where clause. Page_Load fills the entity and tag lists and loads the stored rule when the grid
 * row has a key. It then joins the editors to the grid's validation group and wires the buttons to
 * client-side grid calls. Two callback panels refresh parts of the form. One shows a preview of
 * the rows the where clause matches, or a validation message. The other reloads the unused tags
 * for the chosen entity.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using TALLENEX.GalveVo.Framework.ClientFactory;
using TALLENEX.GalveVo.Service.DataRequest;
using TALLENEX.GalveVo.Service.ExceptionManager;
using TALLENEX.GalveVo.Service.Tagging;
using DevExpress.Web.ASPxCallbackPanel;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.Data;
using DevExpress.Web.ASPxClasses;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Utilities.Lookups;
using System.Data;
using TALLENEX.GalveVo.Framework.ContractModel.Tagger;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Framework.Metadata.Service;


namespace TALLENEX.GalveVo.UI
{
    public partial class ctlTagRule : System.Web.UI.UserControl
    {
        /// <summary>
        /// Set by the hosting grid's control; it picks which entities the entity list offers.
        /// </summary>
        public long CurrentRuleTypeId { get; set; }
        /// <summary>
        /// Client-side name of the hosting grid, spliced into the button scripts, so it must match
        /// the grid's client instance name.
        /// </summary>
        public string GridClientName { get; set; }

        /// <summary>
        /// Copies a stored rule into the editors. The tag list is rebound to the tags the manager
        /// reports as not used for the rule's entity, with the rule's id passed along, before the
        /// current tag is selected.
        /// </summary>
        private void SetTag(TagRule tagRule)
        {
            activeCheckBox.Checked = tagRule.Active;
            cmbEntities.Value = tagRule.EntityName; 
            cmbTags.DataSource = GetNotUsedTags(tagRule.EntityName, tagRule.RuleId);
            cmbTags.DataMember = "TagId";
            cmbTags.TextField = "Label";
            cmbTags.DataBind();
            TagRulesUIHelper.SetTagName(cmbTags, tagRule.TagId);
            whereClause.Text = tagRule.WhereClause;
        }


        protected void Page_Load(object sender, EventArgs e)
        {
            // Lists are filled only when they are still unbound, so a source already assigned
            // earlier in the request is not replaced.
            if (cmbEntities.DataSource == null)
            {
               cmbEntities.DataSource = GetEntityList(CurrentRuleTypeId);
            }

            if (cmbTags.DataSource == null)
            {
                cmbTags.DataSource = GetTags();
                cmbTags.DataMember = "TagId";
                cmbTags.TextField = "Label";

            }

            // Parent must be the grid's edit form container, or the cast throws. A non-null key
            // means an existing row is being edited. An empty entity value means the form has not
            // been loaded yet, so a later postback does not overwrite what the user has entered.
            if (((GridViewEditFormTemplateContainer)Parent).KeyValue != null && cmbEntities.Value == null)
            {
                long ruleId = (long)((GridViewEditFormTemplateContainer)Parent).KeyValue;
                TaggerRulesManager manager = new TaggerRulesManager();  
                var request = new TALLENEX.GalveVo.Framework.ContractModel.Tagger.GetRuleByIdRequest();
                request.RuleId = ruleId;

                SetTag(manager.GetRuleById(request).Rule);
            }

            // Joins the editors to the grid's validation group, so the grid validates them when it
            // saves.
            AddValidators(((GridViewEditFormTemplateContainer)Parent).ValidationGroup);


            // Update and Cancel drive the grid's own edit commands on the client, which reach the
            // hosting control's row handlers.
            btnUpdate.ClientSideEvents.Click = "function(s, e) {" + GridClientName + ".UpdateEdit();}";
            btnCancel.ClientSideEvents.Click = "function(s, e) {" + GridClientName + ".CancelEdit();}";
            // Sends "runtag" as the callback parameter, which the hosting control checks for
            // before it applies the tags.
            btnTag.ClientSideEvents.Click = "function(s, e) {" + GridClientName + ".PerformCallback('runtag');  }";
        }


        private void AddValidators(string validationGroup)
        {
            cmbEntities.ValidationSettings.ValidationGroup = validationGroup;
            whereClause.ValidationSettings.ValidationGroup = validationGroup;
            cmbTags.ValidationSettings.ValidationGroup = validationGroup;
        }

        private List<TALLENEX.GalveVo.Framework.ContractModel.Tagger.Tag> GetTags()
        {
            TaggerTagTypesManager manager = new TaggerTagTypesManager();
            var response = manager.GetAllTags();
            return response.Tags;
        }


        private List<string> GetEntityList(long ruleTypeId)
        {
            MetadataService serviceMetadata = new MetadataService();
            GetEntitiesByTagRuleTypeRequest request = new GetEntitiesByTagRuleTypeRequest();
            request.TagRuleTypeId = ruleTypeId;

            GetEntitiesByTagRuleTypeResponse response = serviceMetadata.GetEntitiesByTagRuleType(request);
            return response.EntityNames;
        }

        /// <summary>
        /// Asks the tagger service to run the where clause against the selected entity. The result
        /// is capped at 10 rows and 5 columns, and the first returned table is bound with columns
        /// generated from its schema. The using block disposes the service client even if the call
        /// throws.
        /// </summary>
        private void PopulatePreviewGrid()
        {
            ClientFactory<ITaggerService> factory = new ClientFactory<TALLENEX.GalveVo.Framework.ContractModel.Tagger.ITaggerService>();
            using (ITaggerService _client = factory.GetClient())
            {
                ValidateWhereClauseRequest request = new ValidateWhereClauseRequest();
                request.EntityName = cmbEntities.Text;
                request.ReturnTopRecords = 10;
                request.MaxColumnsReturned = 5;
                request.WhereClause = whereClause.Text;
                ValidateWhereClauseResponse response = _client.ValidateWhereClause(request);


                previewGrid.Visible = true;
                previewGrid.DataSource = response.Data.Tables[0];
                previewGrid.AutoGenerateColumns = true;


                previewGrid.DataBind();
            }
        }

        protected void previewGridPanel_Callback(object sender, CallbackEventArgsBase e)
        {
            // "Hide" empties and hides the preview; any other parameter runs the preview.
            if (e.Parameter == "Hide")
            {
                previewGrid.Visible = false;
                previewGrid.DataSource = null;
                previewGrid.DataBind();
                return;
            }

            // If the preview succeeds, any earlier validation message is hidden.
            try
            {
                PopulatePreviewGrid();
                lblValidation.Visible = false;
            }
            catch (WhereClauseInvalidException exc)
            {
                lblValidation.Visible = true;
                lblValidation.Text = "Incorrect syntax in the where clause.";
            }
            catch (Exception exc)
            {
                lblValidation.Visible = true;
                // Only database messages about an unknown column are shown word for word, for
                // example "Invalid column name 'X'."; every other failure gets the generic syntax
                // message.
                if (exc.Message.IndexOf("Invalid column name") != -1)
                {
                    lblValidation.Text = exc.Message;
                }
                else
                {
                    lblValidation.Text = "Incorrect syntax in the where clause.";
                }
            }

        }

        /// <summary>
        /// Tags the manager reports as not used for this entity and rule id; a new rule passes 0.
        /// </summary>
        private List<TALLENEX.GalveVo.Framework.ContractModel.Tagger.Tag> GetNotUsedTags(string entity, long tagRuleId)
        {
            TaggerRulesManager manager = new TaggerRulesManager();
            var request = new ListNotUsedTagsRequest();
            request.EntityName = entity;
            request.RuleId = tagRuleId;

            var response = manager.ListNotUsedTags(request);

            return response.Tags;
        }

        protected void tagPanel_Callback(object sender, CallbackEventArgsBase e)
        {
            // The parameter carries the chosen entity name; an empty parameter leaves the tag list
            // as it is.
            if (!string.IsNullOrEmpty(e.Parameter))
            {
                // A null key means a new row, which maps to rule id 0.
                long ruleId = ((GridViewEditFormTemplateContainer)Parent).KeyValue == null ? 0 : (long)((GridViewEditFormTemplateContainer)Parent).KeyValue;
                cmbTags.DataSource = GetNotUsedTags(e.Parameter, ruleId);
                cmbTags.DataMember = "TagId";
                cmbTags.TextField = "Label";
                cmbTags.DataBind();
            }


        }
    }
}
