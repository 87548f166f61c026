// Stand-in for the Gantt component's web control: draws the chart as plain PNGs served by
// GTPImg.aspx and hands rows and bars to JalleLin's Gantt_AjaxExtender so bars can be dragged.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using JalleLin;

namespace PelmevanHide.GTP.WEB
{
    public class Gantt_ASP : Control, IPostBackEventHandler, INamingContainer
    {
        const int TreeWidth = 200, DayWidth = 20, Days = 30, BandHeight = 20;

        readonly System.Web.UI.WebControls.Image _background = new System.Web.UI.WebControls.Image { ID = "Background" };
        readonly Gantt_AjaxExtender _extender = new Gantt_AjaxExtender { ID = "Extender", TargetControlID = "Background" };

        public Gantt_ASP()
        {
            Gantt = new Gantt();
            Gantt.ExpandedStatus = path => ViewState["Expanded" + path] as bool?;
        }

        public Gantt Gantt { get; private set; }

        public event EventHandler ClientSideChangesApplied;

        public void SetExpandedStatusForGridNode(GridNode node, bool expanded)
        {
            node.Expanded = expanded;
            ViewState["Expanded" + node.Path] = expanded;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Controls.Add(_background);
            Controls.Add(_extender);
        }

        protected override void LoadViewState(object savedState)
        {
            base.LoadViewState(savedState);
            if (ViewState["StartTime"] != null)
                Gantt.DateScaler.StartTime = (DateTime)ViewState["StartTime"];
        }

        /// <summary>Takes the behavior's 'Tid:IX:IY': moves that item, or the date scaler for "DS", by the x difference,
        /// and raises ClientSideChangesApplied.</summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            string[] parts = eventArgument.Split(':');
            int x = int.Parse(parts[1]);
            if (parts[0] == "DS")
                Gantt.DateScaler.StartTime = Gantt.DateScaler.StartTime.AddDays(-x / (double)DayWidth);
            foreach (GridNode node in Gantt.Nodes(Gantt.Grid.RootNodes, false))
                foreach (Layer layer in node.Row.Layers)
                    foreach (DataRow row in layer.TimeItems.Where(r => Convert.ToString(r[layer.NameInDS_Identity]) == parts[0]))
                    {
                        TimeSpan move = TimeSpan.FromDays((x - X(row, layer)) / (double)DayWidth);
                        row[layer.NameInDS_Start] = (DateTime)row[layer.NameInDS_Start] + move;
                        row[layer.NameInDS_Stop] = (DateTime)row[layer.NameInDS_Stop] + move;
                    }
            if (ClientSideChangesApplied != null)
                ClientSideChangesApplied(this, EventArgs.Empty);
        }

        protected override void OnPreRender(EventArgs e)
        {
            ViewState["StartTime"] = Gantt.DateScaler.StartTime;
            Gantt.GridProperties.RootNodes_DataSource = Gantt.GridProperties.RootNodes_DataSource;
            Draw();
            base.OnPreRender(e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div style=\"position:relative\">");
            RenderChildren(writer);
            writer.Write("</div>");
        }

        int X(DataRow row, Layer layer)
        {
            return TreeWidth + (int)(((DateTime)row[layer.NameInDS_Start] - Gantt.DateScaler.StartTime).TotalDays * DayWidth);
        }

        void Draw()
        {
            List<GridNode> rows = Gantt.Nodes(Gantt.Grid.RootNodes, true).ToList();
            GridColumn column = Gantt.Grid.Columns.FirstOrDefault(c => c.Tree) ?? new GridColumn();
            CellLayout cell = Gantt.Grid.CellLayouts.GetFromName(column.LayoutName);
            int width = TreeWidth + Days * DayWidth, rowHeight = cell.MinHeight;
            using (Bitmap background = new Bitmap(width, BandHeight + rows.Count * rowHeight + 1))
            using (Graphics graphics = Graphics.FromImage(background))
            {
                graphics.Clear(Color.White);
                for (int i = 0; i < rows.Count; i++)
                {
                    int y = BandHeight + i * rowHeight;
                    graphics.DrawLine(Pens.LightGray, 0, y + rowHeight, width, y + rowHeight);
                    object text = column.DataSourceColumn == null ? null : Gantt.Row(rows[i].ListItem)[column.DataSourceColumn];
                    graphics.DrawString(Convert.ToString(text), cell.Font, Brushes.Black, 4 + 16 * rows[i].SubLevel, y);
                    _extender.GetNewGanttRowClientData().Rid = rows[i].Path;
                    foreach (Layer layer in rows[i].Row.Layers)
                        foreach (DataRow row in layer.TimeItems)
                        {
                            TimeItemClientData item = _extender.GetNewTimeItemClientData();
                            TimeSpan length = (DateTime)row[layer.NameInDS_Stop] - (DateTime)row[layer.NameInDS_Start];
                            item.Img = DrawBar(Gantt.TimeItemLayouts.GetFromName(layer.TimeItemLayout), Math.Max(1, (int)(length.TotalDays * DayWidth)), rowHeight - 8);
                            item.IX = X(row, layer);
                            item.IY = y + 4;
                            item.Rid = rows[i].Path;
                            item.Tid = Convert.ToString(row[layer.NameInDS_Identity]);
                            item.Lay = layer.TimeItemLayout;
                            item.Z = 10;
                        }
                }
                _background.ImageUrl = Store(background);
            }
            using (Bitmap band = new Bitmap(width, BandHeight))
            using (Graphics graphics = Graphics.FromImage(band))
            using (Font font = new Font(FontFamily.GenericSansSerif, 7F))
            {
                graphics.Clear(Color.Gainsboro);
                graphics.DrawString(column.Title, font, Brushes.Black, 4, 4);
                for (int day = 0; day < Days; day++)
                    graphics.DrawString(Gantt.DateScaler.StartTime.AddDays(day).ToString("dd"), font, Brushes.Black, TreeWidth + day * DayWidth, 4);
                _extender.DateScalerImg = Store(band);
            }
            _extender.DateScalerId = "DateScaler";
            _extender.TargetControlIDForScript = UniqueID;
            _extender.PrepareAjaxScript();
        }

        string DrawBar(TimeItemLayout layout, int width, int height)
        {
            using (Bitmap bar = new Bitmap(width, height))
            using (Graphics graphics = Graphics.FromImage(bar))
            using (Brush brush = layout.BrushKind == BrushKind.HorizontalGradient
                ? new LinearGradientBrush(new Rectangle(0, 0, width, height), layout.Color, layout.GradientColor, LinearGradientMode.Horizontal)
                : (Brush)new SolidBrush(layout.Color))
            {
                graphics.FillRectangle(brush, 0, 0, width, height);
                return Store(bar);
            }
        }

        /// <summary>Puts the PNG into the page cache under a fresh key and gives GTPImg.aspx's address for it.</summary>
        string Store(Bitmap bitmap)
        {
            MemoryStream png = new MemoryStream();
            bitmap.Save(png, ImageFormat.Png);
            string key = Guid.NewGuid().ToString("N");
            HttpRuntime.Cache.Insert(key, png, null, DateTime.Now.AddMinutes(20), Cache.NoSlidingExpiration);
            return ResolveUrl("~/GTPImg.aspx?filename=" + key);
        }
    }
}
