// Stands in for DevExpress navigation controls: ASPxMenu/ASPxPopupMenu (DevExpress.Web.ASPxMenu), ASPxNavBar,
// ASPxPageControl/ASPxTabControl, ASPxSplitter, ASPxTreeView, ASPxDataView and ASPxUploadControl. Menus render
// nested lists whose items post back (ItemClick); tab pages post back the chosen tab (ActiveTabChanged).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxClasses;

namespace DevExpress.Web.ASPxMenu
{
    public class MenuItem
    {
        MenuItemCollection items;
        readonly ImageProperties image = new ImageProperties();
        readonly AppearanceStyle itemStyle = new AppearanceStyle();

        public MenuItem() { Visible = true; Enabled = true; ClientVisible = true; ClientEnabled = true; }
        public MenuItem(string text) : this() { Text = text; }
        public MenuItem(string text, string name) : this(text) { Name = name; }
        public MenuItem(string text, string name, string imageUrl) : this(text, name) { image.Url = imageUrl; }
        public MenuItem(string text, string name, string imageUrl, string navigateUrl) : this(text, name, imageUrl) { NavigateUrl = navigateUrl; }
        public MenuItem(string text, string name, string imageUrl, string navigateUrl, string target) : this(text, name, imageUrl, navigateUrl) { Target = target; }

        public string Text { get; set; }
        public string Name { get; set; }
        public string NavigateUrl { get; set; }
        public string Target { get; set; }
        public string ToolTip { get; set; }
        public bool Visible { get; set; }
        public bool ClientVisible { get; set; }
        public bool ClientEnabled { get; set; }
        public bool Enabled { get; set; }
        /// <summary>
        /// BeginGroup, Checked and GroupName are stored only. This stub renders no separator and no
        /// checked state, whereas DevExpress draws a separator before a BeginGroup item and shows
        /// checked items as checked.
        /// </summary>
        public bool BeginGroup { get; set; }
        public bool Checked { get; set; }
        public string GroupName { get; set; }
        public ImageProperties Image { get { return image; } }
        public AppearanceStyle ItemStyle { get { return itemStyle; } }
        public MenuItem Parent { get; internal set; }
        public SubMenuStyle SubMenuStyle { get; } = new SubMenuStyle();

        /// <summary>Content shown in place of the item's link.</summary>
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateInstance(TemplateInstance.Single)]
        public ITemplate Template { get; set; }

        internal ASPxMenuBase Menu { get; set; }
        internal ContentControl TemplateContainer { get; set; }

        /// <summary>Finds a control of the item's template.</summary>
        public Control FindControl(string id)
        {
            if (Menu != null)
                Menu.EnsureItemTemplates();
            return TemplateContainer == null ? null : TemplateContainer.FindControl(id);
        }

        public MenuItemCollection Items { get { return items ?? (items = new MenuItemCollection(this)); } }

        public bool HasChildren { get { return items != null && items.Count > 0; } }

        /// <summary>Position path from the root, e.g. "0_2" (used as the postback argument).</summary>
        internal string IndexPath { get; set; }

