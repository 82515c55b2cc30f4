// Stands in for DevExpress ASPxEditors (DevExpress.Web.ASPxEditors): text, memo, combo, list, date, time,
// spin, check and radio editors, labels, hyperlinks and buttons. Each renders a plain HTML input, reads its
// posted value back (IPostBackDataHandler), validates itself and keeps its value in view state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxClasses;

namespace DevExpress.Web.ASPxEditors
{
    /// <summary>
    /// Imitates the DevExpress editor controls on plain ASP.NET WebControl rendering. Each editor
    /// keeps its state in view state, reads the form back through IPostBackDataHandler on postback,
    /// and writes a short inline script that adds a few client methods to the client object named
    /// ClientObjectName. Text editors hold a string. The list box, radio list and combo box share
    /// ListEditData for their items, data binding and a view-state copy of the items. The date,
    /// time and spin editors parse their text with the current culture. DevExpress renders
    /// table-based editors driven by its own client script library; each editor here renders a
    /// single native input, select or textarea instead.
    /// </summary>
    public enum ErrorDisplayMode { ImageWithTooltip, ImageWithText, Text, None }
    public enum Display { None, Static, Dynamic }
    public enum ImagePosition { Left, Right, Top, Bottom }
    public enum IncrementalFilteringMode { None, StartsWith, Contains }
    public enum ListEditSelectionMode { Single, Multiple, CheckColumn }

    public class ValidationEventArgs : EventArgs
    {
        public ValidationEventArgs(object value, bool isValid, string errorText)
        {
            Value = value;
            IsValid = isValid;
            ErrorText = errorText;
        }
        public object Value { get; set; }
        public bool IsValid { get; set; }
        public string ErrorText { get; set; }
    }

    public delegate void EditValidationEventHandler(object sender, ValidationEventArgs e);

    public class RequiredFieldValidationPattern
    {
        public bool IsRequired { get; set; }
        public string ErrorText { get; set; }
    }

    public class RegularExpressionValidationPattern
    {
        public string ValidationExpression { get; set; }
        public string ErrorText { get; set; }
    }

    public class ValidationSettings
    {
        readonly RequiredFieldValidationPattern requiredField = new RequiredFieldValidationPattern();
        readonly RegularExpressionValidationPattern regularExpression = new RegularExpressionValidationPattern();
        readonly AppearanceStyle errorFrameStyle = new AppearanceStyle();

        public ValidationSettings()
        {
            ErrorText = "Invalid value";
            Display = Display.Static;
            ValidateOnLeave = true;
            CausesValidation = true;
        }

        public RequiredFieldValidationPattern RequiredField { get { return requiredField; } }
        public RegularExpressionValidationPattern RegularExpression { get { return regularExpression; } }
        public AppearanceStyle ErrorFrameStyle { get { return errorFrameStyle; } }
        public ErrorDisplayMode ErrorDisplayMode { get; set; }
        public Display Display { get; set; }
        public string ValidationGroup { get; set; }
        public bool ValidateOnLeave { get; set; }
        public string ErrorText { get; set; }
        public bool EnableCustomValidation { get; set; }
        public bool SetFocusOnError { get; set; }
        public bool CausesValidation { get; set; }
    }

    /// <summary>Base of editors, labels and links.</summary>
    public abstract class ASPxEditBase : ASPxWebControl
    {
        protected ASPxEditBase() { }
        protected ASPxEditBase(HtmlTextWriterTag tag) : base(tag) { }

        public virtual object Value
        {
            get { return ViewState["Value"]; }
            set { ViewState["Value"] = value; }
        }
    }

    /// <summary>
    /// An input editor: posts its value, validates it (required field, regular expression, then the
    /// Validation event) and reports the result through IsValid/ErrorText.
    /// </summary>
    public abstract class ASPxEdit : ASPxEditBase, IPostBackDataHandler
    {
        static readonly object EventValueChanged = new object();
        readonly ValidationSettings validationSettings = new ValidationSettings();
        readonly ClientSideEvents clientSideEvents = new ClientSideEvents();
        AppearanceStyle invalidStyle, focusedStyle, readOnlyStyle, disabledStyle;

        protected ASPxEdit() { }
        protected ASPxEdit(HtmlTextWriterTag tag) : base(tag) { }

        public event EditValidationEventHandler Validation;

        public event EventHandler ValueChanged
        {
            add { Events.AddHandler(EventValueChanged, value); }
            remove { Events.RemoveHandler(EventValueChanged, value); }
        }

        public ValidationSettings ValidationSettings { get { return validationSettings; } }
        public ClientSideEvents ClientSideEvents { get { return clientSideEvents; } }

        /// <summary>Focuses the editor on the client; an editor not yet in the page (an edit cell being initialized) is left as it is.</summary>
        public override void Focus()
        {
            if (Page != null)
                base.Focus();
        }

        public AppearanceStyle InvalidStyle { get { return invalidStyle ?? (invalidStyle = new AppearanceStyle()); } }
        public AppearanceStyle FocusedStyle { get { return focusedStyle ?? (focusedStyle = new AppearanceStyle()); } }
        public AppearanceStyle ReadOnlyStyle { get { return readOnlyStyle ?? (readOnlyStyle = new AppearanceStyle()); } }
        public AppearanceStyle DisabledStyle { get { return disabledStyle ?? (disabledStyle = new AppearanceStyle()); } }

        public bool IsValid
        {
            get { object o = ViewState["IsValid"]; return o == null || (bool)o; }
            set { ViewState["IsValid"] = value; }
        }

        public string ErrorText
        {
            get { return (string)ViewState["ErrorText"] ?? ValidationSettings.ErrorText; }
            set { ViewState["ErrorText"] = value; }
        }

        public bool ReadOnly
        {
            get { object o = ViewState["ReadOnly"]; return o != null && (bool)o; }
            set { ViewState["ReadOnly"] = value; }
        }

        public bool AutoPostBack
        {
            get { object o = ViewState["AutoPostBack"]; return o != null && (bool)o; }
            set { ViewState["AutoPostBack"] = value; }
        }

        public string NullText { get; set; }
        public string Caption { get; set; }

        /// <summary>Validates this editor and keeps the result in IsValid and ErrorText.</summary>
        public virtual void Validate()
        {
            object value = Value;
            string text = value == null ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture);
            bool isValid = true;
            string errorText = ValidationSettings.ErrorText;
            if (ValidationSettings.RequiredField.IsRequired && text.Length == 0)
            {
                isValid = false;
                errorText = ValidationSettings.RequiredField.ErrorText ?? errorText;
            }
            else if (text.Length > 0 && !string.IsNullOrEmpty(ValidationSettings.RegularExpression.ValidationExpression)
                && !Regex.IsMatch(text, "^(?:" + ValidationSettings.RegularExpression.ValidationExpression + ")$"))
            {
                isValid = false;
                errorText = ValidationSettings.RegularExpression.ErrorText ?? errorText;
            }
            var args = new ValidationEventArgs(value, isValid, errorText);
            if (Validation != null)
                Validation(this, args);
            IsValid = args.IsValid;
            ErrorText = args.ErrorText;
        }

        /// <summary>Validates every visible editor inside container (of the given group, or all); true when all are valid.</summary>
        public static bool ValidateEditorsInContainer(Control container)
        {
            return ValidateEditorsInContainer(container, null);
        }

        public static bool ValidateEditorsInContainer(Control container, string validationGroup)
        {
            return ValidateEditorsInContainer(container, validationGroup, false);
        }

