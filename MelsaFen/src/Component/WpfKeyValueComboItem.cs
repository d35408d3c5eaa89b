/*
 * Mutable key/value item for WPF lists, with an integer Key and display text in Value. ToString
 * returns the text, so a ComboBox without a display path or template shows it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WpfButton = System.Windows.Controls.Button;
using WpfCursors = System.Windows.Input.Cursors;
using WpfFontWeights = System.Windows.FontWeights;
using WpfPoint = System.Windows.Point;
using WpfVisibility = System.Windows.Visibility;
using WpfResizeMode = System.Windows.ResizeMode;

namespace MelsaFen.Component
{
    public sealed class WpfKeyValueComboItem
    {
        public int Key { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            // A null Value renders as an empty string.
            return Value ?? string.Empty;
        }
    }
}
