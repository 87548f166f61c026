/*
 * Builds one INSERT and one UPDATE statement from a table name and its column list when an adapter
 * is constructed. Update then walks a DataTable's rows over one open SqlConnection, sending the
 * INSERT for Added rows and the UPDATE for Modified ones, and sums the affected-row counts. Each
 * subclass only fixes a table name and a column order, with the key column first.
 */
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace WebApplication1.DataSet1TableAdapters
{
    /// <summary>
    /// Writes a DataSet1 table's added and changed rows to a Database1 table through
    /// Database1ConnectionString, with parameterized INSERT and UPDATE.
    /// </summary>
    public abstract class TableAdapter
    {
        readonly string _insert, _update;
        readonly string[] _columns;

        protected TableAdapter(string table, params string[] columns)
        {
            _columns = columns;
            _insert = "INSERT INTO " + table + " (" + string.Join(", ", columns) + ") VALUES (@" + string.Join(", @", columns) + ")";
            // columns[0] is the key: it is left out of SET and used in WHERE. For example,
            // ("WorkItem", "id", "Start") gives UPDATE WorkItem SET Start = @Start WHERE id = @id.
            _update = "UPDATE " + table + " SET " + string.Join(", ", columns.Skip(1).Select(c => c + " = @" + c)) + " WHERE " + columns[0] + " = @" + columns[0];
        }

        public int Update(DataTable table)
        {
            int updated = 0;
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["Database1ConnectionString"].ConnectionString))
            {
                conn.Open();
                foreach (DataRow row in table.Rows)
                {
                    // Unchanged and Deleted rows are skipped, so deletions never reach the
                    // database. This method leaves RowState as it is, so calling it again before
                    // AcceptChanges sends the same rows again.
                    if (row.RowState != DataRowState.Added && row.RowState != DataRowState.Modified)
                        continue;
                    SqlCommand comm = new SqlCommand(row.RowState == DataRowState.Added ? _insert : _update, conn);
                    foreach (string column in _columns)
                        comm.Parameters.AddWithValue("@" + column, row[column]);
                    updated += comm.ExecuteNonQuery();
                }
            }
            return updated;
        }
    }

    public class ActivityTableAdapter : TableAdapter
    {
        public ActivityTableAdapter() : base("Activity", "id", "Name", "Description", "parentActivity") { }
    }

    public class SubActivityTableAdapter : TableAdapter
    {
        public SubActivityTableAdapter() : base("Activity", "id", "Name", "Description", "parentActivity") { }
    }

    public class WorkItemTableAdapter : TableAdapter
    {
        public WorkItemTableAdapter() : base("WorkItem", "id", "Start", "Stop", "Progress", "parentActivity") { }
    }
}