        public int Index { get; internal set; }
    }

    public class MenuItemCollection : Collection<MenuItem>
    {
        readonly MenuItem owner;

        public MenuItemCollection() { }
        public MenuItemCollection(MenuItem owner) { this.owner = owner; }

        public MenuItem Add(string text) { return AddItem(new MenuItem(text)); }
        public MenuItem Add(string text, string name) { return AddItem(new MenuItem(text, name)); }
        public MenuItem Add(string text, string name, string imageUrl) { return AddItem(new MenuItem(text, name, imageUrl)); }
        public MenuItem Add(string text, string name, string imageUrl, string navigateUrl) { return AddItem(new MenuItem(text, name, imageUrl, navigateUrl)); }
        public MenuItem Add(string text, string name, string imageUrl, string navigateUrl, string target) { return AddItem(new MenuItem(text, name, imageUrl, navigateUrl, target)); }

        MenuItem AddItem(MenuItem item)
        {
            Add(item);
            return item;
        }

        /// <summary>Finds an item by name in this collection and below it.</summary>
        public MenuItem FindByName(string name)
        {
            foreach (var item in this)
            {
                if (item.Name == name)
                    return item;
                if (item.HasChildren)
                {
                    var found = item.Items.FindByName(name);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        public MenuItem FindByText(string text)
        {
            return this.FirstOrDefault(i => i.Text == text);
        }

        /// <summary>Every item in this collection and below it that matches.</summary>
        public IEnumerable<MenuItem> FindAllRecursive(Predicate<MenuItem> match)
        {
            foreach (var item in this)
            {
                if (match(item))
                    yield return item;
                if (item.HasChildren)
                    foreach (var child in item.Items.FindAllRecursive(match))
                        yield return child;
            }
        }

        internal ASPxMenuBase Menu { get; set; }

        protected override void InsertItem(int index, MenuItem item)
        {
            item.Parent = owner;
            item.Menu = owner != null ? owner.Menu : Menu;
            base.InsertItem(index, item);
            for (int i = 0; i < Count; i++)
                this[i].Index = i;
        }
    }

    public class MenuItemEventArgs : EventArgs
    {
        public MenuItemEventArgs(MenuItem item) { Item = item; }
        public MenuItem Item { get; private set; }
    }

    public delegate void MenuItemEventHandler(object source, MenuItemEventArgs e);

    public class MenuItemStyle : AppearanceStyle { }

    public class SubMenuStyle : AppearanceStyle
    {
        public Unit GutterWidth { get; set; }
    }

    /// <summary>Menus: items rendered as nested lists; an item without a NavigateUrl posts back and raises ItemClick.</summary>
    [ParseChildren(true), PersistChildren(false)]
    public abstract class ASPxMenuBase : ASPxWebControl, INamingContainer, IPostBackEventHandler
    {
        readonly MenuItemCollection items;

        protected ASPxMenuBase()
        {
            items = new MenuItemCollection { Menu = this };
        }

        internal void EnsureItemTemplates()
        {
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            int index = 0;
            foreach (var item in items.FindAllRecursive(i => i.Template != null))
            {
                item.Menu = this;
                item.TemplateContainer = new ContentControl { ID = "ITC" + (index++).ToString(CultureInfo.InvariantCulture) };
                item.Template.InstantiateIn(item.TemplateContainer);
                Controls.Add(item.TemplateContainer);
            }
        }
        readonly ClientSideEvents clientSideEvents = new ClientSideEvents();
        readonly MenuItemStyle itemStyle = new MenuItemStyle();
        readonly SubMenuStyle subMenuStyle = new SubMenuStyle();

        public event MenuItemEventHandler ItemClick;

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public MenuItemCollection Items { get { return items; } }
        public ClientSideEvents ClientSideEvents { get { return clientSideEvents; } }
        public MenuItemStyle ItemStyle { get { return itemStyle; } }
        public SubMenuStyle SubMenuStyle { get { return subMenuStyle; } }
        public bool AutoPostBack { get; set; }
        /// <summary>
        /// EnableHotTrack, ItemLinkMode, ShowPopOutImages and SelectedItem are stored but change
        /// nothing in this stub. DevExpress highlights hovered items and the selected item, and
        /// draws pop-out arrows beside items with submenus.
        /// </summary>
        public bool EnableHotTrack { get; set; }
        public ItemLinkMode ItemLinkMode { get; set; }
        public Orientation Orientation { get; set; }
        public bool ShowPopOutImages { get; set; }
        public MenuItem SelectedItem { get; set; }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            RenderItems(writer, items, string.Empty);
        }

        void RenderItems(HtmlTextWriter writer, MenuItemCollection list, string prefix)
        {
            writer.AddStyleAttribute(HtmlTextWriterStyle.ListStyleType, "none");
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            for (int i = 0; i < list.Count; i++)
            {
                var item = list[i];
                item.IndexPath = prefix + i.ToString(CultureInfo.InvariantCulture);
                if (!item.Visible)
                    continue;
                itemStyle.AddAttributesToRender(writer);
                item.ItemStyle.AddAttributesToRender(writer);
                if (Orientation == Orientation.Horizontal)
                    writer.AddStyleAttribute("display", "inline-block");
                if (!item.ClientVisible)
                    writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                if (item.Template != null)
                {
                    EnsureChildControls();
                    if (item.TemplateContainer != null)
                        item.TemplateContainer.RenderControl(writer);
                    writer.RenderEndTag();
                    continue;
                }
                if (!string.IsNullOrEmpty(item.NavigateUrl))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, ResolveClientUrl(item.NavigateUrl));
                    if (!string.IsNullOrEmpty(item.Target))
                        writer.AddAttribute(HtmlTextWriterAttribute.Target, item.Target);
                }
                else if (item.Enabled && item.ClientEnabled && Page != null)
                {
                    string script = string.Empty;
                    if (clientSideEvents.ItemClick.Length > 0)
                        script = "var e={item:{name:'" + HttpUtility.JavaScriptStringEncode(item.Name ?? string.Empty) + "',GetText:function(){return '" + HttpUtility.JavaScriptStringEncode(item.Text ?? string.Empty) + "';}},processOnServer:" + (AutoPostBack || ItemClick != null ? "true" : "false") + "};(" + clientSideEvents.ItemClick + ")(window['" + ClientObjectName + "'],e);if(!e.processOnServer)return false;";
                    else if (!AutoPostBack && ItemClick == null)
                        script = "return false;";
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, "#");
                    writer.AddAttribute(HtmlTextWriterAttribute.Onclick, script + Page.ClientScript.GetPostBackEventReference(this, item.IndexPath) + ";return false;");
                }
                if (!string.IsNullOrEmpty(item.ToolTip))
                    writer.AddAttribute(HtmlTextWriterAttribute.Title, item.ToolTip);
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                item.Image.Render(writer);
                writer.WriteEncodedText(item.Text ?? string.Empty);
                writer.RenderEndTag();
                // Submenus are rendered inline as nested lists and are always visible here. In
                // DevExpress they stay hidden and pop out from their parent item.
                if (item.HasChildren)
                    RenderItems(writer, item.Items, item.IndexPath + "_");
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }

        void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
        {
            MenuItem item = null;
            var list = items;
            foreach (var part in (eventArgument ?? string.Empty).Split('_'))
            {
                int index;
                if (!int.TryParse(part, out index) || list == null || index < 0 || index >= list.Count)
                    return;
                item = list[index];
                list = item.HasChildren ? item.Items : null;
            }
            if (item != null)
                OnItemClick(new MenuItemEventArgs(item));
        }

        protected virtual void OnItemClick(MenuItemEventArgs e)
        {
            if (ItemClick != null)
                ItemClick(this, e);
        }
    }

    public class ASPxMenu : ASPxMenuBase
    {
        public ASPxMenu()
        {
            Orientation = Orientation.Horizontal;
        }
    }

    /// <summary>A context menu: rendered hidden, shown by client script next to PopupElementID.</summary>
    public class ASPxPopupMenu : ASPxMenuBase
    {
        /// <summary>
        /// PopupAction, PopupElementID, the align properties and CloseAction are stored but unused
        /// in this stub. DevExpress opens the menu itself over the element named by PopupElementID,
        /// whereas here only a client call to ShowAtPos shows it.
        /// </summary>
        public PopupAction PopupAction { get; set; }
        public string PopupElementID { get; set; }
        public PopupHorizontalAlign PopupHorizontalAlign { get; set; }
        public PopupVerticalAlign PopupVerticalAlign { get; set; }
        public CloseAction CloseAction { get; set; }

        public ASPxPopupMenu()
        {
            Orientation = Orientation.Vertical;
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Position, "absolute");
        }

        /// <summary>
        /// Adds the client members ShowAtPos (shows the menu at a point of the page, as a context menu; a click
        /// elsewhere hides it) and Hide to the client object.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (Page != null)
                writer.Write("<script type=\"text/javascript\">(function(c,i){var p=function(){return document.getElementById(i);};c.Hide=function(){var e=p();if(e)e.style.display='none';};"
                    + "c.ShowAtPos=function(x,y){var e=p();e.style.display='';var q=e.offsetParent,o=q&&q!==document.body?q.getBoundingClientRect():{left:-window.pageXOffset,top:-window.pageYOffset};"
                    + "e.style.left=(x-o.left-window.pageXOffset)+'px';e.style.top=(y-o.top-window.pageYOffset)+'px';"
                    + "setTimeout(function(){document.addEventListener('click',function f(v){if(!p()||!p().contains(v.target))c.Hide();document.removeEventListener('click',f);});},0);};"
                    + "})(window[\"" + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "\"],'" + ClientID + "');</script>");
        }
    }
}