        public static bool ValidateEditorsInContainer(Control container, string validationGroup, bool validateInvisibleEditors)
        {
            bool valid = true;
            if (container == null)
                return true;
            foreach (Control child in container.Controls)
            {
                if (!validateInvisibleEditors && !child.Visible)
                    continue;
                var edit = child as ASPxEdit;
                if (edit != null && (validationGroup == null || validationGroup == (edit.ValidationSettings.ValidationGroup ?? string.Empty)))
                {
                    edit.Validate();
                    valid &= edit.IsValid;
                }
                valid &= ValidateEditorsInContainer(child, validationGroup, validateInvisibleEditors);
            }
            return valid;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null && Enabled && !ReadOnly)
                Page.RegisterRequiresPostBack(this);
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            if (!Enabled || ReadOnly)
                return false;
            return LoadPostData(postDataKey, postCollection);
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
            OnValueChanged(EventArgs.Empty);
        }

        /// <summary>Reads the posted value; true when it changed.</summary>
        protected abstract bool LoadPostData(string postDataKey, NameValueCollection postCollection);

        protected virtual void OnValueChanged(EventArgs e)
        {
            var handler = (EventHandler)Events[EventValueChanged];
            if (handler != null)
                handler(this, e);
        }

        protected string AutoPostBackScript
        {
            get { return AutoPostBack && Page != null ? Page.ClientScript.GetPostBackEventReference(this, string.Empty) : null; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            if (!IsValid && invalidStyle != null)
                invalidStyle.AddAttributesToRender(writer);
            else if (ReadOnly && readOnlyStyle != null)
                readOnlyStyle.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(Caption))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.For, ClientID + "_I");
                writer.RenderBeginTag(HtmlTextWriterTag.Label);
                writer.WriteEncodedText(Caption);
                writer.RenderEndTag();
            }
            RenderEditor(writer);
            if (!IsValid && ValidationSettings.ErrorDisplayMode != ErrorDisplayMode.None)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxeErrorCell");
                writer.AddAttribute(HtmlTextWriterAttribute.Title, ErrorText);
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                if (ValidationSettings.ErrorDisplayMode != ErrorDisplayMode.ImageWithTooltip)
                    writer.WriteEncodedText(ErrorText);
                else
                    writer.Write("*");
                writer.RenderEndTag();
            }
        }

        protected abstract void RenderEditor(HtmlTextWriter writer);

        /// <summary>Adds the client members GetText, SetText and GetValue (the text; a list gives its item's value) to the client object.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (Page == null)
                return;
            writer.Write("<script type=\"text/javascript\">(function(c,i){c.GetText=function(){var e=document.getElementById(i);return !e?'':e.tagName=='SELECT'?(e.selectedIndex<0?'':e.options[e.selectedIndex].text.trim()):e.value;};"
                + "c.SetText=function(t){var e=document.getElementById(i);if(e)e.value=t;};c.GetValue=c.GetText;"
                // SetEnabled(on) enables or disables the input, as ClientEnabled renders it.
                + "c.SetEnabled=function(on){var e=document.getElementById(i);if(e)e.disabled=!on;};})(window[\"" + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "\"],'" + ClientID + "_I');</script>");
        }

        protected void AddInputAttributes(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_I");
            if (!Enabled || !ClientEnabled)
                writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
            if (ReadOnly)
                writer.AddAttribute(HtmlTextWriterAttribute.ReadOnly, "readonly");
            if (TabIndex != 0)
                writer.AddAttribute(HtmlTextWriterAttribute.Tabindex, TabIndex.ToString(CultureInfo.InvariantCulture));
            // What the client's ASPxClientEdit.ValidateEditorsInContainerById checks (see ASPxWebControl.RegisterBaseScript).
            if (ValidationSettings.RequiredField.IsRequired)
                writer.AddAttribute("data-required", ValidationSettings.RequiredField.ErrorText ?? ValidationSettings.ErrorText);
            if (!string.IsNullOrEmpty(ValidationSettings.RegularExpression.ValidationExpression))
            {
                writer.AddAttribute("data-regex", ValidationSettings.RegularExpression.ValidationExpression);
                writer.AddAttribute("data-regex-error", ValidationSettings.RegularExpression.ErrorText ?? ValidationSettings.ErrorText);
            }
            if (!string.IsNullOrEmpty(ValidationSettings.ValidationGroup))
                writer.AddAttribute("data-group", ValidationSettings.ValidationGroup);
            if (!Width.IsEmpty)
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
            string script = AutoPostBackScript;
            // Client ValueChanged / SelectedIndexChanged / TextChanged handlers run on change, given the client object with
            // GetSelectedItem() ({text, value: the item's index}).
            var events = ClientSideEvents;
            if (events.ValueChanged.Length > 0 || events.SelectedIndexChanged.Length > 0 || events.CheckedChanged.Length > 0 || events.TextChanged.Length > 0)
            {
                string name = HttpUtility.JavaScriptStringEncode(ClientObjectName);
                string change = "var s=window['" + name + "'];s.GetSelectedItem=function(){var l=document.getElementById(s.id+'_I'),o=l&&l.options?l.options[l.selectedIndex]:null;return o?{text:o.text.trim(),value:o.value}:null;};"
                    + (events.ValueChanged.Length > 0 ? "(" + events.ValueChanged + ")(s,{});" : string.Empty)
                    + (events.SelectedIndexChanged.Length > 0 ? "(" + events.SelectedIndexChanged + ")(s,{});" : string.Empty)
                    + (events.CheckedChanged.Length > 0 ? "(" + events.CheckedChanged + ")(s,{});" : string.Empty)
                    + (events.TextChanged.Length > 0 ? "(" + events.TextChanged + ")(s,{});" : string.Empty);
                script = change + (script ?? string.Empty);
            }
            if (script != null)
                writer.AddAttribute(HtmlTextWriterAttribute.Onchange, script);
            // Client keyboard and focus handlers run on the input's events, given the client object and {htmlEvent}.
            foreach (var pair in new[] { "KeyUp:onkeyup", "KeyPress:onkeypress", "KeyDown:onkeydown", "GotFocus:onfocus", "LostFocus:onblur" })
            {
                string[] names = pair.Split(':');
                string handler;
                if (events.Handlers.TryGetValue(names[0], out handler) && handler.Length > 0)
                    writer.AddAttribute(names[1], "(" + handler + ")(window['" + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "'],{htmlEvent:event});");
            }
        }
    }

    /// <summary>An editor whose value is its text.</summary>
    public abstract class ASPxTextEdit : ASPxEdit
    {
        static readonly object EventTextChanged = new object();

        protected ASPxTextEdit() { }
        protected ASPxTextEdit(HtmlTextWriterTag tag) : base(tag) { }

        public event EventHandler TextChanged
        {
            add { Events.AddHandler(EventTextChanged, value); }
            remove { Events.RemoveHandler(EventTextChanged, value); }
        }

        public virtual string Text
        {
            get { return (string)ViewState["Text"] ?? string.Empty; }
            set { ViewState["Text"] = value; }
        }

        public override object Value
        {
            get { string text = Text; return text.Length == 0 ? null : text; }
            set { Text = value == null ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture); }
        }

        public int MaxLength
        {
            get { object o = ViewState["MaxLength"]; return o == null ? 0 : (int)o; }
            set { ViewState["MaxLength"] = value; }
        }

        public string DisplayFormatString { get; set; }
        public HorizontalAlign HorizontalAlign { get; set; }

        protected override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted == null || posted == Text)
                return false;
            Text = posted;
            return true;
        }

        protected override void OnValueChanged(EventArgs e)
        {
            base.OnValueChanged(e);
            var handler = (EventHandler)Events[EventTextChanged];
            if (handler != null)
                handler(this, e);
        }
    }

    public abstract class ASPxTextBoxBase : ASPxTextEdit
    {
        public bool Password
        {
            get { object o = ViewState["Password"]; return o != null && (bool)o; }
            set { ViewState["Password"] = value; }
        }

        protected virtual string InputText { get { return Text; } }

        protected override void RenderEditor(HtmlTextWriter writer)
        {
            AddInputAttributes(writer);
            writer.AddAttribute(HtmlTextWriterAttribute.Type, Password ? "password" : "text");
            if (!Password)
                writer.AddAttribute(HtmlTextWriterAttribute.Value, InputText);
            if (MaxLength > 0)
                writer.AddAttribute(HtmlTextWriterAttribute.Maxlength, MaxLength.ToString(CultureInfo.InvariantCulture));
            if (!string.IsNullOrEmpty(NullText))
                writer.AddAttribute("placeholder", NullText);
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
        }
    }

    public class ASPxTextBox : ASPxTextBoxBase { }

    public class ASPxMemo : ASPxTextEdit
    {
        public int Rows { get; set; }
        public int Columns { get; set; }

        protected override void RenderEditor(HtmlTextWriter writer)
        {
            AddInputAttributes(writer);
            if (Rows > 0) writer.AddAttribute(HtmlTextWriterAttribute.Rows, Rows.ToString(CultureInfo.InvariantCulture));
            if (Columns > 0) writer.AddAttribute(HtmlTextWriterAttribute.Cols, Columns.ToString(CultureInfo.InvariantCulture));
            writer.RenderBeginTag(HtmlTextWriterTag.Textarea);
            writer.WriteEncodedText(Text);
            writer.RenderEndTag();
        }
    }

    public class EditButton
    {
        public EditButton() { Visible = true; }
        public EditButton(string text) : this() { Text = text; }
        public string Text { get; set; }
        public bool Visible { get; set; }
        public ImageProperties Image { get; } = new ImageProperties();
    }

    public class EditButtonCollection : Collection<EditButton>
    {
        public EditButton Add(string text)
        {
            var button = new EditButton(text);
            Add(button);
            return button;
        }
    }

    public class ButtonEditClickEventArgs : EventArgs
    {
        public ButtonEditClickEventArgs(int buttonIndex) { ButtonIndex = buttonIndex; }
        public int ButtonIndex { get; private set; }
    }

    public delegate void ButtonEditClickEventHandler(object source, ButtonEditClickEventArgs e);

    /// <summary>A text box with buttons; a button posts back its index and raises ButtonClick.</summary>
    public abstract class ASPxButtonEditBase : ASPxTextBoxBase, IPostBackEventHandler
    {
        readonly EditButtonCollection buttons = new EditButtonCollection();

        public event ButtonEditClickEventHandler ButtonClick;

        public EditButtonCollection Buttons { get { return buttons; } }

        protected override void RenderEditor(HtmlTextWriter writer)
        {
            base.RenderEditor(writer);
            for (int i = 0; i < buttons.Count; i++)
            {
                if (!buttons[i].Visible)
                    continue;
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
                writer.AddAttribute(HtmlTextWriterAttribute.Value, buttons[i].Text ?? "...");
                string index = i.ToString(CultureInfo.InvariantCulture);
                // The client ButtonClick handler runs first, given {buttonIndex, processOnServer}; the server's then unless it cleared processOnServer.
                string click = ClientSideEvents.ButtonClick.Length == 0 ? string.Empty
                    : "var e={buttonIndex:" + index + ",processOnServer:" + (ButtonClick != null ? "true" : "false") + "};(" + ClientSideEvents.ButtonClick + ")(window['"
                        + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "'],e);if(!e.processOnServer)return;";
                if (ButtonClick != null && Page != null)
                    click += Page.ClientScript.GetPostBackEventReference(this, index);
                if (click.Length > 0)
                    writer.AddAttribute(HtmlTextWriterAttribute.Onclick, click);
                writer.RenderBeginTag(HtmlTextWriterTag.Input);
                writer.RenderEndTag();
            }
        }

        void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
        {
            int index;
            if (ButtonClick != null && int.TryParse(eventArgument, out index))
                ButtonClick(this, new ButtonEditClickEventArgs(index));
        }
    }

    public class ASPxButtonEdit : ASPxButtonEditBase { }

    public class DropDownButton
    {
        public DropDownButton() { Visible = true; Enabled = true; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; }
        public string Text { get; set; }
        public ImageProperties Image { get; } = new ImageProperties();
    }

    public abstract class ASPxDropDownEditBase : ASPxButtonEditBase
    {
        public DropDownButton DropDownButton { get; } = new DropDownButton();
    }

    /// <summary>A text box with a drop-down window built from DropDownWindowTemplate (rendered hidden below the box).</summary>
    public class ASPxDropDownEdit : ASPxDropDownEditBase, INamingContainer
    {
        readonly ContentControl dropDownWindow = new ContentControl { ID = "DDD" };

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateInstance(TemplateInstance.Single)]
        public ITemplate DropDownWindowTemplate { get; set; }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            dropDownWindow.Controls.Clear();
            if (DropDownWindowTemplate != null)
                DropDownWindowTemplate.InstantiateIn(dropDownWindow);
            Controls.Add(dropDownWindow);
        }

        public override Control FindControl(string id)
        {
            EnsureChildControls();
            return base.FindControl(id);
        }

        protected override void RenderEditor(HtmlTextWriter writer)
        {
            base.RenderEditor(writer);
            EnsureChildControls();
            // The drop-down button shows or hides the window; hiding it runs the client CloseUp handler.
            string closeUp = ClientSideEvents.CloseUp.Length == 0 ? string.Empty
                : "if(d.style.display=='none')(" + ClientSideEvents.CloseUp + ")(window['" + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "'],{});";
            if (DropDownButton.Visible)
                writer.Write("<input type=\"button\" id=\"" + ClientID + "_B\" value=\"&#9660;\" onclick=\"var d=document.getElementById('" + ClientID + "_DDD');d.style.display=d.style.display=='none'?'':'none';" + HttpUtility.HtmlAttributeEncode(closeUp) + "\" />");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_DDD");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            dropDownWindow.RenderControl(writer);
            writer.RenderEndTag();
        }
    }

    /// <summary>One item of a list editor: its text, value and selection.</summary>
    [Serializable]
    public class ListEditItem
    {
        public ListEditItem() { }
        public ListEditItem(string text) : this(text, text) { }
        public ListEditItem(string text, object value) { Text = text; Value = value; }
        public ListEditItem(string text, object value, string imageUrl) : this(text, value) { ImageUrl = imageUrl; }

        public string Text { get; set; }
        public object Value { get; set; }
        public string ImageUrl { get; set; }
        public bool Selected { get; set; }

        string valueString;

        /// <summary>The value as text (the value's own text unless set).</summary>
        public string ValueString
        {
            get { return valueString ?? (Value == null ? null : Convert.ToString(Value, CultureInfo.InvariantCulture)); }
            set { valueString = value; }
        }

        internal ListEditItemCollection Owner { get; set; }
        /// <summary>Values of the extra columns, by field name, for multi-column lists.</summary>
        internal Dictionary<string, object> ColumnValues { get; set; }

        public int Index { get { return Owner == null ? -1 : Owner.IndexOf(this); } }

        public object GetValue(string fieldName)
        {
            object value;
            if (ColumnValues != null && ColumnValues.TryGetValue(fieldName, out value))
                return value;
            return null;
        }

        public override string ToString() { return Text; }
    }

    public class ListEditItemCollection : Collection<ListEditItem>
    {
        public ListEditItem Add(string text)
        {
            return Add(text, text);
        }

        public ListEditItem Add(string text, object value)
        {
            var item = new ListEditItem(text, value);
            Add(item);
            return item;
        }

        public ListEditItem Add(string text, object value, string imageUrl)
        {
            var item = new ListEditItem(text, value, imageUrl);
            Add(item);
            return item;
        }

        public void AddRange(IEnumerable<ListEditItem> items)
        {
            foreach (var item in items)
                Add(item);
        }

        /// <summary>Moves the item at oldIndex to newIndex.</summary>
        public void Move(int oldIndex, int newIndex)
        {
            if (oldIndex < 0 || oldIndex >= Count || newIndex < 0 || newIndex >= Count || oldIndex == newIndex)
                return;
            var item = this[oldIndex];
            RemoveAt(oldIndex);
            Insert(newIndex, item);
        }

        public ListEditItem FindByValue(object value)
        {
            int index = IndexOfValue(value);
            return index < 0 ? null : this[index];
        }

        public ListEditItem FindByText(string text)
        {
            int index = IndexOfText(text);
            return index < 0 ? null : this[index];
        }

        public int IndexOfValue(object value)
        {
            for (int i = 0; i < Count; i++)
                if (ValuesEqual(this[i].Value, value))
                    return i;
            return -1;
        }

        public int IndexOfText(string text)
        {
            for (int i = 0; i < Count; i++)
                if (this[i].Text == text)
                    return i;
            return -1;
        }

        internal static bool ValuesEqual(object a, object b)
        {
            if (a == null || b == null)
                return a == null && b == null;
            if (a.Equals(b))
                return true;
            return string.Equals(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture));
        }

        protected override void InsertItem(int index, ListEditItem item)
        {
            item.Owner = this;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, ListEditItem item)
        {
            item.Owner = this;
            base.SetItem(index, item);
        }

        internal object SaveState()
        {
            // The column values go along, so an item's GetValue(column) answers on postbacks and callbacks too.
            return this.Select(i => new object[] { i.Text, i.Value, i.ImageUrl, i.Selected, i.ColumnValues }).ToArray();
        }

        internal void LoadState(object state)
        {
            Clear();
            foreach (object[] entry in (object[])state)
                Add(new ListEditItem((string)entry[0], entry[1], (string)entry[2]) { Selected = (bool)entry[3], ColumnValues = (Dictionary<string, object>)entry[4] });
        }
    }

    public class ListBoxColumn
    {
        public ListBoxColumn() { Visible = true; }
        public ListBoxColumn(string fieldName) : this() { FieldName = fieldName; }
        public ListBoxColumn(string fieldName, string caption) : this(fieldName) { Caption = caption; }
        public ListBoxColumn(string fieldName, string caption, Unit width) : this(fieldName, caption) { Width = width; }

        public string FieldName { get; set; }
        public string Caption { get; set; }
        public bool Visible { get; set; }
        public string ToolTip { get; set; }
        public Unit Width { get; set; }
    }

    public class ListBoxColumnCollection : Collection<ListBoxColumn>
    {
        public ListBoxColumn Add(string fieldName)
        {
            var column = new ListBoxColumn(fieldName);
            Add(column);
            return column;
        }

        public ListBoxColumn Add(string fieldName, string caption)
        {
            var column = new ListBoxColumn(fieldName, caption);
            Add(column);
            return column;
        }

        public ListBoxColumn Add(string fieldName, string caption, Unit width)
        {
            var column = new ListBoxColumn(fieldName, caption, width);
            Add(column);
            return column;
        }
    }

    /// <summary>
    /// Item list, columns and data binding shared by the combo box, list box and radio button list:
    /// items come from the Items collection or from the data source (TextField/ValueField).
    /// </summary>
    public sealed class ListEditData
    {
        public ListEditData()
        {
            Items = new ListEditItemCollection();
            Columns = new ListBoxColumnCollection();
        }

        public ListEditItemCollection Items { get; private set; }
        public ListBoxColumnCollection Columns { get; private set; }
        public object DataSource { get; set; }
        public string DataSourceID { get; set; }
        public string DataMember { get; set; }
        public string TextField { get; set; }
        public string ValueField { get; set; }
        public string ImageUrlField { get; set; }
        public string TextFormatString { get; set; }
        public Type ValueType { get; set; }

        /// <summary>True once the items came from the data source.</summary>
        public bool Bound { get; private set; }

        /// <summary>As an ASP.NET data-bound control does before it renders: a list bound by DataSourceID that has not
        /// been bound and holds no items yet (none kept in view state) binds itself.</summary>
        public bool RequiresDataBinding
        {
            get { return changed || !Bound && !string.IsNullOrEmpty(DataSourceID) && Items.Count == 0; }
        }

        bool changed;

        /// <summary>As a data-bound control does on load: a later change of the data source (its select parameters)
        /// binds the list again before it renders.</summary>
        public void Watch(Control owner)
        {
            var source = string.IsNullOrEmpty(DataSourceID) ? null : DataHelper.FindDataSource(owner, DataSourceID);
            if (source != null)
                source.GetView(DataMember ?? string.Empty).DataSourceViewChanged += (s, e) => changed = true;
        }

        public void DataBind(Control owner)
        {
            if (DataSource == null && string.IsNullOrEmpty(DataSourceID))
                return;
            Bound = true;
            changed = false;
            Items.Clear();
            foreach (object row in DataHelper.Select(owner, DataSource, DataSourceID, DataMember))
                Items.Add(CreateItem(row));
        }

        ListEditItem CreateItem(object row)
        {
            object value = string.IsNullOrEmpty(ValueField) ? row : DataHelper.GetValue(row, ValueField);
            string text;
            var columnValues = new Dictionary<string, object>();
            foreach (var column in Columns)
                if (!string.IsNullOrEmpty(column.FieldName))
                    columnValues[column.FieldName] = DataHelper.GetValue(row, column.FieldName);
            if (!string.IsNullOrEmpty(TextFormatString) && Columns.Count > 0)
                text = string.Format(CultureInfo.CurrentCulture, TextFormatString, Columns.Select(c => columnValues.ContainsKey(c.FieldName ?? string.Empty) ? columnValues[c.FieldName] : null).ToArray());
            else if (!string.IsNullOrEmpty(TextField))
                text = DataHelper.Format(DataHelper.GetValue(row, TextField));
            else if (Columns.Count > 0)
                text = DataHelper.Format(columnValues.Values.FirstOrDefault());
            else
                text = DataHelper.Format(value);
            if (!string.IsNullOrEmpty(TextField) && !columnValues.ContainsKey(TextField))
                columnValues[TextField] = DataHelper.GetValue(row, TextField);
            if (!string.IsNullOrEmpty(ValueField) && !columnValues.ContainsKey(ValueField))
                columnValues[ValueField] = value;
            var item = new ListEditItem(text, ConvertValue(value));
            if (!string.IsNullOrEmpty(ImageUrlField))
                item.ImageUrl = DataHelper.Format(DataHelper.GetValue(row, ImageUrlField));
            item.ColumnValues = columnValues;
            return item;
        }

        public object ConvertValue(object value)
        {
            if (value == null || ValueType == null || ValueType.IsInstanceOfType(value))
                return value;
            try
            {
                Type target = Nullable.GetUnderlyingType(ValueType) ?? ValueType;
                return target.IsEnum ? Enum.Parse(target, Convert.ToString(value, CultureInfo.InvariantCulture)) : Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return value;
            }
        }
    }

    /// <summary>Reads a ValueType written in markup ("System.Int32") and lets the page compiler emit it as Type.GetType(name).</summary>
    public class ValueTypeConverter : System.ComponentModel.TypeConverter
    {
        public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var name = value as string;
            return name != null ? Type.GetType(name, true) : base.ConvertFrom(context, culture, value);
        }

        public override bool CanConvertTo(System.ComponentModel.ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            var type = value as Type;
            if (type != null && destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
                return new System.ComponentModel.Design.Serialization.InstanceDescriptor(typeof(Type).GetMethod("GetType", new[] { typeof(string) }), new object[] { type.AssemblyQualifiedName });
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>Base of list editors: items, data binding, selection kept in view state.</summary>
    public abstract class ASPxListEdit : ASPxEdit
    {
        static readonly object EventSelectedIndexChanged = new object();
        readonly ListEditData data = new ListEditData();

        protected ASPxListEdit() { }
        protected ASPxListEdit(HtmlTextWriterTag tag) : base(tag) { }

        public event EventHandler SelectedIndexChanged
        {
            add { Events.AddHandler(EventSelectedIndexChanged, value); }
            remove { Events.RemoveHandler(EventSelectedIndexChanged, value); }
        }

        public ListEditItemCollection Items { get { return data.Items; } }
        public ListBoxColumnCollection Columns { get { return data.Columns; } }
        public object DataSource { get { return data.DataSource; } set { data.DataSource = value; } }
        public string DataSourceID { get { return data.DataSourceID; } set { data.DataSourceID = value; } }
        public string DataMember { get { return data.DataMember; } set { data.DataMember = value; } }
        public string TextField { get { return data.TextField; } set { data.TextField = value; } }
        public string ValueField { get { return data.ValueField; } set { data.ValueField = value; } }
        public string ImageUrlField { get { return data.ImageUrlField; } set { data.ImageUrlField = value; } }
        public string TextFormatString { get { return data.TextFormatString; } set { data.TextFormatString = value; } }
        [System.ComponentModel.TypeConverter(typeof(ValueTypeConverter))]
        public Type ValueType { get { return data.ValueType; } set { data.ValueType = value; } }

        public virtual int SelectedIndex
        {
            get { object o = ViewState["SelectedIndex"]; int i = o == null ? -1 : (int)o; return i < Items.Count ? i : -1; }
            set
            {
                ViewState["SelectedIndex"] = value;
                for (int i = 0; i < Items.Count; i++)
                    Items[i].Selected = i == value;
            }
        }

        public ListEditItem SelectedItem
        {
            get { int i = SelectedIndex; return i < 0 ? null : Items[i]; }
            set { SelectedIndex = value == null ? -1 : Items.IndexOf(value); }
        }

        public override object Value
        {
            get { var item = SelectedItem; return item == null ? null : item.Value; }
            set { SelectedIndex = Items.IndexOfValue(data.ConvertValue(value)); }
        }

        public override void DataBind()
        {
            object value = Value;
            OnDataBinding(EventArgs.Empty);
            data.DataBind(this);
            if (value != null)
                SelectedIndex = Items.IndexOfValue(value);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            data.Watch(this);
        }

        protected override void OnPreRender(EventArgs e)
        {
            if (data.RequiresDataBinding)
                DataBind();
            base.OnPreRender(e);
        }

        protected override void OnValueChanged(EventArgs e)
        {
            base.OnValueChanged(e);
            var handler = (EventHandler)Events[EventSelectedIndexChanged];
            if (handler != null)
                handler(this, e);
        }

        protected override object SaveViewState()
        {
            return new Pair(base.SaveViewState(), Items.SaveState());
        }

        protected override void LoadViewState(object savedState)
        {
            var pair = (Pair)savedState;
            base.LoadViewState(pair.First);
            if (pair.Second != null)
                Items.LoadState(pair.Second);
        }
    }

    /// <summary>A list; the client's PerformCallback(arg) raises Callback and the re-rendered list replaces the old one.</summary>
    public class ASPxListBox : ASPxListEdit
    {
        public event CallbackEventHandlerBase Callback;

        /// <summary>
        /// The CheckColumn mode renders the same multiple-selection select as Multiple in this
        /// stub, with no check boxes, unlike DevExpress, whose list box shows a check box beside
        /// each item in that mode.
        /// </summary>
        public ListEditSelectionMode SelectionMode { get; set; }
        public int Rows { get; set; }

        public List<ListEditItem> SelectedItems { get { return Items.Where(i => i.Selected).ToList(); } }

        public IEnumerable<int> SelectedIndices { get { return Items.Where(i => i.Selected).Select(i => i.Index).ToList(); } }

        public IEnumerable<object> SelectedValues { get { return Items.Where(i => i.Selected).Select(i => i.Value).ToList(); } }

        public void UnselectAll()
        {
            SelectedIndex = -1;
        }

        protected override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            var posted = new HashSet<int>((postCollection.GetValues(postDataKey) ?? new string[0]).Select(v => { int i; return int.TryParse(v, out i) ? i : -1; }));
            bool changed = false;
            for (int i = 0; i < Items.Count; i++)
            {
                bool selected = posted.Contains(i);
                changed |= Items[i].Selected != selected;
                Items[i].Selected = selected;
            }
            ViewState["SelectedIndex"] = posted.Count == 0 ? -1 : posted.Min();
            return changed;
        }

        protected override void RenderEditor(HtmlTextWriter writer)
        {
            AddInputAttributes(writer);
            if (SelectionMode != ListEditSelectionMode.Single)
                writer.AddAttribute(HtmlTextWriterAttribute.Multiple, "multiple");
            writer.AddAttribute(HtmlTextWriterAttribute.Size, (Rows > 0 ? Rows : Math.Max(2, Math.Min(Items.Count, 10))).ToString(CultureInfo.InvariantCulture));
            writer.RenderBeginTag(HtmlTextWriterTag.Select);
            ListRendering.RenderOptions(writer, Items, i => Items[i].Selected);
            writer.RenderEndTag();
        }

        protected override void RaiseCallbackEvent(string eventArgument)
        {
            if (Callback != null)
                Callback(this, new CallbackEventArgsBase(eventArgument));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            // The client's GetSelectedItems: the chosen items' {text, value (index)}.
            writer.Write("<script type=\"text/javascript\">window[\"" + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "\"].GetSelectedItems=function(){var l=document.getElementById('" + ClientID
                + "_I');return l?Array.prototype.filter.call(l.options,function(o){return o.selected;}).map(function(o){return {text:o.text.trim(),value:o.value};}):[];};</script>");
            // As DevExpress's list, the client's GetValue is the selected item's value (its text is GetText).
            if (Page != null)
                writer.Write("<script type=\"text/javascript\">(function(c,v){c.GetValue=function(){var e=document.getElementById('" + ClientID + "_I'),k=e?parseInt(e.value,10):-1;return k>=0?v[k]:null;};})(window[\""
                    + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "\"]," + new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(Items.Select(i => Convert.ToString(i.Value, CultureInfo.InvariantCulture)).ToArray()) + ");</script>");
            if (Callback != null)
                ListRendering.RenderPerformCallback(this, writer);
        }
    }

    public class ASPxRadioButtonList : ASPxListEdit
    {
        public RepeatDirection RepeatDirection { get; set; }

        protected override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            int index;
            if (!int.TryParse(postCollection[postDataKey], out index) || index == SelectedIndex)
                return false;
            SelectedIndex = index;
            return true;
        }

        protected override void RenderEditor(HtmlTextWriter writer)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "radio");
                writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
                writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_RB" + i);
                writer.AddAttribute(HtmlTextWriterAttribute.Value, i.ToString(CultureInfo.InvariantCulture));
                if (i == SelectedIndex)
                    writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
                if (!Enabled || ReadOnly)
                    writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
                // The client SelectedIndexChanged handler runs on a click, given the client object whose GetValue is the item's value.
                string changed = ClientSideEvents.SelectedIndexChanged.Length == 0 ? string.Empty
                    : "var s=window['" + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "'];s.GetValue=function(){return '" + HttpUtility.JavaScriptStringEncode(Convert.ToString(Items[i].Value, CultureInfo.InvariantCulture)) + "';};(" + ClientSideEvents.SelectedIndexChanged + ")(s,{});";
                if (AutoPostBackScript != null || changed.Length > 0)
                    writer.AddAttribute(HtmlTextWriterAttribute.Onclick, changed + AutoPostBackScript);
                writer.RenderBeginTag(HtmlTextWriterTag.Input);
                writer.RenderEndTag();
                writer.AddAttribute(HtmlTextWriterAttribute.For, ClientID + "_RB" + i);
                writer.RenderBeginTag(HtmlTextWriterTag.Label);
                writer.WriteEncodedText(Items[i].Text ?? string.Empty);
                writer.RenderEndTag();
                if (RepeatDirection == RepeatDirection.Vertical)
                    writer.WriteBreak();
            }
        }
    }

    static class ListRendering
    {
        public static void RenderOptions(HtmlTextWriter writer, ListEditItemCollection items, Func<int, bool> isSelected)
        {
            for (int i = 0; i < items.Count; i++)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Value, i.ToString(CultureInfo.InvariantCulture));
                if (isSelected(i))
                    writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.WriteEncodedText(items[i].Text ?? string.Empty);
                writer.RenderEndTag();
            }
        }

        /// <summary>
        /// Writes the client's PerformCallback(arg) for a list editor with a Callback handler: the
        /// callback's result (the editor rendered again) replaces the editor, then EndCallback runs.
        /// </summary>
        public static void RenderPerformCallback(ASPxEdit edit, HtmlTextWriter writer)
        {
            if (edit.Page == null)
                return;
            string name = HttpUtility.JavaScriptStringEncode(edit.ClientObjectName);
            string endCallback = edit.ClientSideEvents.EndCallback;
            writer.Write("<script type=\"text/javascript\">window[\"" + name + "\"].PerformCallback=function(arg){"
                + edit.GetCallbackScript("arg",
                    "function(r){" + ASPxWebControl.ReplaceElementScript(edit.ClientID)
                    + (endCallback.Length > 0 ? "(" + endCallback + ")(window['" + name + "'],{});" : string.Empty) + "}")
                + ";};</script>");
        }
    }

    /// <summary>
    /// A drop-down list: renders a select of its items, posts the selected index with the item's
    /// value ($VI) and text ($TI); its Text is the selected item's text. The client's
    /// PerformCallback(arg) raises Callback and the re-rendered box replaces the old one.
    /// </summary>
    public class ASPxComboBox : ASPxDropDownEditBase
    {
        static readonly object EventSelectedIndexChanged = new object();
        readonly ListEditData data = new ListEditData();

        public event CallbackEventHandlerBase Callback;

        public event EventHandler SelectedIndexChanged
        {
            add { Events.AddHandler(EventSelectedIndexChanged, value); }
            remove { Events.RemoveHandler(EventSelectedIndexChanged, value); }
        }

        public ListEditItemCollection Items { get { return data.Items; } }
        public ListBoxColumnCollection Columns { get { return data.Columns; } }
        public object DataSource { get { return data.DataSource; } set { data.DataSource = value; } }
        public string DataSourceID { get { return data.DataSourceID; } set { data.DataSourceID = value; } }
        public string DataMember { get { return data.DataMember; } set { data.DataMember = value; } }
        public string TextField { get { return data.TextField; } set { data.TextField = value; } }
        public string ValueField { get { return data.ValueField; } set { data.ValueField = value; } }
        public string ImageUrlField { get { return data.ImageUrlField; } set { data.ImageUrlField = value; } }
        public string TextFormatString { get { return data.TextFormatString; } set { data.TextFormatString = value; } }
        [System.ComponentModel.TypeConverter(typeof(ValueTypeConverter))]
        public Type ValueType { get { return data.ValueType; } set { data.ValueType = value; } }
        /// <summary>
        /// IncrementalFilteringMode, EnableIncrementalFiltering and EnableCallbackMode are only
        /// stored in this stub. DevExpress's combo box uses them to filter its items as the user
        /// types and to load items on demand.
        /// </summary>
        public IncrementalFilteringMode IncrementalFilteringMode { get; set; }
        public bool EnableIncrementalFiltering { get; set; }
        public bool EnableCallbackMode { get; set; }
        /// <summary>
        /// This stub always renders a select, so free text cannot be typed and DropDown only
        /// changes what Value falls back to. DevExpress's combo box accepts typed text that matches
        /// no item in that style.
        /// </summary>
        public DropDownStyle DropDownStyle { get; set; }

        public int SelectedIndex
        {
            get { object o = ViewState["SelectedIndex"]; int i = o == null ? -1 : (int)o; return i < Items.Count ? i : -1; }
            set
            {
                ViewState["SelectedIndex"] = value;
                for (int i = 0; i < Items.Count; i++)
                    Items[i].Selected = i == value;
                if (value >= 0 && value < Items.Count)
                    base.Text = Items[value].Text;
                else if (value < 0)
                    base.Text = string.Empty;
            }
        }

        public ListEditItem SelectedItem
        {
            get { int i = SelectedIndex; return i < 0 ? null : Items[i]; }
            set { SelectedIndex = value == null ? -1 : Items.IndexOf(value); }
        }

        public override string Text
        {
            get { var item = SelectedItem; return item != null ? item.Text : base.Text; }
            set { base.Text = value; SelectedIndex = Items.IndexOfText(value); if (SelectedIndex < 0) base.Text = value ?? string.Empty; }
        }

        public override object Value
        {
            get { var item = SelectedItem; return item != null ? data.ConvertValue(item.Value) : postedValue != null ? data.ConvertValue(postedValue) : (DropDownStyle == DropDownStyle.DropDown && base.Text.Length > 0 ? base.Text : null); }
            set { SelectedIndex = Items.IndexOfValue(data.ConvertValue(value)); postedValue = Items.Count == 0 && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : null; }
        }

        // The value posted with an item the view state does not hold (a callback listed the items), or set before the items
        // were bound: selected when they are bound.
        string postedValue;

        public override void DataBind()
        {
            OnDataBinding(EventArgs.Empty);
            DataBindItems();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            data.Watch(this);
        }

        protected override void OnPreRender(EventArgs e)
        {
            if (data.RequiresDataBinding)
                DataBind();
            base.OnPreRender(e);
        }

        /// <summary>Fills the items from the data source, keeping the selected value.</summary>
        public void DataBindItems()
        {
            object value = Value;
            data.DataBind(this);
            postedValue = null;
            if (value != null)
                SelectedIndex = Items.IndexOfValue(value);
        }

        protected override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            int index, previous = viewStateIndex ?? SelectedIndex;
            viewStateIndex = null;
            // Items a callback bound are not in view state: the list binds again to find the posted one.
            if (data.RequiresDataBinding && int.TryParse(postCollection[postDataKey], out index) && index >= Items.Count)
                DataBind();
            if (int.TryParse(postCollection[postDataKey], out index) && index >= Items.Count && !string.IsNullOrEmpty(postCollection[UniqueID + "$VI"]))
            {
                postedValue = postCollection[UniqueID + "$VI"];
                base.Text = postCollection[UniqueID + "$TI"] ?? string.Empty;
            }
            if (!int.TryParse(postCollection[postDataKey], out index) || index == previous)
                return false;
            SelectedIndex = index;
            return true;
        }

        protected override void OnValueChanged(EventArgs e)
        {
            base.OnValueChanged(e);
            var handler = (EventHandler)Events[EventSelectedIndexChanged];
            if (handler != null)
                handler(this, e);
        }

        protected override void RenderEditor(HtmlTextWriter writer)
        {
            AddInputAttributes(writer);
            writer.RenderBeginTag(HtmlTextWriterTag.Select);
            if (SelectedIndex < 0)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Value, "-1");
                writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.WriteEncodedText(NullText ?? string.Empty);
                writer.RenderEndTag();
            }
            ListRendering.RenderOptions(writer, Items, i => i == SelectedIndex);
            writer.RenderEndTag();
        }

        protected override void RaiseCallbackEvent(string eventArgument)
        {
            if (Callback != null)
                Callback(this, new CallbackEventArgsBase(eventArgument));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // A callback renders its panel without PreRender (Mono's page skips it): a list bound by DataSourceID binds
            // here then, after the callback has set what its data source's Selecting reads.
            if (data.RequiresDataBinding)
                DataBind();
            base.Render(writer);
            if (Page != null)
                writer.Write("<input type=\"hidden\" name=\"" + UniqueID + "$VI\" id=\"" + ClientID + "_VI\" value=\"" + HttpUtility.HtmlAttributeEncode(Convert.ToString(SelectedItem != null ? SelectedItem.Value : null, CultureInfo.InvariantCulture)) + "\" />"
                    + "<input type=\"hidden\" name=\"" + UniqueID + "$TI\" id=\"" + ClientID + "_TI\" value=\"" + HttpUtility.HtmlAttributeEncode(SelectedItem != null ? SelectedItem.Text : string.Empty) + "\" />"
                    + "<input type=\"hidden\" name=\"" + UniqueID + "$P\" value=\"" + HttpUtility.HtmlAttributeEncode(DataHelper.SelectParametersState(this, DataSourceID)) + "\" />"
                    + "<script type=\"text/javascript\">(function(c,v){c.GetValue=function(){var e=document.getElementById('" + ClientID + "_I'),k=e?parseInt(e.value,10):-1;return k>=0?v[k]:null;};"
                    // The posted value and text are set first (a capturing listener), so the box's change handlers post them.
                    + "var s=document.getElementById('" + ClientID + "_I'),h=document.getElementById('" + ClientID + "_VI'),t=document.getElementById('" + ClientID + "_TI');"
                    + "if(s&&h)s.addEventListener('change',function(){h.value=c.GetValue()||'';t.value=parseInt(s.value,10)>=0?s.options[s.selectedIndex].text:'';},true);})(window[\""
                    + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "\"]," + new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(Items.Select(i => Convert.ToString(i.Value, CultureInfo.InvariantCulture)).ToArray()) + ");</script>");
            if (Callback != null)
                ListRendering.RenderPerformCallback(this, writer);
        }

        protected override object SaveViewState()
        {
            return new Pair(base.SaveViewState(), Items.SaveState());
        }

        // The item selected in the view state, while the posted one is applied early.
        int? viewStateIndex;

        protected override void LoadViewState(object savedState)
        {
            var pair = (Pair)savedState;
            base.LoadViewState(pair.First);
            if (pair.Second != null)
                Items.LoadState(pair.Second);
            // The list keeps the items it showed, which a callback may have listed: its data source reads them again.
            if (Page != null && Page.IsPostBack && DataHelper.LoadSelectParametersState(this, DataSourceID, Page.Request.Form[UniqueID + "$P"]))
                data.DataBind(this);
            // The posted item is taken with the view state, as the grid takes its client state, so that in a control loaded
            // late the data sources read during Load (a grid binds then) see the user's choice; LoadPostData still reports it.
            int index;
            if (Page != null && Page.IsPostBack && int.TryParse(Page.Request.Form[UniqueID], out index) && index != SelectedIndex && index < Items.Count)
            {
                viewStateIndex = SelectedIndex;
                SelectedIndex = index;
            }
        }
    }

    public enum DropDownStyle { DropDownList, DropDown }

    /// <summary>A date box: the text is the date in the current culture's short date form.</summary>
    public class ASPxDateEdit : ASPxDropDownEditBase
    {
        public ASPxDateEdit()
        {
            MinDate = DateTime.MinValue;
            MaxDate = DateTime.MaxValue;
        }

        /// <summary>
        /// This stub renders no calendar drop-down, unlike DevExpress's date edit, so MinDate and
        /// MaxDate take effect only in Validate.
        /// </summary>
        public DateTime MinDate { get; set; }
        public DateTime MaxDate { get; set; }
        public string EditFormatString { get; set; }
        public EditFormat EditFormat { get; set; }

        string Format
        {
            get
            {
                if (!string.IsNullOrEmpty(EditFormatString))
                    return EditFormatString;
                switch (EditFormat)
                {
                    case EditFormat.DateTime: return "g";
                    case EditFormat.Time: return "t";
                    default: return "d";
                }
            }
        }

        public DateTime Date
        {
            get { object o = ViewState["Date"]; return o == null ? DateTime.MinValue : (DateTime)o; }
            set
            {
                if (value == DateTime.MinValue)
                    ViewState.Remove("Date");
                else
                    ViewState["Date"] = value;
            }
        }

        public override string Text
        {
            get { object o = ViewState["Date"]; return o == null ? string.Empty : ((DateTime)o).ToString(Format, CultureInfo.CurrentCulture); }
            set
            {
                DateTime date;
                if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                    ViewState["Date"] = date;
                else
                    ViewState.Remove("Date");
            }
        }

        public override object Value
        {
            get { return ViewState["Date"]; }
            set
            {
                if (value == null || value == DBNull.Value)
                    ViewState.Remove("Date");
                else if (value is DateTime)
                    ViewState["Date"] = (DateTime)value;
                else
                    Text = Convert.ToString(value, CultureInfo.CurrentCulture);
            }
        }

        public override void Validate()
        {
            base.Validate();
            object o = ViewState["Date"];
            if (IsValid && o != null && ((DateTime)o < MinDate || (DateTime)o > MaxDate))
            {
                IsValid = false;
                ErrorText = ValidationSettings.ErrorText;
            }
        }
    }

    public enum EditFormat { Date, DateTime, Time, Custom }

    /// <summary>A time box; DateTime holds today's date with the entered time.</summary>
    public class ASPxTimeEdit : ASPxTextBoxBase
    {
        public string EditFormatString { get; set; }
        public EditFormat EditFormat { get; set; }

        string Format { get { return string.IsNullOrEmpty(EditFormatString) ? "T" : EditFormatString; } }

        public DateTime DateTime
        {
            get { object o = ViewState["DateTime"]; return o == null ? DateTime.MinValue : (DateTime)o; }
            set { ViewState["DateTime"] = value; }
        }

        public override string Text
        {
            get { object o = ViewState["DateTime"]; return o == null ? string.Empty : ((DateTime)o).ToString(Format, CultureInfo.CurrentCulture); }
            set
            {
                DateTime time;
                if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out time))
                    ViewState["DateTime"] = DateTime.Today.Add(time.TimeOfDay);
                else
                    ViewState.Remove("DateTime");
            }
        }

        public override object Value
        {
            get { return ViewState["DateTime"]; }
            set
            {
                if (value == null || value == DBNull.Value)
                    ViewState.Remove("DateTime");
                else if (value is DateTime)
                    ViewState["DateTime"] = (DateTime)value;
                else if (value is TimeSpan)
                    ViewState["DateTime"] = DateTime.Today.Add((TimeSpan)value);
                else
                    Text = Convert.ToString(value, CultureInfo.CurrentCulture);
            }
        }
    }

    public enum SpinEditNumberType { Float, Integer }

    /// <summary>A number box; Number/Value hold the parsed decimal (null when empty).</summary>
    public class ASPxSpinEdit : ASPxTextBoxBase
    {
        /// <summary>
        /// This stub renders no spin buttons, unlike DevExpress's spin edit, so Increment and
        /// NumberType are only stored; only MinValue and MaxValue act, and only in Validate.
        /// </summary>
        public decimal MinValue { get; set; }
        public decimal MaxValue { get; set; }
        public SpinEditNumberType NumberType { get; set; }
        public decimal Increment { get; set; }

        public decimal Number
        {
            get { object o = Value; return o == null ? 0m : (decimal)o; }
            set { Value = value; }
        }

        public override object Value
        {
            get
            {
                decimal number;
                return decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out number) ? (object)number : null;
            }
            set { Text = value == null || value == DBNull.Value ? string.Empty : Convert.ToDecimal(value, CultureInfo.CurrentCulture).ToString(CultureInfo.CurrentCulture); }
        }

        public override void Validate()
        {
            base.Validate();
            object o = Value;
            if (IsValid && Text.Length > 0 && (o == null || (MaxValue > MinValue && ((decimal)o < MinValue || (decimal)o > MaxValue))))
            {
                IsValid = false;
                ErrorText = ValidationSettings.ErrorText;
            }
        }
    }

    /// <summary>A check box; posts "on" when checked.</summary>
    public class ASPxCheckBox : ASPxEdit
    {
        static readonly object EventCheckedChanged = new object();

        public event EventHandler CheckedChanged
        {
            add { Events.AddHandler(EventCheckedChanged, value); }
            remove { Events.RemoveHandler(EventCheckedChanged, value); }
        }

        public string Text
        {
            get { return (string)ViewState["Text"] ?? string.Empty; }
            set { ViewState["Text"] = value; }
        }

        public bool Checked
        {
            get { object o = ViewState["Checked"]; return o != null && (bool)o; }
            set { ViewState["Checked"] = value; }
        }

        public override object Value
        {
            get { return Checked; }
            set { Checked = value != null && value != DBNull.Value && Convert.ToBoolean(value, CultureInfo.InvariantCulture); }
        }

        protected override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            bool posted = postCollection[postDataKey] != null;
            if (posted == Checked)
                return false;
            Checked = posted;
            return true;
        }

        /// <summary>Adds the client member GetChecked to the client object.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (Page != null)
                writer.Write("<script type=\"text/javascript\">(function(c,i){c.GetChecked=function(){var e=document.getElementById(i);return !!e&&e.checked;};})(window[\""
                    + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "\"],'" + ClientID + "_I');</script>");
        }

        protected override void OnValueChanged(EventArgs e)
        {
            base.OnValueChanged(e);
            var handler = (EventHandler)Events[EventCheckedChanged];
            if (handler != null)
                handler(this, e);
        }

        protected override void RenderEditor(HtmlTextWriter writer)
        {
            AddInputAttributes(writer);
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
            if (Checked)
                writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
            if (Text.Length > 0)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.For, ClientID + "_I");
                writer.RenderBeginTag(HtmlTextWriterTag.Label);
                writer.WriteEncodedText(Text);
                writer.RenderEndTag();
            }
        }
    }

    /// <summary>Base of display-only editors (label, hyperlink).</summary>
    public abstract class ASPxStaticEdit : ASPxEditBase
    {
        protected ASPxStaticEdit() : base(HtmlTextWriterTag.Span) { }
        protected ASPxStaticEdit(HtmlTextWriterTag tag) : base(tag) { }

        public bool EncodeHtml
        {
            get { object o = ViewState["EncodeHtml"]; return o == null || (bool)o; }
            set { ViewState["EncodeHtml"] = value; }
        }

        protected void WriteText(HtmlTextWriter writer, string text)
        {
            if (EncodeHtml)
                writer.WriteEncodedText(text ?? string.Empty);
            else
                writer.Write(text);
        }
    }

    /// <summary>
    /// A label; it keeps its text in a hidden field of the form, so a text set in a callback comes back with the next
    /// request (the composition screen reads its composition id back from lblRuleId).
    /// </summary>
    public class ASPxLabel : ASPxStaticEdit, IPostBackDataHandler
    {
        public string Text
        {
            get { return (string)ViewState["Text"] ?? string.Empty; }
            set { ViewState["Text"] = value; }
        }

        public string AssociatedControlID { get; set; }
        public bool Wrap { get; set; }

        public override object Value
        {
            get { return Text; }
            set { Text = value == null ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture); }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            WriteText(writer, Text);
            writer.Write("<input type=\"hidden\" name=\"" + UniqueID + "\" value=\"" + HttpUtility.HtmlAttributeEncode(Text) + "\" />");
        }

        /// <summary>Adds the client members GetText and SetText (the shown text and its hidden field).</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (Page != null)
                writer.Write("<script type=\"text/javascript\">(function(c,i){c.GetText=function(){var e=document.getElementById(i);return e?e.lastChild.value:'';};"
                    + "c.SetText=function(t){var e=document.getElementById(i);if(!e)return;var h=e.lastChild;h.value=t;e.textContent=t;e.appendChild(h);};})(window[\""
                    + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "\"],'" + ClientID + "');</script>");
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string text = postCollection[postDataKey];
            if (text != null)
                Text = text;
            return false;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent() { }
    }

    public class ASPxHyperLink : ASPxStaticEdit
    {
        readonly ClientSideEvents clientSideEvents = new ClientSideEvents();

        public ASPxHyperLink() : base(HtmlTextWriterTag.A) { }

        public ClientSideEvents ClientSideEvents { get { return clientSideEvents; } }

        public string Text
        {
            get { return (string)ViewState["Text"] ?? string.Empty; }
            set { ViewState["Text"] = value; }
        }

        public string NavigateUrl
        {
            get { return (string)ViewState["NavigateUrl"] ?? string.Empty; }
            set { ViewState["NavigateUrl"] = value; }
        }

        public string Target { get; set; }
        public string ImageUrl { get; set; }
        public string Cursor { get; set; }
        public Unit ImageWidth { get; set; }
        public Unit ImageHeight { get; set; }

        public override object Value
        {
            get { return NavigateUrl; }
            set { NavigateUrl = value == null ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture); }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            if (NavigateUrl.Length > 0 && Enabled)
                writer.AddAttribute(HtmlTextWriterAttribute.Href, ResolveClientUrl(NavigateUrl));
            if (!string.IsNullOrEmpty(Target))
                writer.AddAttribute(HtmlTextWriterAttribute.Target, Target);
            if (!string.IsNullOrEmpty(Cursor))
                writer.AddStyleAttribute(HtmlTextWriterStyle.Cursor, Cursor);
            if (clientSideEvents.Click.Length > 0)
                writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "(" + clientSideEvents.Click + ")(window['" + ClientObjectName + "'], {});");
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(ImageUrl))
                new ImageProperties { Url = ResolveClientUrl(ImageUrl), Width = ImageWidth, Height = ImageHeight, AlternateText = Text }.Render(writer);
            else
                WriteText(writer, Text);
        }
    }

    /// <summary>A button: posts back and raises Click when AutoPostBack, otherwise runs only its client Click.</summary>
    public class ASPxButton : ASPxWebControl, IPostBackEventHandler
    {
        readonly ClientSideEvents clientSideEvents = new ClientSideEvents();
        readonly ImageProperties image = new ImageProperties();

        public ASPxButton() : base(HtmlTextWriterTag.Input) { }

        public event EventHandler Click;

        public ClientSideEvents ClientSideEvents { get { return clientSideEvents; } }
        public ImageProperties Image { get { return image; } }

        public string Text
        {
            get { return (string)ViewState["Text"] ?? string.Empty; }
            set { ViewState["Text"] = value; }
        }

        public bool AutoPostBack
        {
            get { object o = ViewState["AutoPostBack"]; return o == null || (bool)o; }
            set { ViewState["AutoPostBack"] = value; }
        }

        public bool CausesValidation
        {
            get { object o = ViewState["CausesValidation"]; return o == null || (bool)o; }
            set { ViewState["CausesValidation"] = value; }
        }

        public string ValidationGroup
        {
            get { return (string)ViewState["ValidationGroup"] ?? string.Empty; }
            set { ViewState["ValidationGroup"] = value; }
        }

        public bool UseSubmitBehavior
        {
            get { object o = ViewState["UseSubmitBehavior"]; return o == null || (bool)o; }
            set { ViewState["UseSubmitBehavior"] = value; }
        }

        public string ImageUrl { get { return image.Url; } set { image.Url = value; } }
        public ImagePosition ImagePosition { get; set; }
        public Unit ImageSpacing { get; set; }
        public string CommandName { get; set; }
        public string CommandArgument { get; set; }
        /// <summary>
        /// Checked and GroupName are only stored in this stub. DevExpress's button uses them to
        /// render a pressed state and to group check-like buttons.
        /// </summary>
        public bool Checked { get; set; }
        public string GroupName { get; set; }
        public bool Wrap { get; set; }
        public string Cursor { get; set; }
        public bool EnableDefaultAppearance { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, AutoPostBack && UseSubmitBehavior ? "submit" : "button");
            if (!string.IsNullOrEmpty(Cursor))
                writer.AddStyleAttribute(HtmlTextWriterStyle.Cursor, Cursor);
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
            if (!ClientEnabled)
                writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
            if (!image.IsEmpty)
                writer.AddStyleAttribute(HtmlTextWriterStyle.BackgroundImage, "url(" + ResolveClientUrl(image.Url ?? string.Empty) + ")");
            string onclick = string.Empty;
            if (clientSideEvents.Click.Length > 0)
                onclick = "var e={processOnServer:true};(" + clientSideEvents.Click + ")(window['" + ClientObjectName + "'],e);if(!e.processOnServer)return false;";
            if (AutoPostBack && !UseSubmitBehavior && Page != null)
                onclick += Page.ClientScript.GetPostBackEventReference(this, string.Empty) + ";return false;";
            if (onclick.Length > 0)
                writer.AddAttribute(HtmlTextWriterAttribute.Onclick, onclick);
            base.AddAttributesToRender(writer);
        }

        /// <summary>Adds the client members GetText and GetMainElement to the client object.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (Page != null)
                writer.Write("<script type=\"text/javascript\">(function(c,i){c.GetMainElement=function(){return document.getElementById(i);};c.GetText=function(){var e=c.GetMainElement();return e?e.value:'';};})(window[\""
                    + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "\"],'" + ClientID + "');</script>");
        }

        void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
        {
            if (CausesValidation && Page != null)
            {
                Page.Validate(ValidationGroup);
                if (!ASPxEdit.ValidateEditorsInContainer(Page, ValidationGroup.Length == 0 ? null : ValidationGroup))
                    return;
            }
            OnClick(EventArgs.Empty);
        }

        protected virtual void OnClick(EventArgs e)
        {
            if (Click != null)
                Click(this, e);
        }
    }

    /// <summary>Editor settings of a grid or tree column (used for its edit cell).</summary>
    public class EditPropertiesBase
    {
        readonly ValidationSettings validationSettings = new ValidationSettings();
        readonly ClientSideEvents clientSideEvents = new ClientSideEvents();

        public EditPropertiesBase() { ConvertEmptyStringToNull = true; }

        public ValidationSettings ValidationSettings { get { return validationSettings; } }
        public ClientSideEvents ClientSideEvents { get { return clientSideEvents; } }
        public string DisplayFormatString { get; set; }
        public string NullText { get; set; }
        public Unit Width { get; set; }
        /// <summary>False: an empty text of the cell's editor is the value "" (not null) in the grid's NewValues.</summary>
        public bool ConvertEmptyStringToNull { get; set; }

        /// <summary>Creates the editor that edits a cell of this kind.</summary>
        public virtual ASPxEdit CreateEditor()
        {
            return new ASPxTextBox();
        }
    }

    public class TextBoxProperties : EditPropertiesBase
    {
        public int MaxLength { get; set; }
        public bool Password { get; set; }

        public override ASPxEdit CreateEditor()
        {
            return new ASPxTextBox { MaxLength = MaxLength, Password = Password };
        }
    }

    public class MemoProperties : EditPropertiesBase
    {
        public int Rows { get; set; }

        public override ASPxEdit CreateEditor()
        {
            return new ASPxMemo { Rows = Rows };
        }
    }

    public class CheckBoxProperties : EditPropertiesBase
    {
        public override ASPxEdit CreateEditor()
        {
            return new ASPxCheckBox();
        }
    }

    public class DateEditProperties : EditPropertiesBase
    {
        public string EditFormatString { get; set; }

        public override ASPxEdit CreateEditor()
        {
            return new ASPxDateEdit { EditFormatString = EditFormatString };
        }
    }

    public class SpinEditProperties : EditPropertiesBase
    {
        public decimal MinValue { get; set; }
        public decimal MaxValue { get; set; }
        public SpinEditNumberType NumberType { get; set; }

        public override ASPxEdit CreateEditor()
        {
            return new ASPxSpinEdit { MinValue = MinValue, MaxValue = MaxValue, NumberType = NumberType };
        }
    }

    /// <summary>Combo box settings of a column: its items or data source.</summary>
    public class ComboBoxProperties : EditPropertiesBase
    {
        readonly ListEditData data = new ListEditData();

        public ListEditItemCollection Items { get { return data.Items; } }
        public ListBoxColumnCollection Columns { get { return data.Columns; } }
        public object DataSource { get { return data.DataSource; } set { data.DataSource = value; } }
        public string DataSourceID { get { return data.DataSourceID; } set { data.DataSourceID = value; } }
        public string TextField { get { return data.TextField; } set { data.TextField = value; } }
        public string ValueField { get { return data.ValueField; } set { data.ValueField = value; } }
        public string TextFormatString { get { return data.TextFormatString; } set { data.TextFormatString = value; } }
        [System.ComponentModel.TypeConverter(typeof(ValueTypeConverter))]
        public Type ValueType { get { return data.ValueType; } set { data.ValueType = value; } }
        public IncrementalFilteringMode IncrementalFilteringMode { get; set; }
        public DropDownStyle DropDownStyle { get; set; }

        public override ASPxEdit CreateEditor()
        {
            var combo = new ASPxComboBox
            {
                DataSource = DataSource,
                DataSourceID = DataSourceID,
                TextField = TextField,
                ValueField = ValueField,
                TextFormatString = TextFormatString,
                ValueType = ValueType,
                IncrementalFilteringMode = IncrementalFilteringMode,
                DropDownStyle = DropDownStyle
            };
            foreach (var item in Items)
                combo.Items.Add(item.Text, item.Value, item.ImageUrl);
            foreach (var column in Columns)
                combo.Columns.Add(column.FieldName, column.Caption, column.Width);
            return combo;
        }

        /// <summary>The display text of a cell value: the text of the item with that value.</summary>
        public string GetDisplayText(Control owner, object value)
        {
            if (Items.Count == 0 && (DataSource != null || !string.IsNullOrEmpty(DataSourceID)))
                data.DataBind(owner);
            var item = Items.FindByValue(value);
            return item != null ? item.Text : DataHelper.Format(value);
        }
    }
}
