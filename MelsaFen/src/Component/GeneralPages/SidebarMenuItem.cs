/*
 * Describes one left-menu entry; Children nests further entries of the same type, forming a tree.
 */
using System.Collections.Generic;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>Sol menü öğesi modeli.</summary>
    public class SidebarMenuItem
    {
        public string Text { get; set; }
        public string Icon { get; set; }
        public string MenuItemName { get; set; }
        public List<SidebarMenuItem> Children { get; set; }
    }
}
