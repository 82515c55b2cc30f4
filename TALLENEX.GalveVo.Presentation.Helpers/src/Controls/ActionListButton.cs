/*
 * Renders a drop-down action button: a DevExpress button that opens a popup menu whose entries
 * come from the ActionItem elements in Items. The button and menu are created in
 * CreateControlHierarchy. The menu entries and a single client-side ItemClick script are rebuilt
 * from Items in both OnLoad and OnPreRender. On a postback, Page_LoadComplete reads the item index
 * from the posted event argument and sends it, like the menu's own server ItemClick event, to
 * __Menu_ItemClick. __Menu_ItemClick raises Click at most once per control instance. Client
 * scripts swap the button's arrow image between CollapsedImageUrl and ExpandedImageUrl as the menu
 * opens and closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxMenu;
using DevExpress.Web.ASPxClasses;
using System.Text.RegularExpressions;
using MenuItem = DevExpress.Web.ASPxMenu.MenuItem;
using MenuItemEventArgs = DevExpress.Web.ASPxMenu.MenuItemEventArgs;

namespace TALLENEX.GalveVo.Presentation.Helpers.Controls
{
    /// <summary>
    /// Text, Width, Height, CssClass, CausesValidation and ClientInstanceName are forwarded to the
    /// inner button. Each accessor calls EnsureChildControls first, so the button exists before it
    /// is read or written.
    /// </summary>
    [ToolboxData("<{0}:ActionListButton runat=\"server\" ></{0}:ActionListButton>"), PersistChildren(false), ParseChildren(true), DefaultProperty("Text"), ToolboxBitmap(typeof(ActionListButton), "ActionListButton.cube.jpg")]
    public class ActionListButton : AciBaseControl, INamingContainer
    {
        // methods
        public ActionListButton()
        {
            // Only entries whose TagName is "ActionItem" become menu entries; any other
            // HtmlGenericControl in Items is ignored.
            Items = new List<HtmlGenericControl>();
            // With view state off, menu items are not carried across requests;
            // RecreateActionOptions rebuilds them from Items on every load.
            EnableViewState = false;
            Style["vertical-align"] = "middle";
            Style["margin"] = "0px";
            Style["padding"] = "0px";
            ExpandedImageUrl = "images/actionlistbtn_arrow.png";
            CollapsedImageUrl = "images/actionlistbtn_arrow.png";
        }

        protected override void CreateControlHierarchy()
        {
            // Clearing first means that building the hierarchy again replaces the button and menu
            // instead of adding a second pair.
            Controls.Clear();

            // AutoPostBack is off, so clicking the button only opens the menu; the image on the
            // right is the arrow that the popup scripts swap.
            __btn = new ASPxButton() { ID = "_0", EnableViewState = false, AutoPostBack = false, ImagePosition = ImagePosition.Right, ImageSpacing = Unit.Pixel(5), ImageUrl = this.CollapsedImageUrl };
            __btn.Paddings.Padding = Unit.Pixel(0);

            // PopupElementID links the menu to the button by its ID. AutoPostBack is on, so
            // choosing an item posts back and reaches the server ItemClick handler.
            __actionList = new ASPxPopupMenu()
            {
                ID = "_1",
                AutoPostBack = true,
                EnableHotTrack = true,
                EnableViewState = false,
                PopupAction = PopupAction.LeftMouseClick,
                PopupElementID = __btn.ID,
                EnableAnimation = true,
                PopupHorizontalAlign = PopupHorizontalAlign.RightSides,
                PopupVerticalAlign = PopupVerticalAlign.Below
            };
            __actionList.ItemLinkMode = ItemLinkMode.TextOnly;
            __actionList.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
            this.Controls.Add(__actionList);           
            this.Controls.Add(__btn);
        }

        /// <summary>
        /// Adds one MenuItem per ActionItem, using Text as the caption and ActionID as the item
        /// name. It also builds one JavaScript function with a case for each item, keyed by the
        /// escaped item text. If two items have the same Text, only the first matching case runs in
        /// the browser.
        /// </summary>
        private void RecreateActionOptions()
        {
            __actionList.Items.Clear();
            var menuScript = new StringBuilder("function(s,e){ s.Hide(); switch(escape(e.item.GetText())) { case '': break; ");
            foreach (HtmlGenericControl a in Items)
            {
                if (a.TagName == "ActionItem")
                {
                    MenuItem item = __actionList.Items.Add(a.Attributes["Text"], a.Attributes["ActionID"]);
                    if( !string.IsNullOrEmpty(a.Attributes["ImageUrl"]) )
                    {
                        item.Image.Url = a.Attributes["ImageUrl"];
                        item.Image.Width = Unit.Pixel(16);
                    }
                    // A pixel-width button narrows each item by 7 px: a 120 px button gives 113 px
                    // items. With any other unit, the item width is left unchanged.
                    item.ItemStyle.Width = __btn.Width.Type == UnitType.Pixel ? Unit.Pixel((int)__btn.Width.Value - 7) : item.ItemStyle.Width;
                    // The key is built to equal the browser's escape() of the text.
                    menuScript.Append("case '").Append(EscapeLikeBrowser(a.Attributes["Text"])).Append("': {");
                    if( !string.IsNullOrEmpty(a.Attributes["Validate"]) )
                    {
                        // The Validate text is inserted as is and must evaluate to a function of
                        // e. For example, Validate="checkForm" emits "var cc = checkForm; if(
                        // !cc(e) ) {...}", which cancels the postback when checkForm(e) is false.
                        menuScript.Append(" var cc = ").Append(a.Attributes["Validate"]).Append("; if( !cc(e) ) { e.processOnServer=false; return; } ");
                    }
                    if( !string.IsNullOrEmpty(a.Attributes["ConfirmActionMsg"]))
                    {
                        // Single quotes are escaped so a message like Don't stays inside the
                        // JavaScript string literal. The confirm result decides whether the click
                        // is processed on the server.
                        menuScript.Append(" e.processOnServer = confirm('").Append(a.Attributes["ConfirmActionMsg"].Replace("'","\\'")).Append("');");
                    }
                    menuScript.Append("} break;");
                }
            }
            // The format string's "}}}}" outputs "}}", which closes the switch and then the
            // function.
            __actionList.ClientSideEvents.ItemClick = string.Format("{0} }}}}", menuScript);
        }

        /// <summary>
        /// Reproduces the browser's escape(). Letters, digits and @*_+-./ are kept, other
        /// characters below 256 become %XX, and the rest become %uXXXX. For example, "Save as"
        /// becomes "Save%20as", "é" becomes "%E9", "€" becomes "%u20AC" and a quote becomes "%27".
        /// </summary>
        private static string EscapeLikeBrowser(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in s)
            {
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || "@*_+-./".IndexOf(c) >= 0)
                    sb.Append(c);
                else if (c < 256)
                    sb.Append('%').Append(((int)c).ToString("X2"));
                else
                    sb.Append("%u").Append(((int)c).ToString("X4"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Group 1 holds the digits after "CLICK:". "CLICK:" with no digits matches, but TryParse
        /// then fails and nothing is raised.
        /// </summary>
        private static Regex __ParseEventArgument = new Regex("^CLICK:([\\d]*)$", RegexOptions.Compiled | RegexOptions.Singleline);
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The popup handlers receive the button's client object, named by ClientInstanceName
            // or, when that is empty, by ID.
            __actionList.ClientSideEvents.PopUp = string.Format("function(s,e){{ ActionListButton_ShowPopup({0}); }}", !string.IsNullOrEmpty(this.ClientInstanceName) ? this.ClientInstanceName : this.ID);
            __actionList.ClientSideEvents.CloseUp = string.Format("function(s,e){{ ActionListButton_ClosePopup({0}); }}", !string.IsNullOrEmpty(this.ClientInstanceName) ? this.ClientInstanceName : this.ID);
            // Both this event and Page_LoadComplete can deliver the same click; __HasFired keeps
            // Click from being raised twice.
            __actionList.ItemClick += __Menu_ItemClick;
            // Rebuilding here ensures the menu items exist before Page_LoadComplete looks one up
            // by its posted index.
            RecreateActionOptions();


            Page.LoadComplete += Page_LoadComplete;
        }

        private void Page_LoadComplete(object sender, EventArgs e)
        {
            // Only runs when this control's popup menu is the postback's event target.
            if (HttpContext.Current.Request.Form["__EVENTTARGET"] == __actionList.UniqueID)
            {
                // parse  --- __doPostBack( 'MenuID', 'CLICK:index' );
                Match m = __ParseEventArgument.Match(HttpContext.Current.Request.Form["__EVENTARGUMENT"]);
                if (m != null && m.Groups.Count >= 2 && m.Groups[1].Captures.Count > 0)
                {
                    int idx = 0;
                    if (Int32.TryParse(m.Groups[1].Captures[0].Value, out idx))
                    {
                        // Out-of-range indexes are ignored: with 3 items, "CLICK:3" raises
                        // nothing. A digit string too long for Int32 already fails TryParse.
                        if (__actionList.Items.Count > idx)
                        {
                            MenuItem i = __actionList.Items[idx];
                            __Menu_ItemClick(__actionList, new MenuItemEventArgs(i));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when Click has no subscribers, and in that case __HasFired stays false.
        /// </summary>
        private void __Menu_ItemClick(object source, MenuItemEventArgs e)
        {
            if (Click != null && !__HasFired)
            {
                //Flag to not fire it again.
                __HasFired = true;
                // The event carries a new ActionItem holding the menu item's Name as ActionID and
                // its Text, not the instance from Items.
                Click(this, new ActionItemEventArgs(new ActionItem() { ActionID = e.Item.Name, Text = e.Item.Text }));
            }
        }

        /// <summary>
        /// Defines the two global functions called by the menu's PopUp and CloseUp handlers. Using
        /// jQuery, they find the image element whose id is the button's main element id plus
        /// "_BImg" and set its src; the URLs are inserted as is inside single quotes.
        /// </summary>
        protected string InitScript()
        {
            return string.Format(@"
window.ActionListButton_ShowPopup = function(button){{ $('#'+button.GetMainElement().id+'_BImg').attr('src','{0}'); }};
window.ActionListButton_ClosePopup = function(button){{ $('#'+button.GetMainElement().id+'_BImg').attr('src','{1}'); }};
", ExpandedImageUrl, CollapsedImageUrl );
        }

        /// <summary>
        /// Rebuilding again here picks up changes made to Items during event handling. The menu
        /// name defaults to the client instance name plus "Popup", for example "saveBtnPopup".
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            RecreateActionOptions();
            if (string.IsNullOrEmpty(this.ClientInstanceName))
            {
                this.ClientInstanceName = this.ID;
            }
            if (string.IsNullOrEmpty(this.MenuClientInstanceName))
            {
                this.MenuClientInstanceName = string.Format("{0}Popup", this.ClientInstanceName);
            }
            if (!string.IsNullOrEmpty(InitScript()))
            {
                // The key is this control's ClientID, so each button on a page registers its own
                // copy of the script.
                this.Page.ClientScript.RegisterStartupScript(typeof(ActionListButton), this.ClientID, InitScript(),true);
            }
            
            // Targets the button's rendered elements by the suffixes _BTC and _CD appended to its
            // ClientID. It centres the content cell and sets the second cell to 26px.
            string script = string.Format(@"$('#{0}_BTC').attr('align','center');$('#{0}_BTC').css('width','100%');$('#{0}_CD > table > tbody > tr > td').eq(1).css('width','26px');"
                                 , this.__btn.ClientID);
            this.DynamicScripts.Add(script);
            this.DynamicScripts.Add(string.Format(@"
window.ActionListButton_ShowPopup = function(button){{ $('#'+button.GetMainElement().id+'_BImg').attr('src','{0}'); }};
window.ActionListButton_ClosePopup = function(button){{ $('#'+button.GetMainElement().id+'_BImg').attr('src','{1}'); }};
", ExpandedImageUrl, CollapsedImageUrl ));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // During a callback, InitScript is also written inline, passed to
            // __registerDynamicScript, in a script tag whose id is built from ClientID.
            base.Render(writer);
            if (this.Page.IsCallback)
            {

                writer.Write(string.Format("<script type='text/javascript' id='dxss_{0}'>__registerDynamicScript(function(){{ {1} }});</script>", this.ClientID, InitScript()));
            }
        }
        
        // properties
        public override string ClientID
        {
            // Returns the inner button's client ID rather than the wrapper's, so scripts built
            // with ClientID address the button.
            get
            {
                EnsureChildControls();
                return __btn.ClientID;
            }
        }

        /// <summary>
        /// Set only in OnPreRender, and only when no name has been assigned.
        /// </summary>
        private string MenuClientInstanceName
        {
            get
            {
                EnsureChildControls();
                return __actionList.ClientInstanceName;
            }
            set
            {
                EnsureChildControls();
                __actionList.ClientInstanceName = value;
            }
        }


        [Category("Event")]
        [Browsable(true)]
        [Bindable(true)]
        [Localizable(false)]
        public event EventHandler<ActionItemEventArgs> Click;


        /// <summary>
        /// The page parser fills this list from inner markup; the constructor starts it empty.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<HtmlGenericControl> Items { get; set; }

        /// <summary>
        /// This defines the image shown before any drop down is shown.
        /// </summary>
        [Category("Appearance"), Description("Button image url when the list is closed."), Bindable(true), Themeable(true), Localizable(false)]
        public string CollapsedImageUrl { get; set; }

        /// <summary>
        /// This defines the image shown after the drop down is shown.
        /// </summary>
        [Category("Appearance"), Description("Button image url when the list is opened."), Bindable(true), Localizable(false), Themeable(true)]
        public string ExpandedImageUrl { get; set; }

        [Category("Appearance"), Description("Button caption text."), Bindable(true), Themeable(true), Localizable(true)]
        public string Text
        {
            get
            {
                EnsureChildControls();
                return __btn.Text;
            }
            set
            {
                EnsureChildControls();
                __btn.Text = value;
            }
        }

        [Themeable(true), Category("Appearance"), Description("Should the button raise validation."), DefaultValue(true), Bindable(true), Localizable(true)]
        public bool CausesValidation
        {
            get
            {
                EnsureChildControls();
                return __btn.CausesValidation;
            }
            set
            {
                EnsureChildControls();
                __btn.CausesValidation = value;
            }
        }

        [Category("Appearance"), Description("Action button client instance name."), Localizable(true), Bindable(true), Themeable(true)]
        public override string ClientInstanceName
        {
            get
            {
                EnsureChildControls();
                return __btn.ClientInstanceName;
            }
            set
            {
                EnsureChildControls();
                __btn.ClientInstanceName = value;
            }
        }

        [Category("Appearance"), Description("Action button width."), Localizable(false), Bindable(true), Themeable(true)]
        public Unit Width
        {
            get
            {
                EnsureChildControls();
                return __btn.Width;
            }
            set
            {
                EnsureChildControls();
                __btn.Width = value;
            }
        }

        [Category("Appearance"), Description("Action button height."), Localizable(false), Bindable(true), Themeable(true)]
        public Unit Height
        {
            get
            {
                EnsureChildControls();
                return __btn.Height;
            }
            set
            {
                EnsureChildControls();
                __btn.Height = value;
            }
        }

        [Category("Appearance"), Description("Action button css class."), Localizable(false), Bindable(true), Themeable(true)]
        public override string CssClass
        {
            get
            {
                EnsureChildControls();
                return __btn.CssClass;
            }
            set
            {
                EnsureChildControls();
                __btn.CssClass = value;
            }
        }

        /// <summary>
        /// The menu and the button render inside a wrapping div.
        /// </summary>
        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        /// <summary>
        /// Each value is stored as an attribute under the same key that RecreateActionOptions
        /// reads, such as "Text" or "ActionID".
        /// </summary>
        public class ActionItem : HtmlGenericControl
        {
            public string ActionID {
                get { return this.Attributes["ActionID"]; }
                set { this.Attributes["ActionID"] = value; }
            }
            public string Text {
                get { return this.Attributes["Text"]; }
                set { this.Attributes["Text"] = value; }
            }
            public string ImageUrl {
                get { return this.Attributes["ImageUrl"]; }
                set { this.Attributes["ImageUrl"] = value; }
            }
            public string ConfirmActionMsg {
                get { return this.Attributes["ConfirmActionMsg"]; }
                set { this.Attributes["ConfirmActionMsg"] = value; }
            }
            public string Validate {
                get { return this.Attributes["Validate"]; }
                set { this.Attributes["Validate"] = value; }
            }

            public ActionItem()
            {
                // RecreateActionOptions turns only elements with this tag name into menu entries.
                this.TagName = "ActionItem";
            }
        }

        public class ActionItemEventArgs : EventArgs
        {
            public ActionItemEventArgs(ActionItem item)
            {
                this.Item = item;
            }

            public ActionItem Item { get; private set; }
        }

        private ASPxButton __btn;
        private ASPxPopupMenu __actionList;
        /// <summary>
        /// Set when Click is raised and never cleared in this class, so Click fires at most once
        /// per control instance.
        /// </summary>
        private bool __HasFired;
    }
}
