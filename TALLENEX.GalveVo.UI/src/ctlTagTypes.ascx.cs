/*
 * An ASP.NET user control that drives two DevExpress grids: one for tag types, with a nested
 * detail grid of lookup values under each tag type, and one for tags. Every insert, update and
 * delete handler sends a request to TaggerTagTypesManager and sets e.Cancel so the grid does not
 * apply the change itself. Each handler then closes the edit form and rebinds from a fresh service
 * read. Page_Load binds both grids on every request and keeps the tag type list in _tagTypes for
 * the tag grid's combo box column. Locked tag types hide the editing buttons in both the master
 * grid and the detail grid.
 */
using System;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxGridView;
using TALLENEX.GalveVo.Service.Tagging;
using TALLENEX.GalveVo.Framework.ContractModel.Tagger;
using System.Collections.Generic;

namespace TALLENEX.GalveVo.UI
{
    public partial class ctlTagTypes : BaseControl
    {
        /// <summary>
        /// Set by Page_Load on every request, postbacks included, so the tag grid handlers that run
        /// later can pass it back to PopulateTagsGrid without asking the service again.
        /// </summary>
        private List<TagTypeSummary> _tagTypes;
        protected void Page_Load(object sender, EventArgs e)
        {
            // The tag types are loaded first because PopulateTagsGrid needs them as the items of
            // its combo box column.
            _tagTypes = PopulateTagTypesGrid();
            PopulateTagsGrid(_tagTypes);
        }

        protected void TTGv_RowUpdating(object sender, DevExpress.Web.Data.ASPxDataUpdatingEventArgs e)
        {
            var manager = new TaggerTagTypesManager();
            var request = new SaveTagTypeRequest();
            request.TagTypeItem = new TagType();
            request.TagTypeItem.TagTypeName = e.NewValues["TagTypeName"].ToString();
            // A missing Locked value becomes false; a non-bool value would make the cast throw.
            request.TagTypeItem.Locked = (bool)(e.NewValues["Locked"] ?? false);
            // Copying the row key into TagTypeId is the only difference from the request built in
            // TTGv_RowInserting.
            request.TagTypeItem.TagTypeId = (long)e.Keys["TagTypeId"];
            manager.SaveTagType(request);
            // The save already went through the manager, so cancelling keeps the grid from
            // applying the new values itself; CancelEdit then closes the edit form before the
            // rebind.
            e.Cancel = true;
            TTGv.CancelEdit();
            PopulateTagTypesGrid();
        }

        protected void TTGv_RowDeleting(object sender, DevExpress.Web.Data.ASPxDataDeletingEventArgs e)
        {

            var manager = new TaggerTagTypesManager();
            var request = new DeleteTagTypeRequest();
            request.TagTypeId =(long) e.Keys["TagTypeId"];
            manager.DeleteTagType(request);
            e.Cancel = true;
            PopulateTagTypesGrid();
        }

        private List<TagTypeSummary> PopulateTagTypesGrid()
        {
            var manager = new TaggerTagTypesManager();
            var request = new GetAllTagTypesRequest();
            // Locked types are still listed, and TTGv_CommandButtonInitialize hides their edit and
            // delete buttons.
            request.IncludeLocked = true;
            var response = manager.GetAllTagTypes(request);
            TTGv.DataSource = response.TagTypes;
            TTGv.DataBind();
            return response.TagTypes;
        }

        private void PopulateTagsGrid(List<TagTypeSummary> tagTypes)
        {
            var manager = new TaggerTagTypesManager();
            var response = manager.GetAllTags();
            TGv.DataSource = response.Tags;
            // The delete and update handlers read e.Keys["TagId"], which depends on this key
            // field.
            TGv.KeyFieldName = "TagId";

            // The column is found by position, so the tag grid's fourth column (index 3) must stay
            // a GridViewDataComboBoxColumn or this cast throws; it shows TagTypeName and stores
            // TagTypeId.
            var editType = (GridViewDataComboBoxColumn)TGv.Columns[3];
            editType.PropertiesComboBox.DataSource = tagTypes;
            editType.PropertiesComboBox.TextField = "TagTypeName";
            editType.PropertiesComboBox.ValueField = "TagTypeId";
            TGv.DataBind();
        }

        protected void TTGv_RowInserting(object sender, DevExpress.Web.Data.ASPxDataInsertingEventArgs e)
        {
            var manager = new TaggerTagTypesManager();
            var request = new SaveTagTypeRequest();
            request.TagTypeItem = new TagType();
            request.TagTypeItem.TagTypeName = e.NewValues["TagTypeName"].ToString();
            request.TagTypeItem.Locked = (bool)(e.NewValues["Locked"] ?? false);
            manager.SaveTagType(request);
            e.Cancel = true;
            TTGv.CancelEdit();
            PopulateTagTypesGrid();
        }

        protected void TTGv_CommandButtonInitialize(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewCommandButtonEventArgs e)
        {
            // GetRow can return null for a visible index with no data row, and in that case no
            // buttons are hidden.
            var tagType = (TagTypeSummary)TTGv.GetRow(e.VisibleIndex);

            if (tagType != null && tagType.Locked)
            {
                if (e.ButtonType == ColumnCommandButtonType.Edit || e.ButtonType == ColumnCommandButtonType.Delete)
                {
                    e.Visible = false;
                }
            }
        }

        protected void ASPxGridView2_CommandButtonInitialize(object sender, ASPxGridViewCommandButtonEventArgs e)
        {
            // Locked comes from the tag type row that owns this detail grid; a null value would
            // make the unboxing cast throw.
            var masterGridLocked = (bool) ((ASPxGridView) sender).GetMasterRowFieldValues("Locked");

            if (masterGridLocked)
            {
                if (e.ButtonType == ColumnCommandButtonType.Edit || e.ButtonType == ColumnCommandButtonType.Delete || e.ButtonType == ColumnCommandButtonType.New)
                {
                    e.Visible = false;
                }
            }
        }

