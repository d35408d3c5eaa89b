/*
 * Holds a header string and its list of sidebar items, together making one sidebar group.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MelsaFen.Component.GeneralPages
{
    public class SidebarMenuGroup
    {
        public string Header { get; set; }
        /// <summary>
        /// Starts as an empty list, so items can be added without first assigning one.
        /// </summary>
        public List<SidebarMenuItem> Items { get; set; } = new List<SidebarMenuItem>();
    }
}
