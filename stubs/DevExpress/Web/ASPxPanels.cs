// Stands in for DevExpress panel controls: ASPxPanel, ASPxCallbackPanel, ASPxRoundPanel, ASPxPopupControl,
// ASPxCallback, ASPxHiddenField, ASPxLoadingPanel and ASPxTimer. Panels render their content in a div; the
// callback panel answers an ASP.NET callback with its re-rendered content; the popup renders a hidden div.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxClasses;

namespace DevExpress.Web.ASPxClasses
{
    /// <summary>
    /// Content controls of a panel, popup, tab page or pane. Each item is placed in the owner's control
    /// tree as soon as it is added, so markup and code see one tree.
    /// </summary>
    public class ContentControlCollection : Collection<ContentControl>
    {
        Control owner;

        public ContentControlCollection() { }
        public ContentControlCollection(Control owner) { this.owner = owner; }

        /// <summary>Sets the control the contents live in; contents added earlier move into it.</summary>
        internal void SetOwner(Control newOwner)
        {
            owner = newOwner;
            if (owner != null)
                foreach (var item in this)
                    if (item.Parent != owner)
                        owner.Controls.Add(item);
        }

        protected override void InsertItem(int index, ContentControl item)
        {
            base.InsertItem(index, item);
            if (owner != null)
                owner.Controls.Add(item);
        }

        /// <summary>The first content control, created when there is none.</summary>
        internal ContentControl EnsureContent<T>() where T : ContentControl, new()
        {
            if (Count == 0)
                Add(new T());
            return this[0];
        }