        /// <summary>
        /// Casts the argument to GridViewColumn, reads Locked from the master row of that column's
        /// grid, and returns its inverse.
        /// </summary>
        public static bool IsMasterUnlocked(object gridViewColumn)
        {
            var column = (GridViewColumn)gridViewColumn;
            var locked = (bool)column.Grid.GetMasterRowFieldValues("Locked");
            return !locked;
        }

        /// <summary>
        /// Each detail grid gets its data source just before it selects data, so it always shows
        /// its own tag type's lookups.
        /// </summary>
        protected void ASPxGridView2_BeforePerformDataSelect(object sender, EventArgs e)
        {
            var detailGrid = (ASPxGridView)sender;
            PopulateDetailGrid(detailGrid);
        }

        private static void PopulateDetailGrid(ASPxGridView detailGrid)
        {
            // The master row key is the tag type id, and GetTagTypeById returns that type together
            // with its lookup items.
            var id = (long)detailGrid.GetMasterRowKeyValue();
            var manager = new TaggerTagTypesManager();
            var request = new GetTagTypeByIdRequest();
            request.TagTypeId = id;
            var response = manager.GetTagTypeById(request);
            detailGrid.Columns[0].Visible = !response.TagTypeItem.Locked;
            // Only DataSource is set here, so the row handlers call DataBind afterwards to show
            // the change in the same callback.
            detailGrid.DataSource = response.TagTypeItem.LookUpItems;
        }

        protected void ASPxGridView2_RowDeleting(object sender, DevExpress.Web.Data.ASPxDataDeletingEventArgs e)
        {
            var manager = new TaggerTagTypesManager();
            var request = new DeleteTagLookUpRequest();
            request.TagLookUpItemId = (long)e.Keys["LookUpId"];
            manager.DeleteTagLookUp(request);
            e.Cancel = true;
            PopulateDetailGrid((ASPxGridView)sender);
            ((ASPxGridView)sender).DataBind();
        }

        protected void ASPxGridView2_RowInserting(object sender, DevExpress.Web.Data.ASPxDataInsertingEventArgs e)
        {
            var manager = new TaggerTagTypesManager();
            var request = new SaveTagLookUpRequest();
            // The new lookup is attached to the master row's tag type, and LookUpId is left unset,
            // unlike in ASPxGridView2_RowUpdating.
            request.TagTypeId = (long) ((ASPxGridView) sender).GetMasterRowKeyValue();
            request.LookUpItem = new TagLookUpItem();
            request.LookUpItem.LookUpValue = e.NewValues["LookUpValue"].ToString();
            manager.SaveTagLookUp(request);
            e.Cancel = true;
            ((ASPxGridView)sender).CancelEdit();
            PopulateDetailGrid((ASPxGridView)sender);
            ((ASPxGridView)sender).DataBind();
        }

        protected void ASPxGridView2_RowUpdating(object sender, DevExpress.Web.Data.ASPxDataUpdatingEventArgs e)
        {
            var manager = new TaggerTagTypesManager();
            var request = new SaveTagLookUpRequest();
            request.TagTypeId = (long)((ASPxGridView)sender).GetMasterRowKeyValue();
            request.LookUpItem = new TagLookUpItem();
            request.LookUpItem.LookUpValue = e.NewValues["LookUpValue"].ToString();
            request.LookUpItem.LookUpId = (long) e.Keys["LookUpId"];
            manager.SaveTagLookUp(request); 
            e.Cancel = true;
            ((ASPxGridView)sender).CancelEdit();
            PopulateDetailGrid((ASPxGridView)sender);
            ((ASPxGridView)sender).DataBind();
        }

        protected void TGv_RowDeleting(object sender, DevExpress.Web.Data.ASPxDataDeletingEventArgs e)
        {
            var manager = new TaggerTagTypesManager();
            var request = new DeleteTagRequest();
            request.TagId = (long)e.Keys["TagId"];
            manager.DeleteTag(request);
            e.Cancel = true;
            // This reuses the list loaded in Page_Load, so the combo box items stay the same.
            PopulateTagsGrid(_tagTypes);
        }
        protected void TGv_RowInserting(object sender, DevExpress.Web.Data.ASPxDataInsertingEventArgs e)
        {
            // The tag editor is the ctlTagData control in the edit form template; if it is not
            // found, `as` yields null, and that null is passed on to BuildRequest.
            var ctl = TGv.FindEditFormTemplateControl("ctlTagDataControl") as ctlTagData;
            var manager = new TaggerTagTypesManager();
            // 0L is passed as the tag id for a new tag, while TGv_RowUpdating passes the row's
            // key.
            manager.SaveTag(TagRulesUIHelper.BuildRequest(ctl, 0L));
            e.Cancel = true;
            TGv.CancelEdit();
            PopulateTagsGrid(_tagTypes);
        }

        protected void TGv_RowUpdating(object sender, DevExpress.Web.Data.ASPxDataUpdatingEventArgs e)
        {
            var ctl = TGv.FindEditFormTemplateControl("ctlTagDataControl") as ctlTagData;
            var manager = new TaggerTagTypesManager();
            manager.SaveTag(TagRulesUIHelper.BuildRequest(ctl,(long)e.Keys["TagId"]));
            e.Cancel = true;
            TGv.CancelEdit();
            PopulateTagsGrid(_tagTypes);
        }
    }
}
