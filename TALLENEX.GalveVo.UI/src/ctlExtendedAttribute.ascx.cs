/*
 * Lets a user pick a schema, then an entity, then an attribute group from cascading combos, and
 * lists that group's attributes in an ASPxGridView whose edit form inserts and updates attributes
 * through MetadataHelper. Each list is cached in Session as a DataTable under SchemaList,
 * EntityList, AttributeGroupList and Attributes, and a null key is what makes a loader fetch
 * again, so the refresh callbacks and grid edits clear the matching key before reloading. Schema,
 * entity and group objects are looked up in SessionCommon.DdlManagerInstance by the Int64 combo
 * values and turned into tables with CollectionHelper.ConvertTo. Each LoadAndBind method returns
 * early while a level above it has no value, so a deeper level is only ever loaded for a complete
 * selection. Smaller callbacks fill a reference attribute combo and an attribute preview panel.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxEditors;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Utilities;
using TALLENEX.GalveVo.UI;
using DevExpress.Web.Data;
using DevExpress.Web.ASPxTabControl;
using DevExpress.Web.ASPxRoundPanel;
using DevExpress.Web.ASPxPopupControl;
using DevExpress.Web.ASPxCallbackPanel;
using DevExpress.Web.ASPxPanel;
using System.Collections.Generic;
using TALLENEX.GalveVo.Service.Tagging;
using Attribute = TALLENEX.TM.Framework.DDL.Attribute;
using AttributeCollection = TALLENEX.TM.Framework.DDL.AttributeCollection;

namespace TALLENEX.GalveVo.UI
{
    public class ctlExtendedAttribute : BaseControl
    {
        protected ASPxRoundPanel AttributeGridViewRoundPanel;
        protected ASPxGridView AttributeGridView;
        protected SqlDataSource AttributeDataSource;
        protected SqlDataSource EntityDataSource;
        protected SqlDataSource ReferenceAttributeDataSource;
        protected SqlDataSource DataTypeDataSource;
        protected SqlDataSource ReferenceTypeDataSource;
        protected ASPxPopupControl AttributePreviewPopupControl;
        protected PopupControlContentControl PopupControlContentControl1;
        protected ASPxCallbackPanel AttributePreviewCallbackPanel;
        protected PanelContent PanelContent1;
        protected ASPxLabel IDLabel;
        protected ASPxLabel NameLabel;
        protected ASPxLabel TypeLabel;

        /// <summary>
        /// Read once when the control instance is constructed, that is, on every request.
        /// </summary>
        private readonly string ConnectionString = DDLService.GetDefaultConnectionString();

        #region event handlers

        /// <summary>
        /// Runs before the page's load handling; whether the cached lists survive this request
        /// depends on which tab the page last loaded.
        /// </summary>
        public override void InitControl()
        {
            base.InitControl();

            // Returning to this control's tab (its callbacks too) keeps the cached selections and
            // lists; any other tab clears them so the control starts empty.
            if (((pagACInvest)Page).LastLoadedTabControl == ((pagACInvest)Page).CurrentLoadedTabControl)
                return;

            // SchemaList and reference_entity_name are not cleared here, so the schema list stays
            // cached for the rest of the session across tab switches.
            Session["extension"] = null;
            Session["entity_id"] = null;
            Session["EntityList"] = null;
            Session["AttributeGroupList"] = null;
            Session["Attributes"] = null;

        }

        /// <summary>
        /// Runs on every request, callbacks included, so the schema combo always has its items
        /// before any callback handler reads its Value.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            LoadAndBindSchemas();

            // Rebinding from the cache keeps the grid's rows available to paging, editing and the
            // preview callback without querying the manager again; after a tab switch the key is
            // null and the grid stays empty.
            if (Session["Attributes"] != null)
            {
                AttributeGridView.DataSource = (DataTable)Session["Attributes"];
                AttributeGridView.DataBind();
            }


        }

        /// <summary>
        /// Binds the top combo of the cascade and blanks the text of both lower combos, so a schema
        /// rebind shows the lower levels as unselected.
        /// </summary>
        protected void LoadAndBindSchemas()
        {
            ASPxComboBox schemaCombo = (ASPxComboBox)AttributeGridViewRoundPanel.FindControl("SchemaCombo");

            if (schemaCombo != null)
            {
                ASPxComboBox entityCombo = (ASPxComboBox)AttributeGridViewRoundPanel.FindControl("cbkEntityRefresh").FindControl("EntityCombo");
                entityCombo.Text = "";
                ASPxComboBox attrGroupCombo = (ASPxComboBox)AttributeGridViewRoundPanel.FindControl("cbkAttrGroupRefresh").FindControl("AttrGroupCombo");
                attrGroupCombo.Text = "";

                // Filled only when empty; no handler in this control clears it, so schema changes
                // made elsewhere are not seen until the session key is reset.
                if (Session["SchemaList"] == null)
                    Session["SchemaList"] = MetadataHelper.GetMetaDataSchemas();

                schemaCombo.DataSource = (DataTable)Session["SchemaList"];
                schemaCombo.ValueField = "SchemaId";
                schemaCombo.TextField = "SchemaName";
                // ValueType Int64 makes Value come back as a long, which the loaders pass to
                // Convert.ToInt64 when looking schemas up.
                schemaCombo.ValueType = typeof(Int64);
                schemaCombo.DataBind();
            }
        }

        /// <summary>
        /// Fired when the client asks for the entity list again, typically after the schema
        /// changes; clearing the cache first makes LoadAndBindEntities rebuild it for the currently
        /// selected schema.
        /// </summary>
        protected void cbkEntityRefresh_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            Session["EntityList"] = null;
            LoadAndBindEntities();
        }

        /// <summary>
        /// Needs a selected schema; with none it leaves the entity combo without a fresh data
        /// source and returns.
        /// </summary>
        protected void LoadAndBindEntities()
        {
            ASPxComboBox entityCombo = (ASPxComboBox)AttributeGridViewRoundPanel.FindControl("cbkEntityRefresh").FindControl("EntityCombo");

            if (entityCombo != null)
            {
                ASPxComboBox schemaCombo = (ASPxComboBox)AttributeGridViewRoundPanel.FindControl("SchemaCombo");

                if (schemaCombo.Value == null)
                    return;

                ASPxComboBox attrGroupCombo = (ASPxComboBox)AttributeGridViewRoundPanel.FindControl("cbkAttrGroupRefresh").FindControl("AttrGroupCombo");
                // A new entity list invalidates the shown group, so its text is blanked the same
                // way LoadAndBindSchemas blanks the entity text.
                attrGroupCombo.Text = "";

                if (Session["EntityList"] == null)
                {
                    new LDM();

                    // GetByID takes the combo value converted to Int64, e.g. a selected value of 3
                    // looks up the schema with ID 3 in the session's DDL manager.
                    Schema Schema = SessionCommon.DdlManagerInstance.Schemas.GetByID(Convert.ToInt64(schemaCombo.Value));
                    EntityCollection Entites = Schema.Entities;

                    List<Entity> oList = Entites.ToList<Entity>();

                    // Entities are converted to a DataTable so the combo can bind to the EntityID
                    // and EntityLabel columns below.
                    Session["EntityList"] = CollectionHelper.ConvertTo<Entity>(oList);
                }

                entityCombo.DataSource = (DataTable)Session["EntityList"];
                entityCombo.ValueField = "EntityID";
                entityCombo.TextField = "EntityLabel";
                entityCombo.ValueType = typeof(Int64);
                entityCombo.DataBind();
            }
        }

        /// <summary>
        /// Same pattern as the entity refresh: dropping AttributeGroupList forces
        /// LoadAndBindAttributeGroups to rebuild it for the current schema and entity.
        /// </summary>
        protected void cbkAttrGroupRefresh_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            Session["AttributeGroupList"] = null;
            LoadAndBindAttributeGroups();
        }

        /// <summary>
        /// Needs both a schema and an entity value; if either is null it returns before touching
        /// the group combo's data.
        /// </summary>
        protected void LoadAndBindAttributeGroups()
        {
            ASPxComboBox attrGroupCombo = (ASPxComboBox)AttributeGridViewRoundPanel.FindControl("cbkAttrGroupRefresh").FindControl("AttrGroupCombo");

            if (attrGroupCombo != null)
            {
                ASPxComboBox schemaCombo = (ASPxComboBox)AttributeGridViewRoundPanel.FindControl("SchemaCombo");

                if (schemaCombo.Value == null)
                    return;

                ASPxComboBox entityCombo = (ASPxComboBox)AttributeGridViewRoundPanel.FindControl("cbkEntityRefresh").FindControl("EntityCombo");

                if (entityCombo.Value == null)
                    return;

                if (Session["AttributeGroupList"] == null)
                {
                    new LDM();
                   
                    // just to be sure we load everything (long story), better safe than sorry...
                    LoadAndBindSchemas();
                    // These rebinds also blank the entity and group combo text before the lookups
                    // below read the combo values.
                    LoadAndBindEntities();

                    Schema Schema = SessionCommon.DdlManagerInstance.Schemas.GetByID(Convert.ToInt64(schemaCombo.Value));
                    // The entity is found inside the selected schema's own collection, so the
                    // entity ID must belong to that schema.
                    Entity Entity = Schema.Entities.GetByID( Convert.ToInt64(entityCombo.Value));
                    AttributeGroupCollection AttrGroups = Entity.AttributeGroups;

                    List<AttributeGroup> oList = AttrGroups.ToList<AttributeGroup>();

                    // Stored as a DataTable with AttributeGroupID and AttributeGroupLabel columns,
                    // which the binding below uses as value and text.
                    Session["AttributeGroupList"] = CollectionHelper.ConvertTo<AttributeGroup>(oList);
                }

                attrGroupCombo.DataSource = (DataTable)Session["AttributeGroupList"];
                attrGroupCombo.ValueField = "AttributeGroupID";
                attrGroupCombo.TextField = "AttributeGroupLabel";
                attrGroupCombo.ValueType = typeof(Int64);
                attrGroupCombo.DataBind();
            }
        }

        /// <summary>
        /// The whole callback parameter is passed on as the attribute group ID; the client sends
        /// either a group ID such as "42" or an empty string, which makes LoadAndBindAttributes
        /// fall back to the group combo's value.
        /// </summary>
        protected void AttributeGridView_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {

            string[] eparam = e.Parameters.Split('=');

            // Clearing the cache is what makes a new group selection show its own attributes
            // instead of the previous group's rows.
            Session["Attributes"] = null;
            LoadAndBindAttributes(e.Parameters);
        }

        /// <summary>
        /// Takes the group ID as a string because it comes straight from a callback parameter; an
        /// empty string means use the combo value.
        /// </summary>
        protected void LoadAndBindAttributes(string selAttributeGroup)
        {
            ASPxGridView AttributeGridView = AttributeGridViewRoundPanel.FindControl("AttributeGridView") as ASPxGridView;

            if (AttributeGridView == null)
                return;

            // Rebinds the whole cascade first so the three combos have their items and their
            // current Values can be read below.
            LoadAndBindSchemas();
            LoadAndBindEntities();
            LoadAndBindAttributeGroups();

            ASPxComboBox schemaCombo = (ASPxComboBox)AttributeGridViewRoundPanel.FindControl("SchemaCombo");

            if (schemaCombo.Value == null)
                return;

            ASPxComboBox entityCombo = (ASPxComboBox)AttributeGridViewRoundPanel.FindControl("cbkEntityRefresh").FindControl("EntityCombo");

            if (entityCombo.Value == null)
                return;

            ASPxComboBox attrGroupCombo = (ASPxComboBox)AttributeGridViewRoundPanel.FindControl("cbkAttrGroupRefresh").FindControl("AttrGroupCombo");

            if (attrGroupCombo.Value == null)
                return;

            // Example: a callback with an empty parameter and the group combo set to 7 loads group
            // 7; a callback with "12" loads group 12 even if the combo still shows 7.
            if (selAttributeGroup == "")
                selAttributeGroup = attrGroupCombo.Value.ToString();

            // Repeats the group combo's field settings and rebinds it from the data source set in
            // LoadAndBindAttributeGroups.
            attrGroupCombo.ValueField = "AttributeGroupID";
            attrGroupCombo.TextField = "AttributeGroupLabel";
            attrGroupCombo.ValueType = typeof(Int64);
            attrGroupCombo.DataBind();

            new LDM();

            if (Session["Attributes"] == null)
            {
                Schema Schema = SessionCommon.DdlManagerInstance.Schemas.GetByID(Convert.ToInt64(schemaCombo.Value));
                Entity Entity = Schema.Entities.GetByID(Convert.ToInt64(entityCombo.Value));
                // Convert.ToInt64 throws on a non-numeric parameter, so the callback text must be
                // a plain group ID or empty.
                AttributeGroup AttrGroup = Entity.AttributeGroups.GetByID(Convert.ToInt64(selAttributeGroup));


                AttributeCollection AttributesColl = AttrGroup.Attributes;

                List<Attribute> oList1 = AttributesColl.ToList<Attribute>();
                CollectionHelper.ConvertTo<Attribute>(oList1);


                // The converted table is what the grid's columns AttributeID, AttributeLabel and
                // AttributeName are read from in the preview callback.
                Session["Attributes"] = CollectionHelper.ConvertTo<Attribute>(oList1);
            }

            // The grid is bound from the cache whether it was just filled or already held rows
            // from an earlier request.
            AttributeGridView.DataSource = (DataTable)Session["Attributes"];
            AttributeGridView.DataBind();
        }

        protected void AttributeGridView_CommandButtonInitialize(object sender, ASPxGridViewCommandButtonEventArgs e)
        {

        }

        /// <summary>
        /// Binds the grid again when a new row starts, so the edit form opens with the grid's data
        /// in place.
        /// </summary>
        protected void AttributeGridView_InitNewRow(object sender, ASPxDataInitNewRowEventArgs e)
        {
            ((ASPxGridView)sender).DataBind();
        }

        /// <summary>
        /// Only the column named DataType gets its editor combo filled; each call fetches the type
        /// list from MetadataHelper again.
        /// </summary>
        protected void AttributeGridView_CellEditorInitialize(object sender, ASPxGridViewEditorEventArgs e)
        {
            if (e.Column.Name == "DataType")
            {
                ASPxComboBox combobox = (ASPxComboBox)e.Editor;

                combobox.DataSource = MetadataHelper.GetMetaDataTypes();

                combobox.TextField = "DataTypeName";
                combobox.ValueField = "DataTypeID";
                combobox.ValueType = typeof(Int64);

                combobox.DataBind();
            }

        }

        /// <summary>
        /// Sets the DataType column's combo items, text and value fields as each row is created, so
        /// the column can show a type name for a stored DataTypeID.
        /// </summary>
        protected void AttributeGridView_HtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e)
        {

            GridViewDataComboBoxColumn column = (sender as ASPxGridView).Columns["DataType"] as GridViewDataComboBoxColumn;

            if (column != null)
            {
                column.PropertiesComboBox.DataSource = MetadataHelper.GetMetaDataTypes();

                column.PropertiesComboBox.TextField = "DataTypeName";
                column.PropertiesComboBox.ValueField = "DataTypeID";
                column.PropertiesComboBox.ValueType = typeof(Int64);
            }
        }

        /// <summary>
        /// Prepares the custom edit form template rdpEditDetails: the data type combo always gets
        /// its items, and for an existing row the fields are prefilled from the stored attribute.
        /// </summary>
        protected void AttributeGridView_HtmlEditFormCreated(object sender, ASPxGridViewEditFormEventArgs e)
        {
            try
            {
                ASPxComboBox cbDataTypes = (ASPxComboBox)AttributeGridView.FindEditFormTemplateControl("rdpEditDetails").FindControl("cboDataTypes");

                cbDataTypes.DataSource = MetadataHelper.GetMetaDataTypes();

                cbDataTypes.TextField = "DataTypeName";
                cbDataTypes.ValueField = "DataTypeID";
                cbDataTypes.ValueType = typeof(Int64);

                cbDataTypes.DataBind();

                // EditingRowVisibleIndex is below zero while a new row is being added, so a new
                // row gets only the type list and no prefilled values.
                int index = ((ASPxGridView)sender).EditingRowVisibleIndex;
                if (index < 0) return; //Excluding the New page mode

                // The unboxing cast requires the AttributeID cell to hold a long; any other stored
                // type throws and ends up in the catch below.
                long attributeid = (long)((ASPxGridView)sender).GetRowValues(index, "AttributeID");
                Attribute attribute = SessionCommon.DdlManagerInstance.Get<Attribute>(attributeid);

                ASPxTextBox txtName = (ASPxTextBox)((ASPxGridView)sender).FindEditFormTemplateControl("rdpEditDetails").FindControl("txtAttributeName");

                //if not a postback
                if (Request.Params[txtName.UniqueID] == null)
                {
                    txtName.Text = attribute.Name.ToString();
                    ASPxTextBox txtLabel = (ASPxTextBox)((ASPxGridView)sender).FindEditFormTemplateControl("rdpEditDetails").FindControl("txtAttributeLabel");
                    txtLabel.Text = attribute.AttributeLabel.ToString();
                    // Selects the type by its display name rather than by ID.
                    cbDataTypes.Text = attribute.DataType.DataTypeName;
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Reads the new attribute's values from the edit form template and inserts it under the
        /// selected schema and attribute group.
        /// </summary>
        protected void AttributeGridView_RowInserted(object sender, ASPxDataInsertedEventArgs e)
        {
            ASPxGridView AttributeGridView = (ASPxGridView)AttributeGridViewRoundPanel.FindControl("AttributeGridView");

            Dictionary<string, object> oVal = new Dictionary<string, object>();

            ASPxTextBox txtName = (ASPxTextBox)AttributeGridView.FindEditFormTemplateControl("rdpEditDetails").FindControl("txtAttributeName");
            oVal.Add("AttributeName", txtName.Text);

            ASPxTextBox txtLabel = (ASPxTextBox)AttributeGridView.FindEditFormTemplateControl("rdpEditDetails").FindControl("txtAttributeLabel");
            oVal.Add("AttributeLabel", txtLabel.Text);

            ASPxComboBox cbDataTypes = (ASPxComboBox)AttributeGridView.FindEditFormTemplateControl("rdpEditDetails").FindControl("cboDataTypes");

            // The type combo is given its items and rebound before Value is read, so the posted
            // selection is read against the list of data types.
            cbDataTypes.DataSource = MetadataHelper.GetMetaDataTypes();

            cbDataTypes.TextField = "DataTypeName";
            cbDataTypes.ValueField = "DataTypeID";
            cbDataTypes.ValueType = typeof(Int64);

            cbDataTypes.DataBind();

            // The dictionary keys AttributeName, AttributeLabel and DataType are the names passed
            // on to MetadataHelper.InsertAttribute.
            oVal.Add("DataType", cbDataTypes.Value);


            // Rebinds the cascade so the schema and group IDs below come from the current combo
            // state.
            LoadAndBindSchemas();
            LoadAndBindEntities();
            LoadAndBindAttributeGroups();

            ASPxComboBox schemaCombo = (ASPxComboBox)AttributeGridViewRoundPanel.FindControl("SchemaCombo");

            // If any level of the cascade has no value the method returns before inserting and
            // before marking the exception handled.
            if (schemaCombo.Value == null)
                return;

            ASPxComboBox entityCombo = (ASPxComboBox)AttributeGridViewRoundPanel.FindControl("cbkEntityRefresh").FindControl("EntityCombo");

            if (entityCombo.Value == null)
                return;

            ASPxComboBox attrGroupCombo = (ASPxComboBox)AttributeGridViewRoundPanel.FindControl("cbkAttrGroupRefresh").FindControl("AttrGroupCombo");

            if (attrGroupCombo.Value == null)
                return;

            // Only the schema ID and group ID are passed; the entity is not part of the insert
            // call, so the group ID identifies where the attribute goes.
            MetadataHelper.InsertAttribute(
              Convert.ToInt64(schemaCombo.Value.ToString()),
              Convert.ToInt64(attrGroupCombo.Value.ToString()),
              oVal);

            //empty this to force the DataBind();
            Session["Attributes"] = null;

            // An empty group argument reloads the attributes of the group selected in the combo,
            // which now include the inserted row.
            LoadAndBindAttributes("");

            // Tells the grid the insert exception was handled so it is not raised again.
            e.ExceptionHandled = true;
        }

        /// <summary>
        /// Saves edits to an existing attribute; the same three fields as the insert are read from
        /// rdpEditDetails, plus the row key.
        /// </summary>
        protected void AttributeGridView_RowUpdated(object sender, ASPxDataUpdatedEventArgs e)
        {

            ASPxGridView AttributeGridView = (ASPxGridView)AttributeGridViewRoundPanel.FindControl("AttributeGridView");

            Dictionary<string, object> oVal = new Dictionary<string, object>();

            ASPxTextBox txtName = (ASPxTextBox)AttributeGridView.FindEditFormTemplateControl("rdpEditDetails").FindControl("txtAttributeName");
            oVal.Add("AttributeName", txtName.Text);

            ASPxTextBox txtLabel = (ASPxTextBox)AttributeGridView.FindEditFormTemplateControl("rdpEditDetails").FindControl("txtAttributeLabel");
            oVal.Add("AttributeLabel", txtLabel.Text);

            ASPxComboBox cbDataTypes = (ASPxComboBox)AttributeGridView.FindEditFormTemplateControl("rdpEditDetails").FindControl("cboDataTypes");

            cbDataTypes.DataSource = MetadataHelper.GetMetaDataTypes();

            cbDataTypes.TextField = "DataTypeName";
            cbDataTypes.ValueField = "DataTypeID";
            cbDataTypes.ValueType = typeof(Int64);

            cbDataTypes.DataBind();

            oVal.Add("DataType", cbDataTypes.Value);

            // The first grid key is taken as the attribute ID and passed as a string under
            // AttributeId; this handler does not need a schema, entity or group selection.
            oVal.Add("AttributeId", e.Keys[0].ToString());

            MetadataHelper.UpdateAttribute(oVal);

            //empty this to force the DataBind();
            Session["Attributes"] = null;

            // Reloads from the manager so the grid shows the updated values, using the group
            // combo's current value.
            LoadAndBindAttributes("");

            e.ExceptionHandled = true;
        }

        /// <summary>
        /// Reads the notes memo on the third tab (index 2) of AttributePageControl in the edit
        /// form; the tab order of that template must stay as is for this lookup to work.
        /// </summary>
        protected string Notes
        {
            get
            {
                ASPxGridView AttributeGridView = AttributeGridViewRoundPanel.FindControl("AttributeGridView") as ASPxGridView;

                ASPxPageControl pageControl = AttributeGridView.FindEditFormTemplateControl("AttributePageControl") as ASPxPageControl;
                ASPxMemo comboBox = pageControl.TabPages[2].FindControl("NotesMemo") as ASPxMemo;
                return comboBox.Text;
            }
        }

        /// <summary>
        /// Reads the selected reference type from the second tab (index 1); returns null when
        /// nothing is selected rather than an empty string.
        /// </summary>
        protected string ReferenceTypeName
        {
            get
            {
                ASPxGridView AttributeGridView = AttributeGridViewRoundPanel.FindControl("AttributeGridView") as ASPxGridView;

                ASPxPageControl pageControl = AttributeGridView.FindEditFormTemplateControl("AttributePageControl") as ASPxPageControl;
                ASPxComboBox comboBox = pageControl.TabPages[1].FindControl("ReferenceTypeCombo") as ASPxComboBox;
                if (comboBox.SelectedItem == null)
                    return null;

                return comboBox.SelectedItem.ToString();
            }
        }

        /// <summary>
        /// Returns the selected reference attribute's value as Int64 from the second tab, or null
        /// when no item is selected.
        /// </summary>
        protected Int64? ReferenceAttributeID
        {
            get
            {
                ASPxGridView AttributeGridView = (ASPxGridView)AttributeGridViewRoundPanel.FindControl("AttributeGridView");

                ASPxPageControl pageControl = AttributeGridView.FindEditFormTemplateControl("AttributePageControl") as ASPxPageControl;
                ASPxComboBox comboBox = pageControl.TabPages[1].FindControl("ReferenceAttributeCombo") as ASPxComboBox;

                if (comboBox.SelectedItem == null)
                    return (null);

                return Convert.ToInt64(comboBox.SelectedItem.Value);
            }
        }

        /// <summary>
        /// The first tab (index 0) holds the name, type, required and extension editors read by
        /// this and the next three properties.
        /// </summary>
        protected string Name
        {
            get
            {
                ASPxGridView AttributeGridView = AttributeGridViewRoundPanel.FindControl("AttributeGridView") as ASPxGridView;

                ASPxPageControl pageControl = AttributeGridView.FindEditFormTemplateControl("AttributePageControl") as ASPxPageControl;
                ASPxTextBox textBox = pageControl.TabPages[0].FindControl("NameTextBox") as ASPxTextBox;
                return textBox.Text;
            }
        }

        /// <summary>
        /// Returns the type combo's text, that is, the displayed type name, not its value.
        /// </summary>
        protected string DataType
        {
            get
            {
                ASPxGridView AttributeGridView = AttributeGridViewRoundPanel.FindControl("AttributeGridView") as ASPxGridView;

                ASPxPageControl pageControl = AttributeGridView.FindEditFormTemplateControl("AttributePageControl") as ASPxPageControl;
                ASPxComboBox comboBox = pageControl.TabPages[0].FindControl("TypeCombo") as ASPxComboBox;
                return comboBox.Text;
            }
        }

        protected bool Required
        {
            get
            {
                ASPxGridView AttributeGridView = AttributeGridViewRoundPanel.FindControl("AttributeGridView") as ASPxGridView;

                ASPxPageControl pageControl = AttributeGridView.FindEditFormTemplateControl("AttributePageControl") as ASPxPageControl;
                ASPxCheckBox comboBox = pageControl.TabPages[0].FindControl("RequiredCheckBox") as ASPxCheckBox;
                return comboBox.Checked;
            }
        }

        protected bool Extension
        {
            get
            {
                ASPxGridView AttributeGridView = AttributeGridViewRoundPanel.FindControl("AttributeGridView") as ASPxGridView;

                ASPxPageControl pageControl = AttributeGridView.FindEditFormTemplateControl("AttributePageControl") as ASPxPageControl;
                ASPxCheckBox comboBox = pageControl.TabPages[0].FindControl("ExtensionCheckBox") as ASPxCheckBox;
                return comboBox.Checked;
            }
        }

        /// <summary>
        /// Records the entity name in Session under reference_entity_name before rebinding the
        /// reference attribute combo's items, so anything read during that binding sees the newly
        /// chosen entity.
        /// </summary>
        private void LoadReferenceAttributeCombo(String entityName)
        {
            ASPxGridView AttributeGridView = AttributeGridViewRoundPanel.FindControl("AttributeGridView") as ASPxGridView;

            Session["reference_entity_name"] = entityName;

            ASPxPageControl pageControl =
              (ASPxPageControl)AttributeGridView.FindEditFormTemplateControl("AttributePageControl");
            ASPxComboBox comboBox = pageControl.TabPages[1].FindControl("ReferenceAttributeCombo") as ASPxComboBox;
            comboBox.DataBindItems();
        }

        protected void AttributeGridView_HtmlDataCellPrepared(object sender, ASPxGridViewTableDataCellEventArgs e)
        {
            ASPxGridView AttributeGridView = AttributeGridViewRoundPanel.FindControl("AttributeGridView") as ASPxGridView;

            System.Data.DataRow row = AttributeGridView.GetDataRow(e.VisibleIndex);
        }

        /// <summary>
        /// Expects a parameter of the form "EntityName=Orders"; splitting on '=' gives the key and
        /// the name, and any other key is ignored.
        /// </summary>
        protected void ReferenceAttributeCombo_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            string[] eparam = e.Parameter.Split('=');
            if (eparam[0] == "EntityName")
            {
                // Only the text between the first and second '=' is used, so a parameter
                // "EntityName=a=b" loads entity "a".
                LoadReferenceAttributeCombo(eparam[1]);
            }
        }

        /// <summary>
        /// Server-side counterpart of the callback above; it passes the selected item's value, not
        /// its display text, as the entity name.
        /// </summary>
        protected void ReferenceEntityCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            ASPxComboBox comboBox = (ASPxComboBox)sender;
            if (comboBox.SelectedItem != null)
                LoadReferenceAttributeCombo(comboBox.SelectedItem.Value.ToString());
        }

        /// <summary>
        /// Fills the preview popup from a parameter such as "PreviewIndex=3", where 3 is a visible
        /// row index of the grid.
        /// </summary>
        protected void AttributePreviewCallbackPanel_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            ASPxGridView AttributeGridView = AttributeGridViewRoundPanel.FindControl("AttributeGridView") as ASPxGridView;

            string[] eparam = e.Parameter.Split('=');
            if (eparam[0] == "PreviewIndex")
            {
                // GetDataRow reads the rows bound from Session["Attributes"]; an index outside the
                // current rows yields null and the labels keep their previous text.
                System.Data.DataRow row = AttributeGridView.GetDataRow(Convert.ToInt32(eparam[1]));
                if (row != null)
                {
                    IDLabel.Text = row["AttributeID"].ToString();
                    // NameLabel shows the AttributeLabel column and TypeLabel shows AttributeName,
                    // so the label names do not match the columns they display.
                    NameLabel.Text = row["AttributeLabel"].ToString();
                    TypeLabel.Text = row["AttributeName"].ToString();
                }
            }
        }
        #endregion
    }
}
