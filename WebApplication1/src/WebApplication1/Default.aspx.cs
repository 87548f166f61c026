/*
 * Shows Activity, SubActivity and WorkItem data in a Gantt control and keeps the user's edits
 * between postbacks. On a first load the data is read from the database into a DataSet1 and saved
 * to Session as DiffGram XML; each postback rebuilds the dataset from that XML, so row states for
 * edits not yet saved are kept. Every handler that changes data writes the dataset back to
 * Session. Root grid nodes are bound to Activity rows; the data-bound handler gives each root its
 * SubActivity child rows, and gives each sub-level node a time layer bound to that row's WorkItem
 * rows. ButtonSave pushes all pending changes to the database through the table adapters.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using PelmevanHide.GTP;

using System.Data.SqlClient;
using System.Configuration;

using System.IO;
using System.Drawing;

using System.Data;
using WebApplication1.DataSet1TableAdapters;

namespace WebApplication1
{
    public class _Default : System.Web.UI.Page
    {
        protected ScriptManager ScriptManager1;
        protected UpdatePanel UpdatePanel1;
        protected Button ButtonAddRoot;
        protected Button ButtonAddSub;
        protected Button ButtonAddWork;
        protected Button ButtonSave;
        protected PelmevanHide.GTP.WEB.Gantt_ASP Gantt_ASP1;

        /// <summary>
        /// Rebuilt on every request; the copy that lasts across requests is the XML stored in
        /// Session["ganttSessionData"].
        /// </summary>
        DataSet1 _appDataset;


        protected void Page_Load(object sender, EventArgs e)
        {
            _appDataset = new DataSet1();//create a new instance of a DataSet1 instance for our application session

            //Do this only on a fresh load - i.e., not on postbacks
            if (!Page.IsPostBack)
            {
                FetchValuesFromStorage();//Store the data in the DataSet1 instance we created
                // Storing right after the fetch means the first postback reads from Session
                // instead of going back to the database.
                SaveThisSessionsDataInTheCacheForFasterRetrievelOnPostback();//Cache this Session's data

            }
            else
            {
                //If we are here, it is a postback, so we load our dataset from the cached session data 
                LoadDatasetFromCache();
            }

            //Initialize the gantt only now
            InitTheGantt();
        }


        private void InitTheGantt()
        {

            //Preparing GridColumns
            Gantt_ASP1.Gantt.Grid.Columns.Clear();
            // Cleared first because the grid is rebuilt on every request, and this stops the
            // Activity column from being added twice.
            GridColumns myGridColumns = Gantt_ASP1.Gantt.Grid.Columns;

            GridColumn activityColum = new GridColumn();
            activityColum.Title = "Activity";
            activityColum.Tree = true;
            // Cell text comes from the "Name" column of the bound rows.
            activityColum.DataSourceColumn = "Name";
            myGridColumns.Add(activityColum);


            //Link the related events
            Gantt_ASP1.Gantt.OnEachListItemWhenDataBound_GridNode += new EachListItemWhenDataBoundHandler(Gantt_OnEachListItemWhenDataBound_GridNode);
            Gantt_ASP1.Gantt.OnEachListItemWhenDataBound_TimeItem += new EachListItemWhenDataBoundHandler(Gantt_OnEachListItemWhenDataBound_TimeItem);

            //Prepare the layouts
            InitLayouts();

            //Finally - feed Data to Gantt
            Gantt_ASP1.Gantt.GridProperties.RootNodes_DataSource = _appDataset.Activity;
            // Root nodes are expanded only on the first load; on a postback their expansion is
            // left as the control has it.
            if (!Page.IsPostBack)
                for (int i = 0;i<Gantt_ASP1.Gantt.Grid.RootNodes.Count;i++)
                {
                    GridNode rootNode = Gantt_ASP1.Gantt.Grid.RootNodes[i];
                    rootNode.Expanded = true ;
                    Gantt_ASP1.SetExpandedStatusForGridNode(rootNode, true); 
                }
        }

        private void InitLayouts()
        {
            //Preparing Cell Layouts
            CellLayout myLayout = Gantt_ASP1.Gantt.Grid.CellLayouts.GetFromName("MyCellLayout");
            myLayout.Font = new Font("Geneva", 18F);
            myLayout.MinHeight = 30;
            // Columns[0] is the Activity column added by InitTheGantt, so this method relies on
            // being called after that column is added.
            Gantt_ASP1.Gantt.Grid.Columns[0].LayoutName = "MyCellLayout";

            //Preparing TimeItem 
            TimeItemLayout myTimeItemLayout = Gantt_ASP1.Gantt.TimeItemLayouts.GetFromName("MyTimeItemLayout");
            myTimeItemLayout.TimeItemStyle = TimeItemStyle.Arrow;
            myTimeItemLayout.BrushKind = BrushKind.HorizontalGradient;
            myTimeItemLayout.Color = Color.Pink;
            myTimeItemLayout.GradientColor = Color.Red;
        }

        private void Gantt_OnEachListItemWhenDataBound_GridNode(object GTPComponent, EachListItemWhenDataBoundArgs e)
        {

            GridNode gn = e.GTPObject as GridNode;
            if (gn.SubLevel == 0)
            {                      //Root level, i.e. Activity
                // Root nodes are bound to the Activity table, so each list item is a DataRowView
                // and the typed row comes from its Row property.
                DataSet1.ActivityRow myActivityRow =
                    (e.CurrencyManagerListItem as DataRowView).Row as DataSet1.ActivityRow;

                // Sub-level nodes are bound to this array of rows, which is why the level-1 case
                // below casts the list item straight to a row.
                gn.SubNodes_DataSource = myActivityRow.GetChildRows(_appDataset.Relations["FK_Activity_SubActivity"]);
            }
            else if (gn.SubLevel == 1)   //SubAct
            {
                // For nodes at level 2 and deeper nothing is bound, so the tree stops at
                // sub-activities.
                DataSet1.SubActivityRow mySubAct =
                    e.CurrencyManagerListItem as DataSet1.SubActivityRow;

                // Only the row's first layer is used; it draws one bar per WorkItem, taking the
                // id, Start and Stop columns.
                Layer subActLayer = GanttRow.FromGridNode(gn).Layers[0];
                subActLayer.NameInDS_Identity = "id";
                subActLayer.NameInDS_Start = "Start";
                subActLayer.NameInDS_Stop = "Stop";
                subActLayer.TimeItemLayout = "MyTimeItemLayout";
                subActLayer.DataSource = mySubAct.GetChildRows(_appDataset.Relations["FK_SubActivity_WorkItem"]);
            }
        }

        private void Gantt_OnEachListItemWhenDataBound_TimeItem(object GTPComponent, EachListItemWhenDataBoundArgs e)
        {
        }

        #region LoadSaveCacheData
        /// <summary>
        /// Fetch dataset from the session cache if a copy exists there, else from DB
        /// </summary>
        private void LoadDatasetFromCache()
        {
            // This key is shared with SaveThisSessionsDataInTheCacheForFasterRetrievelOnPostback,
            // which writes it.
            string ganttSessionDataAsString = Session["ganttSessionData"] as string;
            if (ganttSessionDataAsString != null)
            {
                StringReader strRdr = new StringReader(ganttSessionDataAsString);
                // ReadXml recognises the DiffGram and restores each row's Added, Modified or
                // Deleted state, which the table adapters' Update calls depend on.
                _appDataset.ReadXml(strRdr);
            }
            else
                FetchValuesFromStorage();
        }

        private void SaveThisSessionsDataInTheCacheForFasterRetrievelOnPostback()
        {
            StringWriter strWtr = new StringWriter();
            // DiffGram mode writes both original and current values plus each row's state, so
            // pending changes survive the round trip through Session.
            _appDataset.WriteXml(strWtr, XmlWriteMode.DiffGram);
            Session["ganttSessionData"] = strWtr.ToString();
        }

        /// <summary>
        /// Based on where it is being call, we call this function hopefully once on each new session.
        /// The session parameters will be stored in the local data cache calling
        /// the function SaveThisSessionsDataInTheCacheForFasterRetrievelOnPostback()
        /// </summary>
        private void FetchValuesFromStorage()
        {
            ConnectionStringSettingsCollection connections =
                        ConfigurationManager.ConnectionStrings;

            // The indexer returns null for an unknown name, and the next line would then throw a
            // NullReferenceException.
            ConnectionStringSettings connection = connections["Database1ConnectionString"];

            using (SqlConnection conn = new SqlConnection(connection.ConnectionString))
            {
                conn.Open();
                // The one Activity table is split in two: rows with this parentActivity value fill
                // the Activity table, and all the others fill SubActivity.
                SqlCommand comm = new SqlCommand
                  ("SELECT * FROM Activity where parentActivity='{00000000-0000-0000-0000-000000000000}'", conn);
                SqlDataReader reader = comm.ExecuteReader();
                _appDataset.Activity.Load(reader);
                // Each reader is closed before the next command runs, because by default a
                // connection allows only one open reader at a time.
                reader.Close();

                SqlCommand comm2 = new SqlCommand
                  ("SELECT * FROM Activity where parentActivity<>'{00000000-0000-0000-0000-000000000000}'", conn);
                SqlDataReader reader2 = comm2.ExecuteReader();
                _appDataset.SubActivity.Load(reader2);
                reader2.Close();

                SqlCommand comm3 = new SqlCommand
                  ("SELECT * FROM WorkItem ", conn);
                SqlDataReader reader3 = comm3.ExecuteReader();
                _appDataset.WorkItem.Load(reader3);
                reader3.Close();
            }
        }
        #endregion //LoadSaveCacheData

        protected void ButtonAddRoot_Click(object sender, EventArgs e)
        {
            // The new row exists only in the dataset until ButtonSave writes it; saving to Session
            // keeps it for the next postback.
            _appDataset.Activity.AddActivityRow(Guid.NewGuid(), "Activity", "", Guid.Empty);
            SaveThisSessionsDataInTheCacheForFasterRetrievelOnPostback();
        }

        protected void ButtonAddSub_Click(object sender, EventArgs e)
        {
            // Sub-activities are always attached to the first Activity row; with no activities,
            // nothing is added but the dataset is still saved.
            if( _appDataset.Activity.Count > 0)
            {
                _appDataset.SubActivity.AddSubActivityRow(
                    Guid.NewGuid(),
                    "SubAct",
                    "",
                    _appDataset.Activity[0]);
            }
            SaveThisSessionsDataInTheCacheForFasterRetrievelOnPostback();
        }

        protected void ButtonAddWork_Click(object sender, EventArgs e)
        {
            // The new work item goes under the first sub-activity of the first activity, and only
            // if both exist.
            if ((_appDataset.Activity.Count > 0) && (_appDataset.Activity[0].GetSubActivityRows().Count() > 0))
            {
                DataSet1.SubActivityRow firstSubAct = _appDataset.Activity[0].GetSubActivityRows()[0];
                _appDataset.WorkItem.AddWorkItemRow(
                    Guid.NewGuid(),
                    Gantt_ASP1.Gantt.DateScaler.StartTime.AddDays(2),
                    Gantt_ASP1.Gantt.DateScaler.StartTime.AddDays(12),
                    0.9f,
                    firstSubAct);
            }
            SaveThisSessionsDataInTheCacheForFasterRetrievelOnPostback();
        }

        /// <summary>
        /// Edits made in the browser and applied to the dataset are saved to Session so the next
        /// postback keeps them.
        /// </summary>
        protected void Gantt_ASP1_OnClientSideChangesApplied(object sender, EventArgs e)
        {
            SaveThisSessionsDataInTheCacheForFasterRetrievelOnPostback();
        }

        //This will automagically reflect changes back in database
        protected void ButtonSave_Click(object sender, EventArgs e)
        {
            ActivityTableAdapter activityTA = new ActivityTableAdapter();
            SubActivityTableAdapter subActTA = new SubActivityTableAdapter();
            WorkItemTableAdapter workTA = new WorkItemTableAdapter();

            //Persist with database 
            activityTA.Update(_appDataset.Activity);
            subActTA.Update(_appDataset.SubActivity);
            workTA.Update(_appDataset.WorkItem);

            //It is assumed that confirmation is shown to user, and AcceptChanges() called to reset 
            //status of the rows to UnChanged
            _appDataset.AcceptChanges();
            SaveThisSessionsDataInTheCacheForFasterRetrievelOnPostback();
        }
    }
}
