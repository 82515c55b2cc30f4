namespace TALLENEX.GalveVo.Presentation.Helpers.Controls
{
    #region USING_DIRECTIVES

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    #endregion  USING_DIRECTIVES

    /// <summary>
    /// The base class for ACI custom contorls.
    /// </summary>
    public class AciBaseControl : CompositeControl
    {
        #region CONSTANTS
        /// <summary>
        /// A specialized prefix-string used to mark the places where the client should do the Callbacks.
        /// </summary>
        protected const string ACI_CALLBACK = "ACI_CALLBACK;";
        #endregion CONSTANTS

        #region PRIVATE_MEMBERS
        private string __ClientInstanceName;
        private List<string> __DynamicScripts;
        #endregion PRIVATE_MEMBERS

        #region PUBLIC_PROPERTIES

        /// <summary>
        /// Gets or sets a javascript variable name pointing to the client side behavior of the control.
        /// </summary>
        [
        Bindable(false),
        Category("Behavior"),
        Description("The javascript variable name pointing to the client side behavior of the control."),
        Localizable(false),
        Themeable(false)
        ]
        public virtual string ClientInstanceName
        {
            get
            {
                // Falls back to ClientID when unset or set to an empty string, so the getter never
                // returns empty once the control has an id.
                if (string.IsNullOrEmpty(__ClientInstanceName))
                {
                    __ClientInstanceName = this.ClientID;
                }
                return __ClientInstanceName;
            }
            set { __ClientInstanceName = value; }
        }

        /// <summary>
        /// Gets or sets the Visibility of the Client
        /// </summary>
        [
        Bindable(true),
        Category("Appearance"),
        Description("Show/Hide the control on the client side."),
        Localizable(false),
        Themeable(true)
        ]
        public bool ClientVisible
        {
            get
            {
                // Case-sensitive comparison: only the exact style value "none" counts as hidden;
                // any other or absent display value counts as visible.
                return (string.Compare(this.Style["display"], "none", false) == 0) ? false : true;
            }

            set
            {
                // Showing the control sets inline-block, which replaces whatever display value was
                // set before.
                this.Style["display"] = ((value) ? "inline-block" : "none");
            }
        }

        /// <summary>
        /// Gets or sets a flag Telling whether the control has been PreRendered.
        /// </summary>
        private bool HasBeenPreRendered { get; set; }

        /// <summary>
        /// A collection for DynamicScripts to be added to parent control.
        /// 
        /// NOTE: Scripts should not have '' and other invalid javascript characters in them because they will be 
        ///       inlined by ASP.NET and the WHOLE control will not be passed on to the client.
        /// </summary>
        public List<string> DynamicScripts
        {
            get
            {
                if (__DynamicScripts == null)
                {
                    __DynamicScripts = new List<string>();
                }
                return __DynamicScripts;
            }
        }
        #endregion PUBLIC_PROPERTIES

        #region CTORS
        /// <summary>
        /// .CTOR
        /// </summary>
        protected AciBaseControl()
        { }
        #endregion CTORS

        #region METHODS

        /// <summary>
        /// The override on Load method
        /// </summary>
        /// <param name="e">Event args</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// The override on OnPreRender method
        /// </summary>
        /// <param name="e">Event args</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            this.HasBeenPreRendered = true;
        }

        /// <summary>
        /// The override for Render method
        /// </summary>
        /// <param name="writer">text writer</param>
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            // Render can run without OnPreRender having been called on this control; this makes
            // pre-render work run once before output.
            if (!this.HasBeenPreRendered)
            {
                this.OnPreRender(null);
            }

            bool isCallback = this.Page.IsCallback;

            base.Render(writer);

            // Scripts are written after the control's own markup, each on its own line, inside one
            // script block whose id is built from ClientID so it is unique per control.
            if (this.DynamicScripts.Count > 0)
            {
                writer.Write(string.Format("<script type='text/javascript'id='dxss_{0}_base' >", this.ClientID));
                foreach (String s in DynamicScripts)
                {
                    writer.Write(string.Format(" {0} \n ", s));
                }
                writer.Write(";</script>");
            }
        }

        /// <summary>
        /// The override for EnsureChildControls method
        /// </summary>
        protected override void EnsureChildControls()
        {
            // The flag is set before creating children so any EnsureChildControls call made during
            // creation does not recurse.
            if (!this.ChildControlsCreated)
            {
                this.ChildControlsCreated = true;
                this.CreateChildControls();
            }
        }

        /// <summary>
        /// The override for CreateChildControls
        /// </summary>
        protected override void CreateChildControls()
        {
            // Derived controls build their hierarchy here before the base creation runs.
            this.CreateControlHierarchy();
            base.CreateChildControls();
        }

        /// <summary>
        /// A virtual method for derived classes to use to create control hierarchy.
        /// </summary>
        protected virtual void CreateControlHierarchy()
        { }

        #endregion METHODS
    }
}