namespace DevExpress.Web.ASPxNavBar
{
    public class NavBarItem
    {
        public NavBarItem() { Visible = true; }
        public NavBarItem(string text) : this() { Text = text; }
        public NavBarItem(string text, string name) : this(text) { Name = name; }
        public string Text { get; set; }
        public string Name { get; set; }
        public string NavigateUrl { get; set; }
        public bool Visible { get; set; }
    }

    /// <summary>A group of a nav bar: a header and either items or a content template.</summary>
    public class NavBarGroup
    {
        readonly List<NavBarItem> items = new List<NavBarItem>();

        public NavBarGroup() { Visible = true; Expanded = true; }
        public NavBarGroup(string text) : this() { Text = text; }
        public NavBarGroup(string text, string name) : this(text) { Name = name; }

        public string Text { get; set; }
        public string Name { get; set; }
        public bool Visible { get; set; }
        public bool Expanded { get; set; }
        /// <summary>A value the code attaches to the group.</summary>
        public object Value { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<NavBarItem> Items { get { return items; } }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateInstance(TemplateInstance.Single)]
        public ITemplate ContentTemplate { get; set; }

        internal ASPxNavBar NavBar { get; set; }
        internal ContentControl Content { get; set; }

        /// <summary>Finds a control of the group's content template.</summary>
        public Control FindControl(string id)
        {
            if (NavBar != null)
                NavBar.EnsureContents();
            return Content == null ? null : Content.FindControl(id);
        }
    }