        internal Control FindControl(string id)
        {
            foreach (var content in this)
            {
                var found = content.FindControl(id);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}

namespace DevExpress.Web.ASPxPanel
{
    public class PanelContent : ContentControl { }

    /// <summary>A div holding its content (markup PanelCollection or controls added in code).</summary>
    [ParseChildren(true), PersistChildren(false)]
    public class ASPxPanel : ASPxWebControl, INamingContainer
    {
        readonly ContentControlCollection panelCollection;
        readonly ClientSideEvents clientSideEvents = new ClientSideEvents();

        public ASPxPanel()
        {
            panelCollection = new ContentControlCollection(this);
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ContentControlCollection PanelCollection { get { return panelCollection; } }

        public ClientSideEvents ClientSideEvents { get { return clientSideEvents; } }

        public string DefaultButton { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            if (!string.IsNullOrEmpty(DefaultButton))
            {
                var button = FindControl(DefaultButton);
                if (button != null)
                    writer.AddAttribute("onkeypress", "if(event.keyCode==13){var b=document.getElementById('" + button.ClientID + "');if(b){b.click();return false;}}");
            }
        }
    }
}

namespace DevExpress.Web.ASPxCallbackPanel
{
    /// <summary>
    /// A panel whose content is refreshed by callbacks: PerformCallback(arg) on the client raises
    /// Callback on the server, and the re-rendered panel replaces the old one.
    /// </summary>
    public class ASPxCallbackPanel : DevExpress.Web.ASPxPanel.ASPxPanel
    {
        public event CallbackEventHandlerBase Callback;

        /// <summary>
        /// Stored but never read in this stub, so no loading panel appears during a callback,
        /// unlike DevExpress, where the callback panel shows one while the callback runs when this
        /// is set.
        /// </summary>
        public bool ShowLoadingPanel { get; set; }
        public string SettingsLoadingPanelText { get; set; }

        protected override void RaiseCallbackEvent(string eventArgument)
        {
            OnCallback(new CallbackEventArgsBase(eventArgument));
        }

        protected virtual void OnCallback(CallbackEventArgsBase e)
        {
            if (Callback != null)
                Callback(this, e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (Page == null)
                return;
            string name = HttpUtility.JavaScriptStringEncode(ClientObjectName);
            writer.Write("<script type=\"text/javascript\">" + InCallbackScript() + "window[\"" + name + "\"].PerformCallback=function(arg){"
                + GetCallbackScript("arg",
                    "function(r){" + ReplaceElementScript(ClientID)
                    + EndCallbackScript(ClientSideEvents.EndCallback) + "}")
                + ";};</script>");
        }
    }
}

namespace DevExpress.Web.ASPxRoundPanel
{
    /// <summary>A panel with a header line above its content.</summary>
    public class ASPxRoundPanel : DevExpress.Web.ASPxPanel.ASPxPanel
    {
        readonly AppearanceStyle headerStyle = new AppearanceStyle();
        readonly AppearanceStyle contentStyle = new AppearanceStyle();

        public string HeaderText
        {
            get { return (string)ViewState["HeaderText"] ?? string.Empty; }
            set { ViewState["HeaderText"] = value; }
        }

        public bool ShowHeader
        {
            get { object o = ViewState["ShowHeader"]; return o == null || (bool)o; }
            set { ViewState["ShowHeader"] = value; }
        }

        public AppearanceStyle HeaderStyle { get { return headerStyle; } }
        public AppearanceStyle ContentStyle { get { return contentStyle; } }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (ShowHeader)
            {
                headerStyle.AddAttributesToRender(writer);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxrpHeader");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.WriteEncodedText(HeaderText);
                writer.RenderEndTag();
            }
            contentStyle.AddAttributesToRender(writer);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            base.RenderContents(writer);
            writer.RenderEndTag();
        }
    }
}

namespace DevExpress.Web.ASPxPopupControl
{
    public enum ShowSizeGrip { Auto, True, False }

    public class PopupControlContentControl : ContentControl { }

    /// <summary>
    /// A popup window rendered as a div that stays hidden unless ShowOnPageLoad; its content comes
    /// from ContentCollection or from ContentUrl (an iframe).
    /// </summary>
    [ParseChildren(true), PersistChildren(false)]
    public class ASPxPopupControl : ASPxWebControl, INamingContainer
    {
        readonly ContentControlCollection contentCollection;
        readonly ClientSideEvents clientSideEvents = new ClientSideEvents();
        readonly AppearanceStyle headerStyle = new AppearanceStyle();
        readonly AppearanceStyle contentStyle = new AppearanceStyle();

        public ASPxPopupControl()
        {
            contentCollection = new ContentControlCollection(this);
            ShowHeader = true;
            ShowCloseButton = true;
            CloseAction = CloseAction.CloseButton;
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ContentControlCollection ContentCollection { get { return contentCollection; } }

        public ClientSideEvents ClientSideEvents { get { return clientSideEvents; } }
        public AppearanceStyle HeaderStyle { get { return headerStyle; } }
        public AppearanceStyle ContentStyle { get { return contentStyle; } }

        public string HeaderText
        {
            get { return (string)ViewState["HeaderText"] ?? string.Empty; }
            set { ViewState["HeaderText"] = value; }
        }

        public bool ShowOnPageLoad
        {
            get { object o = ViewState["ShowOnPageLoad"]; return o != null && (bool)o; }
            set { ViewState["ShowOnPageLoad"] = value; }
        }

        public string ContentUrl
        {
            get { return (string)ViewState["ContentUrl"] ?? string.Empty; }
            set { ViewState["ContentUrl"] = value; }
        }

        public bool ShowHeader { get; set; }
        public bool ShowFooter { get; set; }
        public string FooterText { get; set; }
        public bool ShowCloseButton { get; set; }
        public bool ShowShadow { get; set; }
        /// <summary>
        /// Modal only raises the z-index here and no overlay blocks the page, unlike DevExpress,
        /// where a modal popup covers the page behind it. AllowDragging, AllowResize, ShowShadow,
        /// PopupAction, the alignments and PopupElementID below are stored but never read, so the
        /// window cannot be dragged or resized and does not open from or align to PopupElementID.
        /// </summary>
        public bool Modal { get; set; }
        public bool AllowDragging { get; set; }
        public bool AllowResize { get; set; }
        public ShowSizeGrip ShowSizeGrip { get; set; }
        public CloseAction CloseAction { get; set; }
        public PopupAction PopupAction { get; set; }
        public PopupHorizontalAlign PopupHorizontalAlign { get; set; }
        public PopupVerticalAlign PopupVerticalAlign { get; set; }
        public string PopupElementID { get; set; }

        /// <summary>
        /// Adds the client members Show, Hide, SetHeaderText, SetSize (of the window; the content takes what the header
        /// leaves), SetContentUrl (the page shown in the content, in an iframe) and UpdatePosition (centres the window
        /// in the browser's view) to the client object.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (Page != null)
                writer.Write("<script type=\"text/javascript\">(function(c,i){var p=function(){return document.getElementById(i);},h=function(){return p().querySelector(':scope>.dxpcHeader');},"
                    + "b=function(){return p().querySelector(':scope>.dxpcContent');};"
                    + "c.Show=function(){p().style.display='';};c.Hide=function(){p().style.display='none';};"
                    + "c.SetHeaderText=function(t){var e=h();if(!e)return;if(e.firstChild&&e.firstChild.nodeType==3)e.firstChild.nodeValue=t;else e.insertBefore(document.createTextNode(t),e.firstChild);};"
                    + "c.SetSize=function(w,v){var e=p(),d=b();e.style.width=w+'px';e.style.height=v+'px';d.style.height=Math.max(0,v-(h()?h().offsetHeight:0))+'px';};"
                    + "c.SetContentUrl=function(u){var d=b(),f=d.querySelector(':scope>iframe');if(!f){f=document.createElement('iframe');f.style.width='100%';f.style.height='100%';d.insertBefore(f,d.firstChild);}f.src=u;};"
                    + "c.UpdatePosition=function(){var e=p();e.style.left=Math.max(0,window.pageXOffset+(window.innerWidth-e.offsetWidth)/2)+'px';e.style.top=Math.max(0,window.pageYOffset+(window.innerHeight-e.offsetHeight)/2)+'px';};"
                    + "})(window[\"" + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "\"],'" + ClientID + "');</script>");
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            if (!ShowOnPageLoad)
                writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Position, "absolute");
            writer.AddStyleAttribute(HtmlTextWriterStyle.ZIndex, Modal ? "10001" : "10000");
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (ShowHeader)
            {
                headerStyle.AddAttributesToRender(writer);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxpcHeader");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.WriteEncodedText(HeaderText);
                if (ShowCloseButton && CloseAction == CloseAction.CloseButton)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "document.getElementById('" + ClientID + "').style.display='none';");
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                    writer.Write("&times;");
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
            }
            contentStyle.AddAttributesToRender(writer);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxpcContent");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            if (ContentUrl.Length > 0)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Src, ResolveClientUrl(ContentUrl));
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "100%");
                writer.RenderBeginTag(HtmlTextWriterTag.Iframe);
                writer.RenderEndTag();
            }
            base.RenderContents(writer);
            writer.RenderEndTag();
            if (ShowFooter)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.WriteEncodedText(FooterText ?? string.Empty);
                writer.RenderEndTag();
            }
        }
    }
}

