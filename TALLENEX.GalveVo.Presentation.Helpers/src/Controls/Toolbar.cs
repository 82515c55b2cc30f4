/*
 * Renders a horizontal toolbar of DevExpress buttons, one for each ToolbarItem in ItemList that
 * has a non-null Command. CreateControlHierarchy builds a fixed frame of nested panels that ends
 * in an unstyled list. OnPreRender then adds a floated list item holding a button for each
 * qualifying item. Each item's Command and CausesValidation reach the client through the button's
 * JSProperties (cpCommand, cpCausesValidation), and no button posts back by itself. ToolbarItem
 * holds the settings for one button, including the client Click script in its
 * ToolbarItemClientEvents.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System;
using DevExpress.Web.ASPxEditors;

namespace TALLENEX.GalveVo.Presentation.Helpers.Controls
{
    /// <summary>
    /// This class defines the custom web control for a toolbar of buttons
    /// </summary>
    [ToolboxData("<{0}:Toolbar runat=\"server\" ></{0}:Toolbar>")]
    [PersistChildren(false)]
    [ParseChildren(true)]
    [ToolboxBitmap(typeof(ActionListButton), "toolbar.png")]
    [DefaultProperty("Text")]
    public class Toolbar : AciBaseControl, INamingContainer
    {
        #region Constructors and initializers

        /// <summary>
        /// The image position is set through the field rather than the property, so the
        /// ImagePosition setter and its ItemCssClass handling are not run here.
        /// </summary>
        public Toolbar()
        {
            EnableViewState = false;
            EnableSeparator = false;
            _imagePosition = ImagePositionEnum.Left;
            ItemList = new List<ToolbarItem>();
        }

        #endregion

        #region Styles

        /// <summary>
        /// CSS classes for the outer box, content box, list box and each item panel, from the
        /// outside in.
        /// </summary>
        private const string Cssclass = "toolbar_Box";
        private const string ItemlistContainerCssclass = "toolbar_BoxContent";
        private const string ItemlistCssclass = "toolbar_BoxContentList";
        private const string ItemContentCssclass = "toolbar_BoxContentItem";

        #endregion

        #region Objets for controls

        private Panel _toolbarListDiv;
        private HtmlGenericControl _btnBox;
        private Panel _toolbarDiv;

         /// <summary>
        /// Creates the control hierarchy.
        /// </summary>
        protected override void CreateControlHierarchy()
        {
            // The nesting is toolbarDiv > toolbarContentDiv > toolbarListDiv > ul. The background
            // is copied from HeaderBackgroundImage, whose getter reads this same panel's style.
            _toolbarDiv = new Panel { ID = "toolbarDiv", EnableViewState = false, CssClass = Cssclass };
            _toolbarDiv.Style[HtmlTextWriterStyle.BackgroundImage] = HeaderBackgroundImage;

            var toolbarContentDiv = new Panel { ID = "toolbarContentDiv", EnableViewState = false, CssClass = ItemlistContainerCssclass };
            _toolbarDiv.Controls.Add(toolbarContentDiv);

            _toolbarListDiv = new Panel { ID = "toolbarListDiv", EnableViewState = false, CssClass = ItemlistCssclass };
            toolbarContentDiv.Controls.Add(_toolbarListDiv);

            // The ul's bullets, margin and padding are removed so the floated li elements sit
            // flush in a row.
            _btnBox = new HtmlGenericControl("ul") { ID = "__btnBox", EnableViewState = false };
            _btnBox.Style.Add(HtmlTextWriterStyle.ListStyleType, "none");
            _btnBox.Style.Add(HtmlTextWriterStyle.Margin, "0");
            _btnBox.Style.Add(HtmlTextWriterStyle.Padding, "0");

            _toolbarListDiv.Controls.Add(_btnBox);

            Controls.Add(_toolbarDiv);

           

        }

        /// <summary>
        /// Buttons are added at PreRender, after load and postback events, so changes that event
        /// handlers make to ItemList show up.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            EnsureChildControls();

            
            foreach (ToolbarItem item in ItemList)
            {
                // Items with a null Command get no button. An empty Command still gets a button
                // but no cpCommand property.
                if (item != null && item.Command != null)
                {
                    HtmlGenericControl btnListItem = new HtmlGenericControl("li") {EnableViewState = false};
                    _btnBox.Controls.Add(btnListItem);
                    btnListItem.Style.Add("float", "left");
                    btnListItem.Style.Add("margin-right", "3px");
                    


                    Panel divContact = new Panel { EnableViewState = false,  CssClass = ItemContentCssclass};
                    
                    btnListItem.Controls.Add(divContact);
   
        
                    // The button's ID comes from the item's ID, and its client instance name falls
                    // back to that ID when the item sets none.
                    ASPxButton btn = new ASPxButton { ID = item.ID, Text = item.Text, EnableViewState = false, AutoPostBack = false, Height = Unit.Pixel(20), ClientInstanceName = !string.IsNullOrEmpty(item.ClientInstanceName) ? item.ClientInstanceName : item.ID};
                    if (!string.IsNullOrEmpty(item.ImageUrl))
                    {
                        btn.Image.Url = item.ImageUrl;
                        // The position is mapped by enum name: ImagePositionEnum.Right becomes
                        // "Right", which is parsed into DevExpress ImagePosition.Right. It is
                        // applied only when the item has an image.
                        btn.ImagePosition = (ImagePosition)Enum.Parse(typeof(ImagePosition), _imagePosition.ToString());
                    }
                    if (item.CausesValidation != null && item.CausesValidation.HasValue)
                    {
                        // tha CausesValidation don´t work on serverside this is a new control that make this happend, it works on client correctly so in this case, we can eliminate it.
                        btn.CausesValidation = item.CausesValidation.Value;

                        // CausesValidation is also set as a client property, written in lowercase
                        // JavaScript spelling, for example "false".
                        if (btn.JSProperties.ContainsKey("cpCausesValidation"))
                        {
                            btn.JSProperties["cpCausesValidation"] = item.CausesValidation.Value.ToString().ToLower();
                        }
                        else
                        {
                            btn.JSProperties.Add("cpCausesValidation", item.CausesValidation.Value.ToString().ToLower());
                        }
                    }

                    
                    btn.Paddings.Padding = Unit.Pixel(0);

                    // The item's client Click script is copied to the button as given.
                    btn.ClientSideEvents.Click = item.ClientSideEvents.Click;  
                    if (!string.IsNullOrEmpty(item.Command))
                    {
                        if (btn.JSProperties.ContainsKey("cpCommand"))
                        {
                            btn.JSProperties["cpCommand"] = item.Command;
                        }
                        else
                        {
                            btn.JSProperties.Add("cpCommand", item.Command);
                        }
                    }

                    divContact.Controls.Add(btn);
                }
            }
        }


        #endregion


        #region Properties

        [Browsable(true), Themeable(true), Localizable(false)]
        public bool EnableSeparator { get; set; }

        [Localizable(false), Browsable(true), Themeable(true)]
        public string SeparatorImageUrl
        {
            get
            {                
                return _separatorImageUrl;
            }

            set
            {
                // The value is resolved on assignment, so "~/img/sep.png" is stored as a URL
                // relative to the client.
                _separatorImageUrl = ResolveClientUrl(value);
            }
        }

        [Browsable(true), Themeable(true), Localizable(false)]
        public string ItemCssClass
        {
            get
            {
                 return _itemCssClass;
            }
            set
            {
                EnsureChildControls();
                _itemCssClass = value;
                // The fixed list class is kept and the value is appended: "big" gives
                // "toolbar_BoxContentList big".
                _toolbarListDiv.CssClass = string.Format("{0} {1}", ItemlistCssclass, value);
            }
        }

         /// <summary>
         /// Only the stored position is read when the buttons are built; the ItemCssClass branch
         /// runs only while ItemCssClass is empty.
         /// </summary>
         [Localizable(false), Browsable(true), Themeable(true)]
         public ImagePositionEnum ImagePosition
         {
             get { return _imagePosition;}
             set 
             {
                 _imagePosition = value;
                 if (string.IsNullOrEmpty(ItemCssClass) )
                 {
                     if (value == ImagePositionEnum.Left ||
                         value == ImagePositionEnum.Top)
                     {
                         ItemCssClass = "";
                     }
                     else
                     {
                         ItemCssClass = "";
                     }
                 }
             }
         }

        /// <summary>
        /// Items are read only once, at PreRender, and null entries are skipped.
        /// </summary>
        [Browsable(false), PersistenceMode(PersistenceMode.InnerProperty), Themeable(true), Localizable(false)]
        public List<ToolbarItem> ItemList { get; set; }



        #region Background
        /// <summary>
        /// Specifies the URL to an image file to display in the background.
        /// </summary>
        [
        Browsable(true),
        Bindable(true, BindingDirection.TwoWay),
        Category("Appearance"),
        Description("URL of the background image."),
        Themeable(true)]
        public string HeaderBackgroundImage
        {
            // Returns "" when no background image style is set.
            get
            {
                EnsureChildControls();
                return _toolbarDiv.Style[HtmlTextWriterStyle.BackgroundImage] ?? "";
            }
        

            set
            {
                // The resolved client URL is stored as the raw value of the background-image
                // style.
                EnsureChildControls();
                // The resolved client URL is stored as the raw value of the background-image
                // style; the style writer renders it as url(...).
                _toolbarDiv.Style[HtmlTextWriterStyle.BackgroundImage] = ResolveClientUrl(value);
            }
        }
        #endregion

        /// <summary>
        /// Each member name must match a DevExpress ImagePosition name, because OnPreRender
        /// converts between them by name.
        /// </summary>
        public enum ImagePositionEnum
        {
            /// <summary>
            /// Image is aligned at left
            /// </summary>
            Left,
            /// <summary>
            /// Image is aligned at top
            /// </summary>
            Top,
            /// <summary>
            /// Image is aligned at Right
            /// </summary>
            Right,
            /// <summary>
            /// Image is aligned at bottom
            /// </summary>
            Bottom,
        }

        #endregion
        
        private string _separatorImageUrl;
        private string _itemCssClass;
        private ImagePositionEnum _imagePosition;
    }


    /// <summary>
    /// Holds the settings for one toolbar button. Toolbar reads these settings to build an
    /// ASPxButton, and ImageUrl is resolved with ResolveClientUrl when it is set.
    /// </summary>
    public class ToolbarItem : AciBaseControl, INamingContainer
    {
        private string _imageUrl;

        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        /// <value>The command.</value>
        public string Command { get; set; }

        /// <summary>
        /// Gets or sets the button causes validation.
        /// </summary>
        /// <value>The button causes validation.</value>
        public bool? CausesValidation { get; set; }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        /// <value>The label.</value>
        public string Text { get; set; }
        /// <summary>
        /// Gets or sets the new value image url.
        /// </summary>
        /// <value>The new value image url.</value>
        public string ImageUrl { get { return _imageUrl; } set { _imageUrl = ResolveClientUrl(value); } }
        /// <summary>
        /// Gets or sets the new value CSS span class.
        /// </summary>
        /// <value>The new value CSS span class.</value>
        public override string CssClass { get; set; }

        /// <summary>
        /// The constructor creates this holder, and Toolbar reads its Click without a null check.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ToolbarItemClientEvents ClientSideEvents { get; set; }

        public ToolbarItem()
        {
            ClientSideEvents = new ToolbarItemClientEvents();
        }

        /// <summary>
        /// key becomes the Command. imageUrl passes through the ImageUrl setter and is resolved.
        /// </summary>
        public ToolbarItem(string key, string text, string imageUrl) : this()
        {
            Command = key;
            Text = text;
            ImageUrl = imageUrl;
        }

        /// <summary>
        /// No image is set, so Toolbar applies no image or image position to this button.
        /// </summary>
        public ToolbarItem(string key, string text) : this()
        {
            Command = key;
            Text = text;
        }
        /// <summary>
        /// Click holds client script text that Toolbar copies into the button's client Click event.
        /// </summary>
        public class ToolbarItemClientEvents : HtmlGenericControl
        {
            public string Click { get; set; }

            public ToolbarItemClientEvents() { }
            public ToolbarItemClientEvents(string tag) : base(tag) { }
        }
    }
}
