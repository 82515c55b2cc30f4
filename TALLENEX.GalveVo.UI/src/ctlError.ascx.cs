/*
 * Code-behind for an error user control; its load handler does nothing.
 */
using System;


namespace TALLENEX.GalveVo.UI
{
    public class ctlError : BaseControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
