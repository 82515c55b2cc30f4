using System.Web;
using System.Web.UI.WebControls;

namespace TALLENEX.GalveVo.Presentation.Helpers
{
    /// <summary>
    /// Summary description for AcquisitionSelection
    /// </summary>
    public class AcquisitionSelection
    {
        /// <summary>
        /// Holds no state or behaviour.
        /// </summary>
        public AcquisitionSelection()
        {
        }
    }
}
