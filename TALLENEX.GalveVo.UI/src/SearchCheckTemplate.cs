using System;
using DevExpress.Web.ASPxGridView;
using System.Web.UI;
using DevExpress.Web.ASPxEditors;

namespace TALLENEX.GalveVo.UI
{
	public class SearchCheckTemplate : ITemplate
	{
		private string _id;

		public string Id
		{
			get { return _id; }
			set
			{
				if (_id == value)
					return;
				_id = value;
			}
		}

		public SearchCheckTemplate(string id)
		{
			this._id = id;
		}

		#region ITemplate Members
		public void InstantiateIn(Control container)
		{              
			//Create an instance of the CheckBox control
			ASPxCheckBox check = new ASPxCheckBox()
			{
				ID = _id,
                AutoPostBack = false,
				EnableTheming = false
			};

			// The Load handler reads NamingContainer, so the check box must be added to the grid's
			// item template container.
			container.Controls.Add(check);

			//Subscribe to the CheckBox control's Load event
			check.Load += new EventHandler(cb_Load);
		}

		protected void cb_Load(object sender, EventArgs e)
		{
			//Get a reference to the CheckBox control sending the event
			ASPxCheckBox cb = sender as ASPxCheckBox;

			//Get a reference to the parent container
			GridViewDataItemTemplateContainer container = cb.NamingContainer as GridViewDataItemTemplateContainer;

			//Customize the CheckBox instance
			cb.ClientInstanceName = string.Format("cbCheck{0}", container.VisibleIndex);
			// Each row's tick follows the grid's selection on each load.
			cb.Checked = container.Grid.Selection.IsRowSelected(container.VisibleIndex);
			// The client handler embeds the grid's client instance name and this row's visible
			// index, so ticking selects and unticking deselects that row on the current page
			// without a postback.
			cb.ClientSideEvents.CheckedChanged = string.Format("function (s, e) {{ {0}.SelectRowOnPage ({1}, s.GetChecked()); }}", container.Grid.ClientInstanceName, container.VisibleIndex);
		}
		#endregion
	}
}