    public class NavBarGroupCollection : Collection<NavBarGroup>
    {
        readonly ASPxNavBar owner;

        public NavBarGroupCollection(ASPxNavBar owner) { this.owner = owner; }

        public NavBarGroup Add(string text) { var g = new NavBarGroup(text); Add(g); return g; }
        public NavBarGroup Add(string text, string name) { var g = new NavBarGroup(text, name); Add(g); return g; }

        public NavBarGroup FindByName(string name) { return this.FirstOrDefault(g => g.Name == name); }
        public NavBarGroup FindByText(string text) { return this.FirstOrDefault(g => g.Text == text); }

        protected override void InsertItem(int index, NavBarGroup item)
        {
            item.NavBar = owner;
            base.InsertItem(index, item);
        }
    }

    /// <summary>Groups stacked vertically, each a header over its items or template content.</summary>
    [ParseChildren(true), PersistChildren(false)]
    public class ASPxNavBar : ASPxWebControl, INamingContainer
    {
        readonly NavBarGroupCollection groups;

        public ASPxNavBar()
        {
            groups = new NavBarGroupCollection(this);
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public NavBarGroupCollection Groups { get { return groups; } }

        /// <summary>
        /// AllowExpanding and AutoCollapse are stored only, so a group header here cannot be
        /// clicked to expand or collapse its group. In DevExpress a header click toggles its group,
        /// and AutoCollapse closes the other groups.
        /// </summary>
        public bool AllowExpanding { get; set; }
        public bool AutoCollapse { get; set; }

        internal void EnsureContents()
        {
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            for (int i = 0; i < groups.Count; i++)
            {
                var group = groups[i];
                group.Content = new ContentControl { ID = "GC" + i.ToString(CultureInfo.InvariantCulture) };
                if (group.ContentTemplate != null)
                    group.ContentTemplate.InstantiateIn(group.Content);
                Controls.Add(group.Content);
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            EnsureChildControls();
            foreach (var group in groups)
            {
                if (!group.Visible)
                    continue;
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxnbGroupHeader");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.WriteEncodedText(group.Text ?? string.Empty);
                writer.RenderEndTag();
                if (!group.Expanded)
                    writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxnbGroupContent");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                foreach (var item in group.Items.Where(i => i.Visible))
                {
                    if (!string.IsNullOrEmpty(item.NavigateUrl))
                        writer.AddAttribute(HtmlTextWriterAttribute.Href, ResolveClientUrl(item.NavigateUrl));
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                    writer.WriteEncodedText(item.Text ?? string.Empty);
                    writer.RenderEndTag();
                    writer.WriteBreak();
                }
                if (group.Content != null)
                    group.Content.RenderControl(writer);
                writer.RenderEndTag();
            }
        }
    }
}

namespace DevExpress.Web.ASPxTabControl
{
    /// <summary>A tab of a page control; its content lives in ContentCollection.</summary>
    public class TabPage
    {
        readonly ContentControlCollection contentCollection = new ContentControlCollection();

        public TabPage() { Visible = true; Enabled = true; ClientVisible = true; }
        public TabPage(string text) : this() { Text = text; }
        public TabPage(string text, string name) : this(text) { Name = name; }

        public string Text { get; set; }
        public string Name { get; set; }
        public bool Visible { get; set; }
        /// <summary>
        /// ClientVisible and ToolTip are stored only. A tab with ClientVisible false is still shown
        /// and no tooltip is rendered, whereas DevExpress hides that tab on the client and shows
        /// the tooltip on the tab.
        /// </summary>
        public bool ClientVisible { get; set; }
        public bool Enabled { get; set; }
        public string ToolTip { get; set; }
        public int Index { get; internal set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ContentControlCollection ContentCollection { get { return contentCollection; } }

        public ControlCollection Controls { get { return contentCollection.EnsureContent<ContentControl>().Controls; } }

        public Control FindControl(string id)
        {
            return contentCollection.FindControl(id);
        }

        internal void SetOwner(Control owner)
        {
            contentCollection.SetOwner(owner);
        }
    }

    public class TabPageCollection : Collection<TabPage>
    {
        readonly Control owner;

        public TabPageCollection(Control owner) { this.owner = owner; }

