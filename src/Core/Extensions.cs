/*
 * Two CSV writers. ToCSV turns a DataTable into a header line of column names followed by one line
 * per row of its DefaultView. ToCsv does the same for an object array, using the public properties
 * of the first element's type. Cells are appended as they are, with commas between them and a
 * newline after each line.
 */
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;
using Backstage.Core;
using FastMember;


namespace houtai.Core
{
    public static class Extensions
    {
        public static string ToCSV(this DataTable table)
        {
            var result = new StringBuilder();
            for (int i = 0; i < table.Columns.Count; i++)
            {
                result.Append(table.Columns[i].ColumnName);
                result.Append(i == table.Columns.Count - 1 ? "\n" : ",");
            }
            // Rows come from DefaultView, so any sort or RowFilter set on the view decides which
            // rows appear and in what order.
            foreach (DataRowView row in table.DefaultView)
            {
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    string cell = row[i].ToString();
                    if (string.IsNullOrEmpty(cell))
                    {
                        // Empty or null numeric cells become "0"; other empty cells stay empty.
                        if (table.Columns[i].DataType == typeof(int) || table.Columns[i].DataType == typeof(double) || table.Columns[i].DataType == typeof(float))
                            cell = "0";
                        else
                            cell = "";
                    }
                    result.Append(cell);
                    result.Append(i == table.Columns.Count - 1 ? "\n" : ",");
                }
            }
            return result.ToString();
        }

        public static string ToCsv(object[] list)
        {
            // An empty array yields an empty string with no header line.
            if (list.Length == 0) return "";
            var obj = list[0];
            // Column names come from the first element only, and every later element is read by
            // those same property names.
            var properties = obj.GetType().GetProperties();
            var result = new StringBuilder();
            for (int i = 0; i < properties.Length; i++)
            {
                result.Append(properties[i].Name);
                result.Append(i == properties.Length - 1 ? "\n" : ",");
            }
            foreach (var t in list)
            {
                var acc = ObjectAccessor.Create(t);
                for (int i = 0; i < properties.Length; i++)
                {
                    // A null property value is written as an empty cell.
                    result.Append(acc[properties[i].Name]?.ToString());
                    result.Append(i == properties.Length - 1 ? "\n" : ",");
                }
            }
            return result.ToString();
        }
    }
}
