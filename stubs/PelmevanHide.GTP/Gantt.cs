// Stand-in for the Gantt component PelmevanHide.GTP, which no registry serves: a plain model
// of the members the Gantt page calls. Nodes and time items are bound through the page's events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;

namespace PelmevanHide.GTP
{
    public delegate void EachListItemWhenDataBoundHandler(object GTPComponent, EachListItemWhenDataBoundArgs e);

    public class EachListItemWhenDataBoundArgs : EventArgs
    {
        public object GTPObject { get; internal set; }
        public object CurrencyManagerListItem { get; internal set; }
    }

    public enum TimeItemStyle { Bar, Arrow }

    public enum BrushKind { Solid, HorizontalGradient }

    public class CellLayout
    {
        public Font Font { get; set; } = new Font(FontFamily.GenericSansSerif, 10F);
        public int MinHeight { get; set; } = 20;
    }

    public class TimeItemLayout
    {
        public TimeItemStyle TimeItemStyle { get; set; }
        public BrushKind BrushKind { get; set; }
        public Color Color { get; set; } = Color.SteelBlue;
        public Color GradientColor { get; set; } = Color.SteelBlue;
    }

    public class Layouts<T> where T : new()
    {
        readonly Dictionary<string, T> _byName = new Dictionary<string, T>();

        public T GetFromName(string name)
        {
            T layout;
            if (!_byName.TryGetValue(name ?? "", out layout))
                _byName[name ?? ""] = layout = new T();
            return layout;
        }
    }

    public class GridColumn
    {
        public string Title { get; set; }
        public bool Tree { get; set; }
        public string DataSourceColumn { get; set; }
        public string LayoutName { get; set; }
    }

    public class GridColumns : List<GridColumn> { }

    public class Grid
    {
        public GridColumns Columns { get; } = new GridColumns();
        public List<GridNode> RootNodes { get; } = new List<GridNode>();
        public Layouts<CellLayout> CellLayouts { get; } = new Layouts<CellLayout>();
    }

    public class GridProperties
    {
        readonly Gantt _gantt;
        object _rootNodesDataSource;

        internal GridProperties(Gantt gantt) { _gantt = gantt; }

        public object RootNodes_DataSource
        {
            get { return _rootNodesDataSource; }
            set { _rootNodesDataSource = value; _gantt.Bind(_gantt.Grid.RootNodes, value, 0, ""); }
        }
    }

    public class GridNode
    {
        readonly Gantt _gantt;
        internal readonly string Path;
        internal readonly object ListItem;
        internal readonly List<GridNode> SubNodes = new List<GridNode>();
        internal readonly GanttRow Row;

        internal GridNode(Gantt gantt, int subLevel, string path, object listItem)
        {
            _gantt = gantt;
            SubLevel = subLevel;
            Path = path;
            ListItem = listItem;
            Row = new GanttRow(gantt);
            Expanded = gantt.ExpandedStatus(path) ?? true;
        }

        public int SubLevel { get; private set; }
        public bool Expanded { get; set; }

        public object SubNodes_DataSource
        {
            set { _gantt.Bind(SubNodes, value, SubLevel + 1, Path); }
        }
    }

    public class GanttRow
    {
        internal GanttRow(Gantt gantt) { Layers = new List<Layer> { new Layer(gantt) }; }

        public List<Layer> Layers { get; private set; }

        public static GanttRow FromGridNode(GridNode node) { return node.Row; }
    }

    public class Layer
    {
        readonly Gantt _gantt;
        internal readonly List<DataRow> TimeItems = new List<DataRow>();

        internal Layer(Gantt gantt) { _gantt = gantt; }

        public string NameInDS_Identity { get; set; }
        public string NameInDS_Start { get; set; }
        public string NameInDS_Stop { get; set; }
        public string TimeItemLayout { get; set; }

        public object DataSource
        {
            set
            {
                TimeItems.Clear();
                foreach (object item in Gantt.Items(value))
                {
                    TimeItems.Add(Gantt.Row(item));
                    _gantt.Raise(true, item, item);
                }
            }
        }
    }

    public class DateScaler
    {
        public DateTime StartTime { get; set; } = DateTime.Today;
    }

    public class Gantt
    {
        internal Func<string, bool?> ExpandedStatus = path => null;

        public Gantt() { GridProperties = new GridProperties(this); }

        public Grid Grid { get; } = new Grid();
        public GridProperties GridProperties { get; private set; }
        public Layouts<TimeItemLayout> TimeItemLayouts { get; } = new Layouts<TimeItemLayout>();
        public DateScaler DateScaler { get; } = new DateScaler();

        public event EachListItemWhenDataBoundHandler OnEachListItemWhenDataBound_GridNode;
        public event EachListItemWhenDataBoundHandler OnEachListItemWhenDataBound_TimeItem;

        internal void Bind(List<GridNode> nodes, object dataSource, int subLevel, string path)
        {
            nodes.Clear();
            foreach (object item in Items(dataSource))
            {
                GridNode node = new GridNode(this, subLevel, path + "/" + nodes.Count, item);
                nodes.Add(node);
                Raise(false, node, item);
            }
        }

        internal void Raise(bool timeItem, object gtpObject, object listItem)
        {
            EachListItemWhenDataBoundHandler handler = timeItem ? OnEachListItemWhenDataBound_TimeItem : OnEachListItemWhenDataBound_GridNode;
            if (handler != null)
                handler(this, new EachListItemWhenDataBoundArgs { GTPObject = gtpObject, CurrencyManagerListItem = listItem });
        }

        /// <summary>Nodes in display order; with shownOnly, the sub nodes of collapsed nodes are left out.</summary>
        internal static IEnumerable<GridNode> Nodes(List<GridNode> nodes, bool shownOnly)
        {
            foreach (GridNode node in nodes)
            {
                yield return node;
                if (node.Expanded || !shownOnly)
                    foreach (GridNode subNode in Nodes(node.SubNodes, shownOnly))
                        yield return subNode;
            }
        }

        internal static IEnumerable Items(object dataSource)
        {
            DataTable table = dataSource as DataTable;
            return table != null ? table.DefaultView : (IEnumerable)dataSource ?? new object[0];
        }

        internal static DataRow Row(object listItem)
        {
            DataRowView view = listItem as DataRowView;
            return view != null ? view.Row : (DataRow)listItem;
        }
    }
}