        public TabPage Add(string text) { var t = new TabPage(text); Add(t); return t; }
        public TabPage Add(string text, string name) { var t = new TabPage(text, name); Add(t); return t; }
        public TabPage FindByName(string name) { return this.FirstOrDefault(t => t.Name == name); }
        public TabPage FindByText(string text) { return this.FirstOrDefault(t => t.Text == text); }

        protected override void InsertItem(int index, TabPage item)
        {
            base.InsertItem(index, item);
            item.SetOwner(owner);
            for (int i = 0; i < Count; i++)
                this[i].Index = i;
        }
    }

    public class TabControlEventArgs : EventArgs
    {
        public TabControlEventArgs(TabPage tab) { Tab = tab; }
        public TabPage Tab { get; private set; }
    }

    public class TabControlCancelEventArgs : TabControlEventArgs
    {
        public TabControlCancelEventArgs(TabPage tab) : base(tab) { }
        public bool Cancel { get; set; }
    }

    public delegate void TabControlEventHandler(object source, TabControlEventArgs e);
    public delegate void TabControlCancelEventHandler(object source, TabControlCancelEventArgs e);

    /// <summary>
    /// Tabs over pages; only the active page is shown. With AutoPostBack or a server handler of the switch a tab click
    /// posts back (TabClick, then ActiveTabChanging, then ActiveTabChanged; either of the first two can cancel the
    /// change); otherwise, as in DevExpress, the tab switches on the client, and the page's next request posts it.
    /// </summary>
    [ParseChildren(true), PersistChildren(false)]
    public class ASPxPageControl : ASPxWebControl, INamingContainer, IPostBackEventHandler
    {
        readonly TabPageCollection tabPages;
        readonly ClientSideEvents clientSideEvents = new ClientSideEvents();

        public ASPxPageControl()
        {
            tabPages = new TabPageCollection(this);
        }

        public event TabControlEventHandler ActiveTabChanged;
        public event TabControlCancelEventHandler ActiveTabChanging;
        public event TabControlCancelEventHandler TabClick;

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public TabPageCollection TabPages { get { return tabPages; } }

        public ClientSideEvents ClientSideEvents { get { return clientSideEvents; } }
        public bool AutoPostBack { get; set; }

        public int ActiveTabIndex
        {
            get { object o = ViewState["ActiveTabIndex"]; return o == null ? 0 : (int)o; }
            set { ViewState["ActiveTabIndex"] = value; }
        }

        public TabPage ActiveTabPage
        {
            get { int i = ActiveTabIndex; return i >= 0 && i < tabPages.Count ? tabPages[i] : null; }
            set { ActiveTabIndex = value == null ? -1 : tabPages.IndexOf(value); }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            int index;
            if (Page != null && int.TryParse(Page.Request.Form[UniqueID + "$ATI"], out index) && index >= 0 && index < tabPages.Count)
                ActiveTabIndex = index;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            bool onServer = AutoPostBack || TabClick != null || ActiveTabChanging != null || ActiveTabChanged != null;
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxtcTabs");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            for (int i = 0; i < tabPages.Count; i++)
            {
                var tab = tabPages[i];
                if (!tab.Visible)
                    continue;
                if (tab.Enabled && (i != ActiveTabIndex || !onServer) && Page != null)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, "#");
                    writer.AddAttribute(HtmlTextWriterAttribute.Onclick, onServer
                        ? Page.ClientScript.GetPostBackEventReference(this, i.ToString(CultureInfo.InvariantCulture)) + ";return false;"
                        : "var n='" + ClientID + "';for(var j=0;j<" + tabPages.Count + ";j++){var p=document.getElementById(n+'_C'+j),t=document.getElementById(n+'_T'+j);"
                          + "if(p)p.style.display=j==" + i + "?'':'none';if(t)t.className=j==" + i + "?'dxtcActiveTab':'dxtcTab';}document.getElementById(n+'_ATI').value='" + i + "';return false;");
                }
                writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_T" + i);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, i == ActiveTabIndex ? "dxtcActiveTab" : "dxtcTab");
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.WriteEncodedText(tab.Text ?? tab.Name ?? string.Empty);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            for (int i = 0; i < tabPages.Count; i++)
            {
                if (i != ActiveTabIndex)
                    writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
                writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_C" + i);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxtcPage");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                foreach (var content in tabPages[i].ContentCollection)
                    content.RenderControl(writer);
                writer.RenderEndTag();
            }
            writer.Write("<input type=\"hidden\" id=\"" + ClientID + "_ATI\" name=\"" + UniqueID + "$ATI\" value=\"" + ActiveTabIndex + "\" />");
        }

