/*
 * Builds three in-memory tables that share the parentActivity link: a WorkItem's parentActivity
 * holds a SubActivity id, and a SubActivity's parentActivity holds an Activity id. Two named
 * relations enforce those links. Activity and SubActivity get the same columns through
 * AddActivityColumns. Each table overrides NewRowFromBuilder, so its rows are the typed row
 * classes that the Add…Row methods and GetSubActivityRows cast to.
 */
using System;
using System.Data;
using System.Linq;

namespace WebApplication1
{
    /// <summary>
    /// Typed DataSet for Database1: root activities, sub-activities (both stored in the table
    /// Activity) and work items, related by parentActivity.
    /// </summary>
    public class DataSet1 : DataSet
    {
        public DataSet1()
        {
            DataSetName = "DataSet1";
            Tables.Add(Activity = new ActivityDataTable());
            Tables.Add(SubActivity = new SubActivityDataTable());
            Tables.Add(WorkItem = new WorkItemDataTable());
            // The tables must already be in Tables before their columns can be related.
            // Relations.Add with three arguments also creates constraints, so adding a child row
            // whose parentActivity is not null and matches no parent id throws.
            Relations.Add("FK_Activity_SubActivity", Activity.Columns["id"], SubActivity.Columns["parentActivity"]);
            Relations.Add("FK_SubActivity_WorkItem", SubActivity.Columns["id"], WorkItem.Columns["parentActivity"]);
        }

        public ActivityDataTable Activity { get; private set; }
        public SubActivityDataTable SubActivity { get; private set; }
        public WorkItemDataTable WorkItem { get; private set; }

        /// <summary>Adds the columns, given as name and type pairs; the first is the key.</summary>
        static void AddColumns(DataTable table, params object[] namesAndTypes)
        {
            // Reads the arguments in name and type pairs, so an odd count runs namesAndTypes[i +
            // 1] past the end. For example, the call in AddActivityColumns gives four columns: id,
            // Name, Description and parentActivity.
            for (int i = 0; i < namesAndTypes.Length; i += 2)
                table.Columns.Add((string)namesAndTypes[i], (Type)namesAndTypes[i + 1]);
            // Only column 0 becomes the key, so callers must list id first. A second row with the
            // same id then throws ConstraintException.
            table.PrimaryKey = new[] { table.Columns[0] };
        }

        static void AddActivityColumns(DataTable table)
        {
            AddColumns(table, "id", typeof(Guid), "Name", typeof(string), "Description", typeof(string), "parentActivity", typeof(Guid));
        }

        public class ActivityDataTable : DataTable
        {
            internal ActivityDataTable() : base("Activity") { AddActivityColumns(this); }

            public int Count { get { return Rows.Count; } }

            public ActivityRow this[int index] { get { return (ActivityRow)Rows[index]; } }

            public ActivityRow AddActivityRow(Guid id, string Name, string Description, Guid parentActivity)
            {
                // Rows.Add with values fills the columns in the order AddActivityColumns made
                // them. The cast holds only because NewRowFromBuilder builds an ActivityRow;
                // without that override every typed cast here would throw InvalidCastException.
                return (ActivityRow)Rows.Add(id, Name, Description, parentActivity);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ActivityRow(builder); }
        }

        public class SubActivityDataTable : DataTable
        {
            internal SubActivityDataTable() : base("SubActivity") { AddActivityColumns(this); }

            public SubActivityRow AddSubActivityRow(Guid id, string Name, string Description, ActivityRow parentActivityRow)
            {
                return (SubActivityRow)Rows.Add(id, Name, Description, parentActivityRow["id"]);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new SubActivityRow(builder); }
        }

        public class WorkItemDataTable : DataTable
        {
            internal WorkItemDataTable() : base("WorkItem")
            {
                AddColumns(this, "id", typeof(Guid), "Start", typeof(DateTime), "Stop", typeof(DateTime), "Progress", typeof(float), "parentActivity", typeof(Guid));
            }

            public WorkItemRow AddWorkItemRow(Guid id, DateTime Start, DateTime Stop, float Progress, SubActivityRow parentSubActivityRow)
            {
                return (WorkItemRow)Rows.Add(id, Start, Stop, Progress, parentSubActivityRow["id"]);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new WorkItemRow(builder); }
        }

        public class ActivityRow : DataRow
        {
            internal ActivityRow(DataRowBuilder builder) : base(builder) { }

            public SubActivityRow[] GetSubActivityRows()
            {
                // Follows FK_Activity_SubActivity from this row's id to the SubActivity rows whose
                // parentActivity equals it. Gives an empty array when there are none.
                return GetChildRows("FK_Activity_SubActivity").Cast<SubActivityRow>().ToArray();
            }
        }

        public class SubActivityRow : DataRow
        {
            internal SubActivityRow(DataRowBuilder builder) : base(builder) { }
        }

        public class WorkItemRow : DataRow
        {
            internal WorkItemRow(DataRowBuilder builder) : base(builder) { }
        }
    }
}
