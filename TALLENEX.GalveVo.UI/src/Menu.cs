/*
 * Plain data holder for a menu entry: id, parent id, order, name, icon, tab id, tab name, and
 * first and last node flags.
 */
using System.CodeDom;

namespace TALLENEX.GalveVo.UI
{
    public class Menu
    {
        /// <summary>
        /// Leaves the numbers at 0, the strings (including TabName) null and both flags false until
        /// the properties are set.
        /// </summary>
        public Menu() { }

        /// <summary>
        /// The LastNode argument sets LastNode; TabName is not set here.
        /// </summary>
        public Menu(int MenuId, int ParentId, int MenuOrder, string MenuName, string MenuIcon, int TabId, bool FirstNode, bool LastNode)
        {
          this.ParentId = ParentId;
          this.MenuOrder = MenuOrder;
          this.MenuId = MenuId;
          this.MenuName = MenuName;
          this.MenuIcon = MenuIcon;
          this.TabId = TabId;
          this.FirstNode = FirstNode;
          this.LastNode = LastNode;
        }

        public int MenuId { get; set; }
        public int MenuOrder { get; set; }
        public int ParentId { get; set; }
        public string MenuName { get; set; }
        public string MenuIcon { get; set; }
        public int TabId { get; set; }
        public string TabName { get; set; }
        public bool FirstNode { get; set; }
        public bool LastNode { get; set; }
    }
}