        void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
        {
            int index;
            if (!int.TryParse(eventArgument, out index) || index < 0 || index >= tabPages.Count)
                return;
            var click = new TabControlCancelEventArgs(tabPages[index]);
            if (TabClick != null)
                TabClick(this, click);
            if (click.Cancel || index == ActiveTabIndex)
                return;
            var changing = new TabControlCancelEventArgs(tabPages[index]);
            if (ActiveTabChanging != null)
                ActiveTabChanging(this, changing);
            if (changing.Cancel)
                return;
            ActiveTabIndex = index;
            if (ActiveTabChanged != null)
                ActiveTabChanged(this, new TabControlEventArgs(tabPages[index]));
        }
    }

    /// <summary>
    /// The tab control here is the page control under another name, with TabPages and content
    /// panels. In DevExpress, ASPxTabControl shows tabs only and holds a Tabs collection rather
    /// than TabPages.
    /// </summary>
    public class ASPxTabControl : ASPxPageControl { }
}

namespace DevExpress.Web.ASPxSplitter
{
    public class SplitterContentControl : ContentControl { }

    /// <summary>A pane of a splitter: its size, collapsed state, nested panes and content.</summary>
    public class SplitterPane
    {
        readonly ContentControlCollection contentCollection = new ContentControlCollection();
        SplitterPaneCollection panes;
        Control owner;

        public SplitterPane() { Visible = true; }
        public SplitterPane(string name) : this() { Name = name; }

        public string Name { get; set; }
        public Unit Size { get; set; }
        public bool Collapsed { get; set; }
        public bool Visible { get; set; }
        public bool ShowCollapseBackwardButton { get; set; }
        public bool ShowCollapseForwardButton { get; set; }
        /// <summary>
        /// ContentUrl is stored but never rendered in this stub, whereas DevExpress loads that page
        /// into a frame inside the pane.
        /// </summary>
        public string ContentUrl { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public SplitterPaneCollection Panes { get { return panes ?? (panes = new SplitterPaneCollection(owner)); } }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ContentControlCollection ContentCollection { get { return contentCollection; } }

        public ControlCollection Controls { get { return contentCollection.EnsureContent<SplitterContentControl>().Controls; } }

        public Control FindControl(string id)
        {
            return contentCollection.FindControl(id);
        }

        internal bool HasPanes { get { return panes != null && panes.Count > 0; } }

        internal void SetOwner(Control newOwner)
        {
            owner = newOwner;
            contentCollection.SetOwner(newOwner);
            if (panes != null)
                panes.SetOwner(newOwner);
        }
    }

    public class SplitterPaneCollection : Collection<SplitterPane>
    {
        Control owner;

        public SplitterPaneCollection(Control owner) { this.owner = owner; }

        public SplitterPane Add(string name) { var p = new SplitterPane(name); Add(p); return p; }

