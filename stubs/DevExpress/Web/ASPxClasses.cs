// Stands in for DevExpress ASPxClasses (DevExpress.Web.ASPxClasses): the base web control, callbacks,
// styles, images and the small settings objects the ASPx controls share. Plain HTML, no DevExpress client script.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxClasses
{
    /// <summary>
    /// Base of every ASPx control: client instance name, client visibility, custom JS properties,
    /// and callbacks through ASP.NET's ICallbackEventHandler (the callback result is the control's
    /// rendered HTML unless a subclass gives another result).
    /// </summary>
    public abstract class ASPxWebControl : WebControl, ICallbackEventHandler
    {
        readonly Dictionary<string, object> jsProperties = new Dictionary<string, object>();
        Paddings paddings;
        Border border;

        protected ASPxWebControl() : base(HtmlTextWriterTag.Div) { }
        protected ASPxWebControl(HtmlTextWriterTag tag) : base(tag) { }

        public event EventHandler BeforeGetCallbackResult;
        public event CustomJSPropertiesEventHandler CustomJSProperties;

        public string ClientInstanceName
        {
            get { return (string)ViewState["ClientInstanceName"] ?? string.Empty; }
            set { ViewState["ClientInstanceName"] = value; }
        }

        public bool ClientVisible
        {
            get { object o = ViewState["ClientVisible"]; return o == null || (bool)o; }
            set { ViewState["ClientVisible"] = value; }
        }

        public bool ClientEnabled
        {
            get { object o = ViewState["ClientEnabled"]; return o == null || (bool)o; }
            set { ViewState["ClientEnabled"] = value; }
        }

        public bool EnableCallBacks
        {
            get { object o = ViewState["EnableCallBacks"]; return o == null || (bool)o; }
            set { ViewState["EnableCallBacks"] = value; }
        }

        public bool EnableClientSideAPI { get; set; }
        public bool EnableAnimation { get; set; }
        public string Theme { get; set; }

        public Dictionary<string, object> JSProperties { get { return jsProperties; } }

        public Paddings Paddings { get { return paddings ?? (paddings = new Paddings()); } }

        public Border Border { get { return border ?? (border = new Border()); } }

        /// <summary>True while this control is answering its own callback.</summary>
        public bool IsCallback
        {
            get
            {
                if (Page == null || !Page.IsCallback)
                    return false;
                string target = Page.Request.Params["__CALLBACKID"];
                return target == null || target == UniqueID;
            }
        }

        /// <summary>The name client script uses for this control.</summary>
        public string ClientObjectName
        {
            get { return string.IsNullOrEmpty(ClientInstanceName) ? ClientID : ClientInstanceName; }
        }

        /// <summary>Starts the result of a callback that sends the browser to the address after it (see GetCallbackScript).</summary>
        const string CallbackRedirect = "redirect:";

        /// <summary>
        /// Sends the browser to url. During a callback the result names the address and the callback script goes there
        /// (the browser's request object would follow a redirect header itself and leave the page as it is).
        /// </summary>
        public static void RedirectOnCallback(string url)
        {
            HttpContext context = HttpContext.Current;
            if (context == null)
                return;
            var page = context.Handler as Page;
            if (page != null && page.IsCallback)
            {
                context.Response.Clear();
                context.Response.Write("0|" + CallbackRedirect + page.ResolveUrl(url));
                context.Response.Flush();
                context.Response.SuppressContent = true;
            }
            else
                context.Response.Redirect(url, false);
            context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>Makes sure the page carries ASP.NET's postback and callback script.</summary>
        public static void RegisterBaseScript(Page page)
        {
            if (page == null)
                return;
            page.ClientScript.GetPostBackEventReference(page, string.Empty);
            // Asking for a callback reference registers System.Web's own callback script, which Mono's System.Web
            // holds as webform.js (WebForms.js, as .NET names it, is not there and answers 404).
            page.ClientScript.GetCallbackEventReference(page.UniqueID, "null", "null", "null", "null", true);
            // ASPxClientEdit.ValidateEditorsInContainerById(id[, group, invisibleToo]) checks the required and
            // regular-expression settings of the editors inside the element (written on their inputs by ASPxEdit),
            // shows or clears each one's error text, and tells whether all are valid.
            page.ClientScript.RegisterClientScriptBlock(typeof(ASPxWebControl), "ASPxClientEdit",
                "window.ASPxClientEdit={ValidateEditorsInContainerById:function(id,group,invisible){var c=document.getElementById(id),ok=true;if(!c)return true;"
                + "var l=c.querySelectorAll('[data-required],[data-regex]');for(var i=0;i<l.length;i++){var e=l[i],v=e.value||'',m=null,r=e.getAttribute('data-regex');"
                + "if(!invisible&&!e.offsetParent||group!=null&&(e.getAttribute('data-group')||'')!=group)continue;"
                + "if(e.hasAttribute('data-required')&&v.length==0)m=e.getAttribute('data-required');else if(r&&v.length>0&&!new RegExp('^(?:'+r+')$').test(v))m=e.getAttribute('data-regex-error');"
                + "var s=e.parentNode.querySelector('.dxeErrorCell');if(m!=null){ok=false;if(!s){s=document.createElement('span');s.className='dxeErrorCell';e.parentNode.appendChild(s);}s.textContent=m;}"
                + "else if(s)s.parentNode.removeChild(s);}return ok;}};"
                // Runs a script that came with a callback's result (046 ActionListButton writes its init script so).
                + "window.__registerDynamicScript=function(f){f();};", true);
        }

        // A callback's error is its whole answer: Mono's page writes the error and then the control's result after it,
        // so the error is kept here and thrown again when the result is asked for (the page then answers the error alone).
        Exception callbackError;

        void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
        {
            try
            {
                RaiseCallbackEvent(eventArgument);
            }
            catch (Exception ex)
            {
                callbackError = ex;
            }
        }

        string ICallbackEventHandler.GetCallbackResult()
        {
            if (callbackError != null)
                throw callbackError;
            OnBeforeGetCallbackResult(EventArgs.Empty);
            return GetCallbackResult();
        }

        protected virtual void RaiseCallbackEvent(string eventArgument) { }

        protected virtual string GetCallbackResult()
        {
            return RenderToString(this);
        }

        protected virtual void OnBeforeGetCallbackResult(EventArgs e)
        {
            if (BeforeGetCallbackResult != null)
                BeforeGetCallbackResult(this, e);
        }

        /// <summary>
        /// Client script that starts a callback to this control with the argument held in the script
        /// expression argExpression; onResult is a function(r) given the callback result, onError script run
        /// before a failed callback's message is shown. The form's current values are collected again first,
        /// so the server sees what the user typed. onResult runs after Mono's webform.js has retired the
        /// callback: a callback started from within its handler would otherwise have the finished one handled
        /// again, over and over (its XMLHttpRequest's open runs the handler of every pending callback).
        /// Each callback is counted in flight (see InCallbackScript) until its result has been handled or its error came back.
        /// </summary>
        protected internal string GetCallbackScript(string argExpression, string onResult, string onError = "")
        {
            if (Page == null)
                return string.Empty;
            string pending = PendingCallbacks;
            return "window.dxPendingCallbacks=window.dxPendingCallbacks||{};" + pending + "=(" + pending + "||0)+1;"
                + "__theFormPostData='';__theFormPostCollection=[];WebForm_InitCallback();"
                + Page.ClientScript.GetCallbackEventReference(this, argExpression,
                    "function(r){if(r.indexOf('" + CallbackRedirect + "')==0){window.location=r.substring(" + CallbackRedirect.Length + ");return;}setTimeout(function(){try{(" + onResult + ")(r);}finally{" + pending + "--;}},0);}",
                    "null", "function(m){" + pending + "--;" + onError + "alert(m);}", true);
        }

        string PendingCallbacks
        {
            get { return "window.dxPendingCallbacks['" + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "']"; }
        }

        /// <summary>Script of the client object's InCallback: true while a callback of the control is in flight (a new client object
        /// comes with each callback's result, so the count is kept beside it).</summary>
        internal string InCallbackScript()
        {
            return "window['" + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "'].InCallback=function(){return !!window.dxPendingCallbacks&&" + PendingCallbacks + ">0;};";
        }

        /// <summary>
        /// Script of a callback result handler (given r, the rendered control) that puts r in place of the element with the
        /// client id and runs the scripts r holds (client objects, their members, Init handlers), which the browser does not run.
        /// </summary>
        internal static string ReplaceElementScript(string clientId)
        {
            return "var d=document.getElementById('" + clientId + "');if(d){d.outerHTML=r;var t=document.createElement('template');t.innerHTML=r;"
                + "var c=t.content.querySelectorAll('script');for(var i=0;i<c.length;i++){try{(0,eval)(c[i].text);}catch(x){}}}";
        }

        /// <summary>Script that runs the given client EndCallback handler (given the control's new client object) after a callback
        /// result replaced the control; none when no handler is given.</summary>
        internal string EndCallbackScript(string endCallback)
        {
            return endCallback.Length > 0 ? "(" + endCallback + ")(window['" + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "'],{});" : string.Empty;
        }

        protected string GetPostBackScript(string argument)
        {
            if (Page == null)
                return string.Empty;
            return Page.ClientScript.GetPostBackEventReference(this, argument);
        }

        internal static string RenderToString(Control control)
        {
            using (var sw = new StringWriter(CultureInfo.InvariantCulture))
            using (var writer = new HtmlTextWriter(sw))
            {
                control.RenderControl(writer);
                return sw.ToString();
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // The element carries the client id also when the control has no ID, as client script finds it by its client object's name.
            bool automaticId = ID == null;
            base.AddAttributesToRender(writer);
            if (automaticId)
                writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            if (!ClientVisible)
                writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            if (paddings != null)
                paddings.AddStyleAttributes(writer);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            RenderClientObject(writer);
        }

        /// <summary>Writes the client object: its name and the cp* JS properties.</summary>
        protected void RenderClientObject(HtmlTextWriter writer)
        {
            if (CustomJSProperties != null)
            {
                var args = new CustomJSPropertiesEventArgs(jsProperties);
                CustomJSProperties(this, args);
            }
            var state = new Dictionary<string, object>();
            foreach (var property in jsProperties)
                state[property.Key] = ToClientValue(property.Value);
            // As DevExpress's client name, the element's id (ClientID) even when the object goes by its ClientInstanceName.
            state["name"] = ClientID;
            state["id"] = ClientID;
            var json = new JavaScriptSerializer().Serialize(state);
            writer.Write("<script type=\"text/javascript\">window[\"" + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "\"]=" + json + ";</script>");
            // The client Init handler runs once the page has loaded (at once when the control came with a callback), given the client object.
            var eventsProperty = GetType().GetProperty("ClientSideEvents", typeof(ClientSideEvents));
            var events = eventsProperty == null ? null : eventsProperty.GetValue(this, null) as ClientSideEvents;
            if (events != null && events.Init.Length > 0)
                writer.Write("<script type=\"text/javascript\">(function(f){if(document.readyState=='complete')f();else window.addEventListener('load',f);})(function(){try{(" + events.Init + ")(window[\""
                    + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "\"],{});}catch(x){}});</script>");
        }

        /// <summary>A dictionary goes to the client as an object keyed by the texts of its keys (a Hashtable of ids, say).</summary>
        static object ToClientValue(object value)
        {
            var dictionary = value as IDictionary;
            if (dictionary == null)
                return value;
            var result = new Dictionary<string, object>();
            foreach (DictionaryEntry entry in dictionary)
                result[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = ToClientValue(entry.Value);
            return result;
        }
    }

    /// <summary>ASPx control bound to a data source (DataSource object or DataSourceID).</summary>
    public abstract class ASPxDataWebControl : ASPxWebControl
    {
        object dataSource;

        protected ASPxDataWebControl() { }
        protected ASPxDataWebControl(HtmlTextWriterTag tag) : base(tag) { }

        public event EventHandler DataBound;
        public event EventHandler BeforePerformDataSelect;

        public virtual object DataSource
        {
            get { return dataSource; }
            set { dataSource = value; }
        }

        public string DataSourceID
        {
            get { return (string)ViewState["DataSourceID"] ?? string.Empty; }
            set
            {
                bool changed = (value ?? string.Empty) != DataSourceID;
                ViewState["DataSourceID"] = value;
                if (changed)
                    OnDataSourceIDChanged();
            }
        }

        /// <summary>Another data source control is named: rows read from the former one are dropped.</summary>
        protected virtual void OnDataSourceIDChanged() { }

        public string DataMember
        {
            get { return (string)ViewState["DataMember"] ?? string.Empty; }
            set { ViewState["DataMember"] = value; }
        }

        public override void DataBind()
        {
            OnDataBinding(EventArgs.Empty);
            PerformDataBinding(SelectData());
            if (DataBound != null)
                DataBound(this, EventArgs.Empty);
        }

        /// <summary>True when a data source is set (object or DataSourceID).</summary>
        protected bool HasDataSource
        {
            get { return DataSource != null || !string.IsNullOrEmpty(DataSourceID); }
        }

        /// <summary>True when a BeforePerformDataSelect handler may supply the data source when the data is needed.</summary>
        protected bool HasDataSelectHandler
        {
            get { return BeforePerformDataSelect != null; }
        }

        /// <summary>Reads the rows of the data source (raising BeforePerformDataSelect first).</summary>
        protected IEnumerable SelectData()
        {
            if (BeforePerformDataSelect != null)
                BeforePerformDataSelect(this, EventArgs.Empty);
            return DataHelper.Select(this, DataSource, DataSourceID, DataMember);
        }

        /// <summary>The data source control named by DataSourceID, or null.</summary>
        protected IDataSource GetDataSourceControl()
        {
            return string.IsNullOrEmpty(DataSourceID) ? null : DataHelper.FindDataSource(this, DataSourceID);
        }

        protected abstract void PerformDataBinding(IEnumerable data);
    }

    /// <summary>Reads rows from a DataSource object or the IDataSource control named by DataSourceID.</summary>
    public static class DataHelper
    {
        public static IEnumerable Select(Control owner, object dataSource, string dataSourceID, string dataMember)
        {
            if (!string.IsNullOrEmpty(dataSourceID))
            {
                var source = FindDataSource(owner, dataSourceID);
                if (source == null)
                    throw new HttpException("The data source control '" + dataSourceID + "' of '" + owner.ID + "' was not found.");
                IEnumerable result = null;
                source.GetView(dataMember ?? string.Empty).Select(DataSourceSelectArguments.Empty, data => result = data);
                return result ?? new object[0];
            }
            return ToEnumerable(dataSource, dataMember);
        }

        public static IEnumerable ToEnumerable(object dataSource, string dataMember)
        {
            if (dataSource == null)
                return new object[0];
            var listSource = dataSource as IListSource;
            if (listSource != null)
            {
                var list = listSource.GetList();
                if (listSource.ContainsListCollection)
                {
                    var props = ((ITypedList)list).GetItemProperties(new PropertyDescriptor[0]);
                    var member = string.IsNullOrEmpty(dataMember) ? props[0] : props.Find(dataMember, true);
                    return (IEnumerable)member.GetValue(list[0]);
                }
                return list;
            }
            var enumerable = dataSource as IEnumerable;
            if (enumerable != null && !(dataSource is string))
                return enumerable;
            return new[] { dataSource };
        }

        internal static IDataSource FindDataSource(Control owner, string id)
        {
            for (Control container = owner.NamingContainer; container != null; container = container.NamingContainer)
            {
                var found = container.FindControl(id) as IDataSource;
                if (found != null)
                    return found;
                if (container == owner.Page)
                    break;
            }
            return owner.Page != null ? owner.Page.FindControl(id) as IDataSource : null;
        }

        /// <summary>
        /// The values of the select parameters of the data source control named by dataSourceID (JSON, or null), which a
        /// control bound to it posts with its state: a callback that set them renders the control again, not the page's
        /// view state, so the next postback or callback reads the rows the control showed.
        /// </summary>
        internal static string SelectParametersState(Control owner, string dataSourceID)
        {
            var parameters = SelectParameters(owner, dataSourceID);
            if (parameters == null || parameters.Count == 0)
                return null;
            var values = new Dictionary<string, string>();
            foreach (Parameter parameter in parameters)
                values[parameter.Name] = parameter.DefaultValue;
            return new JavaScriptSerializer().Serialize(values);
        }

        /// <summary>Gives the data source the select parameters' values posted with a control's state; true when one changed.</summary>
        internal static bool LoadSelectParametersState(Control owner, string dataSourceID, string posted)
        {
            var parameters = string.IsNullOrEmpty(posted) ? null : SelectParameters(owner, dataSourceID);
            bool changed = false;
            if (parameters != null)
                foreach (var entry in new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(posted))
                    if (parameters[entry.Key] != null && parameters[entry.Key].DefaultValue != entry.Value)
                    {
                        parameters[entry.Key].DefaultValue = entry.Value;
                        changed = true;
                    }
            return changed;
        }

        static ParameterCollection SelectParameters(Control owner, string dataSourceID)
        {
            var source = string.IsNullOrEmpty(dataSourceID) ? null : FindDataSource(owner, dataSourceID);
            if (source is ObjectDataSource)
                return ((ObjectDataSource)source).SelectParameters;
            return source is SqlDataSource ? ((SqlDataSource)source).SelectParameters : null;
        }

        /// <summary>Value of a field (or a dotted path) of a data row; a null or empty name gives the row itself.</summary>
        public static object GetValue(object row, string fieldName)
        {
            if (row == null || string.IsNullOrEmpty(fieldName))
                return row;
            var record = row as System.Data.DataRowView;
            if (record != null)
                return record.Row.Table.Columns.Contains(fieldName) ? Normalize(record[fieldName]) : null;
            var dataRow = row as System.Data.DataRow;
            if (dataRow != null)
                return dataRow.Table.Columns.Contains(fieldName) ? Normalize(dataRow[fieldName]) : null;
            var dictionary = row as IDictionary;
            if (dictionary != null)
                return dictionary[fieldName];
            var prop = TypeDescriptor.GetProperties(row).Find(fieldName, true);
            if (prop != null)
                return prop.GetValue(row);
            return fieldName.IndexOf('.') > 0 ? DataBinder.Eval(row, fieldName) : null;
        }

        static object Normalize(object value)
        {
            return value == DBNull.Value ? null : value;
        }

        public static string Format(object value)
        {
            return value == null ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }

    public class CallbackEventArgsBase : EventArgs
    {
        public CallbackEventArgsBase(string parameter) { Parameter = parameter; }
        public string Parameter { get; private set; }
    }

    public delegate void CallbackEventHandlerBase(object sender, CallbackEventArgsBase e);

    public class CustomJSPropertiesEventArgs : EventArgs
    {
        public CustomJSPropertiesEventArgs(Dictionary<string, object> properties) { Properties = properties; }
        public Dictionary<string, object> Properties { get; private set; }
    }

    public delegate void CustomJSPropertiesEventHandler(object sender, CustomJSPropertiesEventArgs e);

    /// <summary>Holds the child controls of a panel, popup window, splitter pane or tab page.</summary>
    public class ContentControl : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
            RenderChildren(writer);
        }
    }

    /// <summary>Edge paddings; rendered as CSS padding.</summary>
    public class Paddings
    {
        public Unit Padding { get; set; }
        public Unit PaddingLeft { get; set; }
        public Unit PaddingTop { get; set; }
        public Unit PaddingRight { get; set; }
        public Unit PaddingBottom { get; set; }

        internal void AddStyleAttributes(HtmlTextWriter writer)
        {
            if (!Padding.IsEmpty) writer.AddStyleAttribute(HtmlTextWriterStyle.Padding, Padding.ToString());
            if (!PaddingLeft.IsEmpty) writer.AddStyleAttribute(HtmlTextWriterStyle.PaddingLeft, PaddingLeft.ToString());
            if (!PaddingTop.IsEmpty) writer.AddStyleAttribute(HtmlTextWriterStyle.PaddingTop, PaddingTop.ToString());
            if (!PaddingRight.IsEmpty) writer.AddStyleAttribute(HtmlTextWriterStyle.PaddingRight, PaddingRight.ToString());
            if (!PaddingBottom.IsEmpty) writer.AddStyleAttribute(HtmlTextWriterStyle.PaddingBottom, PaddingBottom.ToString());
        }

        internal void FillStyleAttributes(CssStyleCollection style)
        {
            if (!Padding.IsEmpty) style[HtmlTextWriterStyle.Padding] = Padding.ToString();
            if (!PaddingLeft.IsEmpty) style[HtmlTextWriterStyle.PaddingLeft] = PaddingLeft.ToString();
            if (!PaddingTop.IsEmpty) style[HtmlTextWriterStyle.PaddingTop] = PaddingTop.ToString();
            if (!PaddingRight.IsEmpty) style[HtmlTextWriterStyle.PaddingRight] = PaddingRight.ToString();
            if (!PaddingBottom.IsEmpty) style[HtmlTextWriterStyle.PaddingBottom] = PaddingBottom.ToString();
        }
    }

    /// <summary>Edge margins.</summary>
    public class Margins
    {
        public Unit Margin { get; set; }
        public Unit MarginLeft { get; set; }
        public Unit MarginTop { get; set; }
        public Unit MarginRight { get; set; }
        public Unit MarginBottom { get; set; }
    }

    public class Border
    {
        public System.Drawing.Color BorderColor { get; set; }
        public BorderStyle BorderStyle { get; set; }
        public Unit BorderWidth { get; set; }
    }

    /// <summary>Style of a part of a control: the WebForms table-item style plus paddings and a border.</summary>
    public class AppearanceStyle : TableItemStyle
    {
        Paddings paddings;
        Border border;

        public Paddings Paddings { get { return paddings ?? (paddings = new Paddings()); } }

        public Border Border { get { return border ?? (border = new Border()); } }

        /// <summary>Whether text wraps; Default leaves the browser's behaviour.</summary>
        public new DevExpress.Utils.DefaultBoolean Wrap
        {
            get { return base.Wrap ? DevExpress.Utils.DefaultBoolean.Default : DevExpress.Utils.DefaultBoolean.False; }
            set { base.Wrap = value != DevExpress.Utils.DefaultBoolean.False; }
        }

        protected override void FillStyleAttributes(CssStyleCollection attributes, IUrlResolutionService urlResolver)
        {
            base.FillStyleAttributes(attributes, urlResolver);
            if (paddings != null)
                paddings.FillStyleAttributes(attributes);
            if (border != null)
            {
                if (!border.BorderColor.IsEmpty) attributes[HtmlTextWriterStyle.BorderColor] = System.Drawing.ColorTranslator.ToHtml(border.BorderColor);
                if (border.BorderStyle != BorderStyle.NotSet) attributes[HtmlTextWriterStyle.BorderStyle] = border.BorderStyle.ToString().ToLowerInvariant();
                if (!border.BorderWidth.IsEmpty) attributes[HtmlTextWriterStyle.BorderWidth] = border.BorderWidth.ToString();
            }
        }
    }

    public class SpriteProperties
    {
        public string CssClass { get; set; }
        public string HottrackedCssClass { get; set; }
        public string PressedCssClass { get; set; }
        public string DisabledCssClass { get; set; }
    }

    /// <summary>An image shown by a control part: its URL, size and texts.</summary>
    public class ImageProperties
    {
        SpriteProperties sprite;

        public string Url { get; set; }
        public Unit Width { get; set; }
        public Unit Height { get; set; }
        public string AlternateText { get; set; }
        public string ToolTip { get; set; }
        public SpriteProperties SpriteProperties { get { return sprite ?? (sprite = new SpriteProperties()); } }

        public bool IsEmpty { get { return string.IsNullOrEmpty(Url) && (sprite == null || string.IsNullOrEmpty(sprite.CssClass)); } }

        internal void Render(HtmlTextWriter writer)
        {
            if (IsEmpty)
                return;
            if (!string.IsNullOrEmpty(Url)) writer.AddAttribute(HtmlTextWriterAttribute.Src, Url);
            if (sprite != null && !string.IsNullOrEmpty(sprite.CssClass)) writer.AddAttribute(HtmlTextWriterAttribute.Class, sprite.CssClass);
            if (!Width.IsEmpty) writer.AddStyleAttribute(HtmlTextWriterStyle.Width, Width.ToString());
            if (!Height.IsEmpty) writer.AddStyleAttribute(HtmlTextWriterStyle.Height, Height.ToString());
            writer.AddAttribute(HtmlTextWriterAttribute.Alt, AlternateText ?? string.Empty);
            if (!string.IsNullOrEmpty(ToolTip)) writer.AddAttribute(HtmlTextWriterAttribute.Title, ToolTip);
            writer.RenderBeginTag(HtmlTextWriterTag.Img);
            writer.RenderEndTag();
        }
    }

    /// <summary>Client-side handlers (JavaScript function texts) by event name; a handler set to null is none.</summary>
    public class ClientSideEvents
    {
        readonly Dictionary<string, string> handlers = new Dictionary<string, string>();

        protected string Get(string name) { string s; return handlers.TryGetValue(name, out s) ? s : string.Empty; }
        protected void Set(string name, string value) { handlers[name] = value ?? string.Empty; }

        public string Init { get { return Get("Init"); } set { Set("Init", value); } }
        public string Click { get { return Get("Click"); } set { Set("Click", value); } }
        public string KeyPress { get { return Get("KeyPress"); } set { Set("KeyPress", value); } }
        public string KeyUp { get { return Get("KeyUp"); } set { Set("KeyUp", value); } }
        public string ItemClick { get { return Get("ItemClick"); } set { Set("ItemClick", value); } }
        public string TextChanged { get { return Get("TextChanged"); } set { Set("TextChanged", value); } }
        public string ValueChanged { get { return Get("ValueChanged"); } set { Set("ValueChanged", value); } }
        public string SelectedIndexChanged { get { return Get("SelectedIndexChanged"); } set { Set("SelectedIndexChanged", value); } }
        public string CheckedChanged { get { return Get("CheckedChanged"); } set { Set("CheckedChanged", value); } }
        public string CallbackComplete { get { return Get("CallbackComplete"); } set { Set("CallbackComplete", value); } }
        public string EndCallback { get { return Get("EndCallback"); } set { Set("EndCallback", value); } }
        public string Validation { get { return Get("Validation"); } set { Set("Validation", value); } }
        public string PopUp { get { return Get("PopUp"); } set { Set("PopUp", value); } }
        public string CloseUp { get { return Get("CloseUp"); } set { Set("CloseUp", value); } }
        public string FocusedNodeChanged { get { return Get("FocusedNodeChanged"); } set { Set("FocusedNodeChanged", value); } }
        public string BeginCallback { get { return Get("BeginCallback"); } set { Set("BeginCallback", value); } }
        public string RowClick { get { return Get("RowClick"); } set { Set("RowClick", value); } }
        public string RowDblClick { get { return Get("RowDblClick"); } set { Set("RowDblClick", value); } }
        public string SelectionChanged { get { return Get("SelectionChanged"); } set { Set("SelectionChanged", value); } }
        public string FocusedRowChanged { get { return Get("FocusedRowChanged"); } set { Set("FocusedRowChanged", value); } }
        public string CustomButtonClick { get { return Get("CustomButtonClick"); } set { Set("CustomButtonClick", value); } }
        public string NodeClick { get { return Get("NodeClick"); } set { Set("NodeClick", value); } }
        public string ContextMenu { get { return Get("ContextMenu"); } set { Set("ContextMenu", value); } }
        public string EndDragNode { get { return Get("EndDragNode"); } set { Set("EndDragNode", value); } }
        public string GotFocus { get { return Get("GotFocus"); } set { Set("GotFocus", value); } }
        public string LostFocus { get { return Get("LostFocus"); } set { Set("LostFocus", value); } }
        public string KeyDown { get { return Get("KeyDown"); } set { Set("KeyDown", value); } }
        public string ButtonClick { get { return Get("ButtonClick"); } set { Set("ButtonClick", value); } }
        public string Shown { get { return Get("Shown"); } set { Set("Shown", value); } }
        public string Closing { get { return Get("Closing"); } set { Set("Closing", value); } }
        public string ActiveTabChanged { get { return Get("ActiveTabChanged"); } set { Set("ActiveTabChanged", value); } }
        public string FileUploadComplete { get { return Get("FileUploadComplete"); } set { Set("FileUploadComplete", value); } }
        public string Tick { get { return Get("Tick"); } set { Set("Tick", value); } }

        /// <summary>The handlers that are set, for the client object.</summary>
        public IDictionary<string, string> Handlers { get { return handlers; } }
    }

    public enum PopupAction { None, LeftMouseClick, RightMouseClick, MouseOver }
    public enum PopupHorizontalAlign { NotSet, OutsideLeft, LeftSides, Center, RightSides, OutsideRight, WindowCenter }
    public enum PopupVerticalAlign { NotSet, Above, TopSides, Middle, BottomSides, Below, WindowCenter }
    public enum CloseAction { None, CloseButton, OuterMouseClick, MouseOut }
    public enum ItemLinkMode { ContentBounds, TextOnly, TextAndImage }
}

namespace DevExpress.Web.ASPxClasses.Internal
{
    // The namespace is named by using directives in the callers; nothing in it is called.
    internal static class NamespaceMarker { }
}

namespace DevExpress.Web.ASPxClasses.Paging
{
    // The namespace is named by using directives in the callers; nothing in it is called.
    internal static class NamespaceMarker { }
}

namespace DevExpress.Web.Internal
{
    // The namespace is named by using directives in the callers; nothing in it is called.
    internal static class NamespaceMarker { }
}

namespace DevExpress.Web
{
    // The namespace is named by using directives in the callers; nothing in it is called.
    internal static class NamespaceMarker { }
}

namespace DevExpress.Web.ASPxPageControl
{
    // The namespace is named by using directives in the callers; nothing in it is called.
    internal static class NamespaceMarker { }
}

namespace DevExpress.Web.ASPxGridView.Rendering
{
    // The namespace is named by using directives in the callers; nothing in it is called.
    internal static class NamespaceMarker { }
}
