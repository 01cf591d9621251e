/*
 * Reads cell display text and checkbox state from a DataGridView, returning empty text or false
 * instead of a value of another type when the cell is missing or holds something else.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Sweep
{
    public static class DataGridViewExtensions
    {
        public static string GetFormattedValue(this DataGridView datagrid, DataGridViewCell cell)
        {
            // A null cell, or a formatted value that is not a string (an image, say), gives the
            // empty string.
            if (cell?.FormattedValue is string formattedValue)
            {
                return formattedValue;
            }
            return string.Empty;
        }
        
        public static string GetFormattedValue(this DataGridView datagrid, int columnIndex, int rowIndex)
        {
            // Only the upper bounds are checked; a negative index still reaches the grid's
            // indexer.
            if (datagrid.Columns.Count <= columnIndex || datagrid.Rows.Count <= rowIndex)
            {
                return string.Empty;
            }
            var cell = datagrid[columnIndex, rowIndex];

            return datagrid.GetFormattedValue(cell);
        }


        public static bool GetCheckState(this DataGridView datagrid, DataGridViewCell cell)
        {
            // Only a boxed bool counts. A cell holding CheckState.Checked, null or DBNull reads
            // false.
            if (cell?.Value is bool isChecked)
            {
                return isChecked;
            }
            return false;
        }

        public static bool GetCheckState(this DataGridView datagrid, int columnIndex, int rowIndex)
        {
            if (datagrid.Columns.Count <= columnIndex || datagrid.Rows.Count <= rowIndex)
            {
                return false;
            }
            var cell = datagrid[columnIndex, rowIndex];

            return datagrid.GetCheckState(cell);
        }
    }
}