        public SplitterPane GetByName(string name)
        {
            foreach (var pane in this)
            {
                if (pane.Name == name)
                    return pane;
                if (pane.HasPanes)
                {
                    var found = pane.Panes.GetByName(name);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        internal void SetOwner(Control newOwner)
        {
            owner = newOwner;
            foreach (var pane in this)
                pane.SetOwner(newOwner);
        }

        protected override void InsertItem(int index, SplitterPane item)
        {
            base.InsertItem(index, item);
            item.SetOwner(owner);
        }
    }

    /// <summary>Panes side by side (or stacked when Orientation is Vertical), rendered as a table.</summary>
    [ParseChildren(true), PersistChildren(false)]
    public class ASPxSplitter : ASPxWebControl, INamingContainer
    {
        readonly SplitterPaneCollection panes;

        public ASPxSplitter()
        {
            panes = new SplitterPaneCollection(this);
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public SplitterPaneCollection Panes { get { return panes; } }

        public Orientation Orientation { get; set; }
        /// <summary>
        /// AllowResize and the panes' collapse-button flags are ignored, so no separator bar,
        /// resize handle or collapse button is rendered, unlike DevExpress.
        /// </summary>
        public bool AllowResize { get; set; }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            RenderPanes(writer, panes, Orientation);
        }

        static void RenderPanes(HtmlTextWriter writer, SplitterPaneCollection list, Orientation orientation)
        {
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            if (orientation == Orientation.Horizontal)
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            foreach (var pane in list)
            {
                if (!pane.Visible)
                    continue;
                if (orientation == Orientation.Vertical)
                    writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                if (!pane.Size.IsEmpty)
                    writer.AddStyleAttribute(orientation == Orientation.Horizontal ? HtmlTextWriterStyle.Width : HtmlTextWriterStyle.Height, pane.Size.ToString());
                if (pane.Collapsed)
                    writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
                writer.AddStyleAttribute(HtmlTextWriterStyle.VerticalAlign, "top");
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                if (pane.HasPanes)
                    RenderPanes(writer, pane.Panes, orientation == Orientation.Horizontal ? Orientation.Vertical : Orientation.Horizontal);
                foreach (var content in pane.ContentCollection)
                    content.RenderControl(writer);
                writer.RenderEndTag();
                if (orientation == Orientation.Vertical)
                    writer.RenderEndTag();
            }
            if (orientation == Orientation.Horizontal)
                writer.RenderEndTag();
            writer.RenderEndTag();
        }
    }
}

namespace DevExpress.Web.ASPxTreeView
{
    public class TreeViewNode
    {
        List<TreeViewNode> nodes;

        public TreeViewNode() { }
        public TreeViewNode(string text) { Text = text; }
        public TreeViewNode(string text, string name) : this(text) { Name = name; }

        public string Text { get; set; }
        public string Name { get; set; }
        public string NavigateUrl { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<TreeViewNode> Nodes { get { return nodes ?? (nodes = new List<TreeViewNode>()); } }

        internal bool HasNodes { get { return nodes != null && nodes.Count > 0; } }
    }

    /// <summary>Nodes rendered as nested lists.</summary>
    [ParseChildren(true), PersistChildren(false)]
    public class ASPxTreeView : ASPxWebControl
    {
        readonly List<TreeViewNode> nodes = new List<TreeViewNode>();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<TreeViewNode> Nodes { get { return nodes; } }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            RenderNodes(writer, nodes);
        }

        void RenderNodes(HtmlTextWriter writer, List<TreeViewNode> list)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (var node in list)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                if (!string.IsNullOrEmpty(node.NavigateUrl))
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, ResolveClientUrl(node.NavigateUrl));
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.WriteEncodedText(node.Text ?? string.Empty);
                writer.RenderEndTag();
                // Every level is rendered open here, with no expand buttons. DevExpress draws
                // expand buttons and keeps the children of a collapsed node hidden.
                if (node.HasNodes)
                    RenderNodes(writer, node.Nodes);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }
    }
}

namespace DevExpress.Web.ASPxDataView
{
    /// <summary>Repeats ItemTemplate for each row of its data source.</summary>
    [ParseChildren(true), PersistChildren(false)]
    public class ASPxDataView : ASPxDataWebControl, INamingContainer
    {
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(DataViewItemTemplateContainer))]
        public ITemplate ItemTemplate { get; set; }

        protected override void PerformDataBinding(IEnumerable data)
        {
            Controls.Clear();
            int index = 0;
            // Every row is rendered here one after another, with no pager. DevExpress shows the
            // items a page at a time, laid out in columns and rows.
            foreach (object row in data)
            {
                var container = new DataViewItemTemplateContainer(row, index++);
                if (ItemTemplate != null)
                    ItemTemplate.InstantiateIn(container);
                Controls.Add(container);
                container.DataBind();
            }
        }
    }

    public class DataViewItemTemplateContainer : Control, INamingContainer, IDataItemContainer
    {
        public DataViewItemTemplateContainer(object dataItem, int itemIndex)
        {
            DataItem = dataItem;
            ItemIndex = itemIndex;
            ID = "IT" + itemIndex.ToString(CultureInfo.InvariantCulture);
        }

        public object DataItem { get; private set; }
        public int ItemIndex { get; private set; }
        public int DataItemIndex { get { return ItemIndex; } }
        public int DisplayIndex { get { return ItemIndex; } }
    }
}

namespace DevExpress.Web.ASPxUploadControl
{
    /// <summary>A file received by the upload control.</summary>
    public class UploadedFile
    {
        readonly HttpPostedFile postedFile;

        public UploadedFile(HttpPostedFile postedFile)
        {
            this.postedFile = postedFile;
            // Validity here only requires a non-empty file. DevExpress also applies the control's
            // validation settings, such as maximum size and allowed extensions, and this stub has
            // no such settings.
            IsValid = postedFile != null && postedFile.ContentLength > 0;
        }

        public HttpPostedFile PostedFile { get { return postedFile; } }
        public string FileName { get { return postedFile == null ? string.Empty : Path.GetFileName(postedFile.FileName); } }
        public long ContentLength { get { return postedFile == null ? 0 : postedFile.ContentLength; } }
        public string ContentType { get { return postedFile == null ? string.Empty : postedFile.ContentType; } }
        public Stream FileContent { get { return postedFile == null ? Stream.Null : postedFile.InputStream; } }
        public bool IsValid { get; set; }