namespace DevExpress.Web.ASPxCallback
{
    public class CallbackEventArgs : CallbackEventArgsBase
    {
        public CallbackEventArgs(string parameter) : base(parameter) { }
        /// <summary>The text sent back to the client's CallbackComplete handler.</summary>
        public string Result { get; set; }
    }

    public delegate void CallbackEventHandler(object source, CallbackEventArgs e);

    /// <summary>
    /// A control without markup of its own: the client's PerformCallback(arg) raises Callback on
    /// the server and the Result goes back to the CallbackComplete handler.
    /// </summary>
    public class ASPxCallback : ASPxWebControl
    {
        readonly ClientSideEvents clientSideEvents = new ClientSideEvents();
        string result;

        public event CallbackEventHandler Callback;

        public ClientSideEvents ClientSideEvents { get { return clientSideEvents; } }

        protected override void RaiseCallbackEvent(string eventArgument)
        {
            var args = new CallbackEventArgs(eventArgument);
            if (Callback != null)
                Callback(this, args);
            result = args.Result;
        }

        protected override string GetCallbackResult()
        {
            return result ?? string.Empty;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            RenderClientObject(writer);
            if (Page == null)
                return;
            string name = HttpUtility.JavaScriptStringEncode(ClientObjectName);
            string complete = clientSideEvents.CallbackComplete;
            writer.Write("<script type=\"text/javascript\">window[\"" + name + "\"].PerformCallback=function(arg){"
                + GetCallbackScript("arg",
                    "function(r){" + (complete.Length > 0 ? "(" + complete + ")(window['" + name + "'],{parameter:arg,result:r});" : string.Empty) + "}")
                + ";};window[\"" + name + "\"].SendCallback=window[\"" + name + "\"].PerformCallback;</script>");
        }
    }
}

namespace DevExpress.Web.ASPxHiddenField
{
    /// <summary>
    /// A key/value store shared with the client: the values travel as JSON in a hidden input and
    /// are read back on postback.
    /// </summary>
    public class ASPxHiddenField : ASPxWebControl, IPostBackDataHandler
    {
        Dictionary<string, object> values = new Dictionary<string, object>();

        public ASPxHiddenField() : base(HtmlTextWriterTag.Input) { }

