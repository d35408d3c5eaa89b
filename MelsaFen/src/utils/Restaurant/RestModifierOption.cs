/*
 * Plain data holder for one modifier option, carrying its group id, name, extra price, sort
 * position and active flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

namespace MelsaFen.utils.Restaurant
{
    /// <summary>
    /// Represents a modifier option within a group
    /// </summary>
    public class RestModifierOption
    {
        public int Id { get; set; }
        public int GroupId { get; set; }
        public string Name { get; set; }
        public double ExtraPrice { get; set; }
        public int SortOrder { get; set; }
        /// <summary>
        /// Defaults to true, so new options start active unless cleared.
        /// </summary>
        public bool Active { get; set; } = true;
    }
}
