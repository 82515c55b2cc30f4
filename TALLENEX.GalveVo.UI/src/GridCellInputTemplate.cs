/*
 * Builds the in-cell editor for a DevExpress grid column template, picking the editor kind from
 * the short name of the configured CLR type. String columns get a plain text box. Integer and
 * decimal columns get styled text boxes checked by a regular expression. Dates get a date picker,
 * and booleans get a Yes/No combo box. The id passed in becomes both the server ID and the client
 * instance name, so page script can reach the editor by that name. Any other type leaves the cell
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Data;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;

namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// Holds an editor id and a data type, and adds one editor control to each grid cell container
    /// it is given.
    /// </summary>
    public class GridCellInputTemplate : ITemplate
    {
        private string __id;
        /// <summary>
        /// Changing Id or DataType after construction affects only the containers instantiated
        /// after the change; the equality check just skips redundant assignments.
        /// </summary>
        public string Id
        {
            get { return __id; }
            set
            {
                if (__id == value) return;
                __id = value;
            }
        }

        private Type __dataType;
        public Type DataType
        {
            get { return __dataType; }
            set
            {
                if (__dataType == value) return;
                __dataType = value;
            }
        }

        /// <summary>
        /// Neither argument is checked; a null dataType makes InstantiateIn throw a
        /// NullReferenceException at the switch.
        /// </summary>
        public GridCellInputTemplate(string id, Type dataType)
        {
            __id = id;
            __dataType = dataType;
        }

        #region ITemplate Members
        /// <summary>
        /// The cast throws InvalidCastException if the template is attached anywhere other than a
        /// grid data-item cell.
        /// </summary>
        public void InstantiateIn(Control container)
        {
            GridViewDataItemTemplateContainer itemContainer =
                (GridViewDataItemTemplateContainer)container;

            // The switch uses Type.Name, not the full type, so typeof(int?) has the name
            // "Nullable`1" and falls to default. Any type whose short name is "String", "Int32"
            // and so on matches regardless of namespace.
            switch (__dataType.Name)
            {
                case "String":
                    // Strings get no validation or focus styling, unlike the other editors.
                    container.Controls.Add(new ASPxTextBox { ID = __id, ClientInstanceName = __id, Width = Unit.Percentage(100) });
                    break;
                // Int32 and Int64 share the same editor, and no range check is made against the
                // target type.
                case "Int32":
                case "Int64":
                    var intTextBox = new ASPxTextBox { ID = __id, ClientInstanceName = __id, Width = Unit.Percentage(100) };
                    intTextBox.FocusedStyle.Border.BorderColor = System.Drawing.Color.FromArgb(0, 51, 153);
                    intTextBox.FocusedStyle.Border.BorderStyle = BorderStyle.Solid;
                    intTextBox.FocusedStyle.Border.BorderWidth = Unit.Pixel(1);
                    intTextBox.InvalidStyle.BackColor = System.Drawing.Color.FromArgb(255, 245, 245);
                    intTextBox.InvalidStyle.Border.BorderColor = System.Drawing.Color.Red;
                    intTextBox.InvalidStyle.Border.BorderStyle = BorderStyle.Solid;
                    intTextBox.InvalidStyle.Border.BorderWidth = Unit.Pixel(1);
                    intTextBox.ValidationSettings.RequiredField.IsRequired = false;
                    intTextBox.ValidationSettings.ErrorDisplayMode = ErrorDisplayMode.ImageWithTooltip;
                    // Only unsigned digit runs match. For example, "42" passes, while "-5", "4.2"
                    // and " 7" fail with the error text below.
                    intTextBox.ValidationSettings.RegularExpression.ValidationExpression = @"^\d+$";
                    intTextBox.ValidationSettings.RegularExpression.ErrorText = "Please input whole numbers only.";
                    intTextBox.ValidationSettings.ErrorFrameStyle.Paddings.Padding = Unit.Pixel(0);
                    // Validation runs when focus leaves the editor; IsRequired false means a blank
                    // value is not reported as missing.
                    intTextBox.ValidationSettings.ValidateOnLeave = true;
                    container.Controls.Add(intTextBox);
                    break;
                // The date editor gets the same focus and invalid styling as the numeric boxes,
                // but no regular expression.
                case "DateTime":
                    var dateEdit = new ASPxDateEdit { ID = __id, ClientInstanceName = __id, Width = Unit.Percentage(100) };
                    dateEdit.FocusedStyle.Border.BorderColor = System.Drawing.Color.FromArgb(0, 51, 153);
                    dateEdit.FocusedStyle.Border.BorderStyle = BorderStyle.Solid;
                    dateEdit.FocusedStyle.Border.BorderWidth = Unit.Pixel(1);
                    dateEdit.InvalidStyle.BackColor = System.Drawing.Color.FromArgb(255, 245, 245);
                    dateEdit.InvalidStyle.Border.BorderColor = System.Drawing.Color.Red;
                    dateEdit.InvalidStyle.Border.BorderStyle = BorderStyle.Solid;
                    dateEdit.InvalidStyle.Border.BorderWidth = Unit.Pixel(1);
                    dateEdit.ValidationSettings.RequiredField.IsRequired = false;
                    dateEdit.ValidationSettings.ErrorDisplayMode = ErrorDisplayMode.ImageWithTooltip;
                    dateEdit.ValidationSettings.ErrorFrameStyle.Paddings.Padding = Unit.Pixel(0);
                    dateEdit.ValidationSettings.ValidateOnLeave = true;
                    container.Controls.Add(dateEdit);
                    break;
                case "Decimal":
                    var decTextBox = new ASPxTextBox { ID = __id, ClientInstanceName = __id, Width = Unit.Percentage(100) };
                    decTextBox.FocusedStyle.Border.BorderColor = System.Drawing.Color.FromArgb(0, 51, 153);
                    decTextBox.FocusedStyle.Border.BorderStyle = BorderStyle.Solid;
                    decTextBox.FocusedStyle.Border.BorderWidth = Unit.Pixel(1);
                    decTextBox.InvalidStyle.BackColor = System.Drawing.Color.FromArgb(255, 245, 245);
                    decTextBox.InvalidStyle.Border.BorderColor = System.Drawing.Color.Red;
                    decTextBox.InvalidStyle.Border.BorderStyle = BorderStyle.Solid;
                    decTextBox.InvalidStyle.Border.BorderWidth = Unit.Pixel(1);
                    decTextBox.ValidationSettings.RequiredField.IsRequired = false;
                    decTextBox.ValidationSettings.ErrorDisplayMode = ErrorDisplayMode.ImageWithTooltip;
                    // Sign, digits, point and fraction digits are all optional. For example, "12",
                    // "-3.5", ".5" and "+" all match, while "1,000" and "1e3" fail.
                    decTextBox.ValidationSettings.RegularExpression.ValidationExpression = @"^[-+]?\d*\.?\d*$";
                    decTextBox.ValidationSettings.RegularExpression.ErrorText = "Please input decimal only.";
                    decTextBox.ValidationSettings.ErrorFrameStyle.Paddings.Padding = Unit.Pixel(0);
                    decTextBox.ValidationSettings.ValidateOnLeave = true;
                    container.Controls.Add(decTextBox);
                    break;
                case "Boolean":
                    // The combo box item values are real booleans, Yes mapping to true and No to
                    // false.
                    var booleanCbx = new ASPxComboBox { ID = __id, ClientInstanceName = __id, Width = Unit.Percentage(100) };
                    booleanCbx.Items.Clear();
                    booleanCbx.Items.AddRange(new List<ListEditItem>()
                    {
                    new ListEditItem("Yes",true),
                    new ListEditItem("No",false) 
                    });
                    // Only styles are set here; no ValidationSettings are configured for the combo
                    // box.
                    booleanCbx.FocusedStyle.Border.BorderColor = System.Drawing.Color.FromArgb(0, 51, 153);
                    booleanCbx.FocusedStyle.Border.BorderStyle = BorderStyle.Solid;
                    booleanCbx.FocusedStyle.Border.BorderWidth = Unit.Pixel(1);
                    booleanCbx.InvalidStyle.BackColor = System.Drawing.Color.FromArgb(255, 245, 245);
                    booleanCbx.InvalidStyle.Border.BorderColor = System.Drawing.Color.Red;
                    booleanCbx.InvalidStyle.Border.BorderStyle = BorderStyle.Solid;
                    booleanCbx.InvalidStyle.Border.BorderWidth = Unit.Pixel(1);
                    container.Controls.Add(booleanCbx);
                    break;
                // Unlisted types add no control, so the cell renders empty.
                default:
                    break;
            }
        }
        #endregion
    }
}