        public byte[] FileBytes
        {
            get
            {
                if (postedFile == null)
                    return new byte[0];
                var stream = postedFile.InputStream;
                stream.Position = 0;
                var bytes = new byte[postedFile.ContentLength];
                int read = 0;
                while (read < bytes.Length)
                {
                    int n = stream.Read(bytes, read, bytes.Length - read);
                    if (n <= 0)
                        break;
                    read += n;
                }
                return bytes;
            }
        }

        public void SaveAs(string fileName)
        {
            postedFile.SaveAs(fileName);
        }

        public void SaveAs(string fileName, bool allowOverwrite)
        {
            if (!allowOverwrite && File.Exists(fileName))
                throw new IOException("The file '" + fileName + "' already exists.");
            postedFile.SaveAs(fileName);
        }
    }

    public class FileUploadCompleteEventArgs : EventArgs
    {
        public FileUploadCompleteEventArgs(UploadedFile uploadedFile)
        {
            UploadedFile = uploadedFile;
            IsValid = uploadedFile.IsValid;
        }

        public UploadedFile UploadedFile { get; private set; }
        public bool IsValid { get; set; }
        public string ErrorText { get; set; }
        public string CallbackData { get; set; }
    }

    public delegate void FileUploadCompleteEventHandler(object sender, FileUploadCompleteEventArgs e);

    /// <summary>A file input; on postback the posted file is handed to FileUploadComplete.</summary>
    public class ASPxUploadControl : ASPxWebControl, IPostBackDataHandler
    {
        readonly ClientSideEvents clientSideEvents = new ClientSideEvents();

        public ASPxUploadControl() : base(HtmlTextWriterTag.Input) { }

        public event FileUploadCompleteEventHandler FileUploadComplete;

        public ClientSideEvents ClientSideEvents { get { return clientSideEvents; } }
        public UploadedFile UploadedFile { get; private set; }
        public bool ShowUploadButton { get; set; }

        public bool HasFile { get { return UploadedFile != null && UploadedFile.IsValid; } }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null)
            {
                Page.RegisterRequiresPostBack(this);
                if (Page.Form != null)
                    Page.Form.Enctype = "multipart/form-data";
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "file");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            base.AddAttributesToRender(writer);
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            var file = Page.Request.Files[postDataKey];
            if (file == null)
                return false;
            UploadedFile = new UploadedFile(file);
            return true;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
            var args = new FileUploadCompleteEventArgs(UploadedFile);
            if (FileUploadComplete != null)
                FileUploadComplete(this, args);
            // The upload button's post (into a hidden frame) is answered with the outcome alone, for the client FileUploadComplete.
            HttpContext context = HttpContext.Current;
            if (context != null && context.Request.Form[UniqueID] == UploadMarker)
            {
                context.Response.Clear();
                context.Response.Write(new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(new { isValid = args.IsValid, errorText = args.ErrorText, callbackData = args.CallbackData }));
                context.Response.Flush();
                context.Response.SuppressContent = true;
                context.ApplicationInstance.CompleteRequest();
            }
        }

        // Posted under the control's name beside the file, so the page hands the post to the control (a file is not a form field).
        const string UploadMarker = "upload";

        /// <summary>
        /// With ShowUploadButton, an Upload button posts the form with the chosen file (multipart: a control that came with a
        /// callback did not set the form's enctype) into a hidden frame; its answer goes to
        /// the client FileUploadComplete handler as e (isValid, errorText, callbackData), after an invalid file's error text is shown.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (!ShowUploadButton || Page == null)
                return;
            string handler = clientSideEvents.FileUploadComplete.Length > 0 ? clientSideEvents.FileUploadComplete : "function(s,e){}";
            string script = "var f=document.forms[0],n='" + ClientID + "_F',i=document.createElement('iframe'),h=document.createElement('input'),t=f.target;"
                + "i.name=n;i.style.display='none';document.body.appendChild(i);h.type='hidden';h.name='" + UniqueID + "';h.value='" + UploadMarker + "';f.appendChild(h);"
                + "i.onload=function(){var e={};try{e=JSON.parse(i.contentDocument.body.textContent);}catch(x){}i.parentNode.removeChild(i);if(e.isValid===false&&e.errorText)alert(e.errorText);(" + handler + ")(window['"
                + HttpUtility.JavaScriptStringEncode(ClientObjectName) + "'],e);};var c=f.enctype;f.enctype='multipart/form-data';f.target=n;f.submit();f.target=t;f.enctype=c;f.removeChild(h);";
            writer.Write("<input type=\"button\" value=\"Upload\" onclick=\"" + HttpUtility.HtmlAttributeEncode(script) + "\" />");
        }
    }
}
