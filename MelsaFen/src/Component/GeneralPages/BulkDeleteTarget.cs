/*
 * Names the three record kinds a bulk delete can target: brand, category or subcategory.
 */
using System.Windows.Forms;
using MetroFramework.Forms;
using MelsaFen.Data;
using MelsaFen.Data.utils;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>Toplu silme hedef tipi.</summary>
    public enum BulkDeleteTarget
    {
        Brand,
        Category,
        SubCategory
    }
}
