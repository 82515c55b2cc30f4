/*
 * Edit-form template for a tag row in an ASPxGridView: it lists tag types and, when the row has a
 * key, loads the stored tag into the form. The tag data is shown either as a free-text box or as a
 * lookup combo, depending on whether the chosen tag type has lookup items. A callback on
 * tagtypeAndDataPanel rebuilds that input when the type changes, and each input joins the edit
 * form's validation group.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxEditors;
using TALLENEX.GalveVo.Framework.ContractModel.Tagger;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.GalveVo.Service.Tagging;
using DevExpress.Web.ASPxGridView;

namespace TALLENEX.GalveVo.UI
{
    public partial class ctlTagData : System.Web.UI.UserControl
    {
        #region Public Methods

        protected void Page_Load(object sender, EventArgs e)
        {


            // Tag types are fetched only when the combo has no data source assigned yet.
            if (cmbTagTypes.DataSource == null)
            {
                cmbTagTypes.DataSource = GetTagTypes();
                cmbTagTypes.DataMember = "TagTypeId";
                cmbTagTypes.TextField = "TagTypeName";
            }

            // Editing an existing row supplies a key. The stored tag is loaded only while the
            // label box is empty, so a label already posted back is not overwritten; the key must
            // be a boxed long for the cast below.
            if (((GridViewEditFormTemplateContainer)Parent).KeyValue != null && string.IsNullOrEmpty(this.txtTagLabel.Text))
            {
                long tagId = (long)((GridViewEditFormTemplateContainer)Parent).KeyValue;
                var tagTypesManager = new TaggerTagTypesManager();
                var request = new GetTagByIdRequest();
                request.TagId = tagId;
                this.SetTag(tagTypesManager.GetTagById(request).Tag);
            }

            AddValidators(((GridViewEditFormTemplateContainer)Parent).ValidationGroup);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// The type combo is set first, then the data input is built for that type with the stored
        /// value, and the label comes last.
        /// </summary>
        private void SetTag(Tag tag)
        {
            TagRulesUIHelper.SetTagTypeName(this.cmbTagTypes, tag.TagTypeId);
            this.BuildTagData(tag.TagTypeId, tag.TagData);
            this.txtTagLabel.Text = tag.Label;
        }

        private void AddValidators(string validationGroup)
        {
            this.cmbTagTypes.ValidationSettings.ValidationGroup = validationGroup;
            this.cmbTagData.ValidationSettings.ValidationGroup = validationGroup;
            this.tbTagData.ValidationSettings.ValidationGroup = validationGroup;
        }
        private List<TagTypeSummary> GetTagTypes()
        {
            var tagTypesManager = new TaggerTagTypesManager();
            var request = new GetAllTagTypesRequest();
            // Locked tag types are included in the list as well.
            request.IncludeLocked = true;
            return tagTypesManager.GetAllTagTypes(request).TagTypes;
        }
        protected void tagtypeAndDataPanel_Callback(object sender, CallbackEventArgsBase e)
        {
            if (!string.IsNullOrEmpty(e.Parameter))
            {
                // The combo is rebound before the parameter is resolved to a type id, and the new
                // type's data input starts with no value.
                cmbTagTypes.DataBind();
                long tagTypeId = TagRulesUIHelper.GetTagTypeId(cmbTagTypes, e.Parameter);
                this.BuildTagData(tagTypeId, string.Empty);
            }
        }

        private void BuildTagData(long tagTypeId, string tagDataValue)
        {
            var tagTypesManager = new TaggerTagTypesManager();
            var request = new GetTagTypeByIdRequest();
            request.TagTypeId = tagTypeId;
            var tagType = tagTypesManager.GetTagTypeById(request);
            // A type without lookup items gets the text box holding the given value; otherwise the
            // text box is emptied and hidden and the combo is filled from the lookup items.
            if (tagType.TagTypeItem.LookUpItems.Count == 0)
            {
                //show the tag data textbox and set the tag data value
                tbTagData.Visible = true;
                tbTagData.Text = tagDataValue;

                //hide combo
                this.cmbTagData.Visible = false;
                cmbTagData.DataSource = null;
                cmbTagData.DataBind();

            }
            else
            {
                // build the tag data input combo and populate it but don't select an item
                this.tbTagData.Text = string.Empty;
                tbTagData.Visible = false;

                //show tag data combo
                this.cmbTagData.Visible = true;
                this.PopulateTagLookUp(this.cmbTagData, tagTypeId, tagDataValue);
            }
        }
        /// <summary>
        /// Fetches the tag type by id again and binds its lookup values as both member and text.
        /// The preset is applied only when non-empty, so after a type change no item is selected.
        /// </summary>
        private void PopulateTagLookUp(ASPxComboBox valueCombo, long tagtypeId, string presetValue)
        {
            var tagTypesManager = new TaggerTagTypesManager();
            var request = new GetTagTypeByIdRequest();
            request.TagTypeId = tagtypeId;
            var tagType = tagTypesManager.GetTagTypeById(request);

            valueCombo.DataSource = tagType.TagTypeItem.LookUpItems;
            valueCombo.DataMember = "LookUpValue";
            valueCombo.TextField = "LookUpValue";
            valueCombo.DataBind();
            if (!string.IsNullOrEmpty(presetValue))
            {
                valueCombo.Value = presetValue;
            }
        }

        #endregion
    }
}
