/*
 * Holds the display values for one selectable row, plus the brushes that colour it; it has no
 * logic of its own, so whatever creates it must set the properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using System.Windows.Media;
using MelsaFen.Component;
using MelsaFen.utils;

namespace MelsaFen.Component.SaleOnCreditPages
{
    public sealed class OnCreditPickRowVm
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public double Limit { get; set; }
        public int Status { get; set; }
        public double HistoryPrice { get; set; }
        /// <summary>
        /// Each row carries its own WPF media brushes for its background and text colours.
        /// </summary>
        public Brush RowBackground { get; set; }
        public Brush RowForeground { get; set; }
    }
}