        public object this[string key]
        {
            get { return Get(key); }
            set { Set(key, value); }
        }

        public int Count { get { return values.Count; } }

        public void Set(string key, object value)
        {
            values[key] = value;
        }

        public object Get(string key)
        {
            object value;
            return values.TryGetValue(key, out value) ? value : null;
        }

        public bool TryGet(string key, out object value)
        {
            return values.TryGetValue(key, out value);
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public void Remove(string key)
        {
            values.Remove(key);
        }

        public void Clear()
        {
            values.Clear();
        }

        protected override object SaveViewState()
        {
            return new Pair(base.SaveViewState(), new JavaScriptSerializer().Serialize(values));
        }

        protected override void LoadViewState(object savedState)
        {
            var pair = (Pair)savedState;
            base.LoadViewState(pair.First);
            values = Deserialize((string)pair.Second);
        }

        static Dictionary<string, object> Deserialize(string json)
        {
            if (string.IsNullOrEmpty(json))
                return new Dictionary<string, object>();
            return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json) ?? new Dictionary<string, object>();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null)
                Page.RegisterRequiresPostBack(this);
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted == null)
                return false;
            values = Deserialize(posted);
            return false;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent() { }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, new JavaScriptSerializer().Serialize(values));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            string name = HttpUtility.JavaScriptStringEncode(ClientObjectName);
            writer.Write("<script type=\"text/javascript\">(function(){var i=document.getElementById('" + ClientID + "'),h=window[\"" + name + "\"];"
                + "h.Get=function(k){return JSON.parse(i.value)[k];};h.Set=function(k,v){var o=JSON.parse(i.value);o[k]=v;i.value=JSON.stringify(o);};"
                + "h.Contains=function(k){return JSON.parse(i.value).hasOwnProperty(k);};})();</script>");
        }
    }
}

namespace DevExpress.Web.ASPxLoadingPanel
{
    /// <summary>A "loading" message shown by client script; rendered hidden.</summary>
    public class ASPxLoadingPanel : ASPxWebControl
    {
        public ASPxLoadingPanel()
        {
            Text = "Loading&hellip;";
        }

        public string Text { get; set; }
        public bool Modal { get; set; }
        public string ContainerElementID { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write(Text);
        }

        /// <summary>Adds the client members Show and Hide to the client object.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (Page != null)
                writer.Write("<script type=\"text/javascript\">(function(c,i){c.Show=function(){document.getElementById(i).style.display='';};c.Hide=function(){document.getElementById(i).style.display='none';};})(window[\""
                    + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "\"],'" + ClientID + "');</script>");
        }
    }
}

namespace DevExpress.Web.ASPxTimer
{
    /// <summary>Posts back every Interval milliseconds while enabled and raises Tick.</summary>
    public class ASPxTimer : ASPxWebControl, IPostBackEventHandler
    {
        public ASPxTimer()
        {
            Interval = 60000;
        }

        readonly ClientSideEvents clientSideEvents = new ClientSideEvents();

        public event EventHandler Tick;

        public int Interval { get; set; }

        public ClientSideEvents ClientSideEvents { get { return clientSideEvents; } }

        /// <summary>
        /// Writes the client object, whose SetEnabled(true) (re)starts the interval after which its client Tick handler runs,
        /// given the timer, and SetEnabled(false) stops it.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (Enabled && Page != null && Tick != null)
                writer.Write("<script type=\"text/javascript\">setTimeout(function(){" + Page.ClientScript.GetPostBackEventReference(this, string.Empty)
                    + ";}," + Interval.ToString(CultureInfo.InvariantCulture) + ");</script>");
            if (Page == null)
                return;
            RenderClientObject(writer);
            // The client interval starts only after SetEnabled(true) is called from script, unlike
            // DevExpress, where an enabled timer fires its client Tick on its own from page load.
            writer.Write("<script type=\"text/javascript\">(function(t){var h=null;t.SetEnabled=function(on){clearInterval(h);h=on?setInterval(function(){"
                + (clientSideEvents.Handlers.ContainsKey("Tick") ? "(" + clientSideEvents.Handlers["Tick"] + ")(t,{});" : string.Empty) + "},"
                + Interval.ToString(CultureInfo.InvariantCulture) + "):null;};t.GetEnabled=function(){return h!=null;};})(window[\""
                + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "\"]);</script>");
        }

        void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
        {
            if (Tick != null)
                Tick(this, EventArgs.Empty);
        }
    }
}
