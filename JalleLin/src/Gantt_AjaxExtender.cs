/*
 * An AJAX Control Toolkit extender that attaches a client Gantt behavior script to a web control
 * and hands it row and time-item data as JavaScript object-literal strings. Callers get data
 * objects from GetNewGanttRowClientData and GetNewTimeItemClientData, fill them in, set
 * DateScalerId and DateScalerImg, and then call PrepareAjaxScript. That call serializes both lists
 * into ClientGanttRows and ClientTimeItems and builds one extra date-scaler item into
 * DateScalerDetails. The output uses unquoted keys and single-quoted strings, so it is JavaScript
 * literal syntax rather than strict JSON.
 */
using AjaxControlToolkit;
using System;
using System.Text;
using System.Web;
using System.Web.UI;

namespace JalleLin
{
    /// <summary>
    /// The client behavior is loaded from the embedded Gantt_AjaxBehavior.js resource, and the
    /// toolkit's common, timer and drag-drop scripts are registered as dependencies it needs.
    /// </summary>
    [global::System.ComponentModel.Designer(typeof(Gantt_AjaxDesigner))]
    [global::System.Web.UI.TargetControlType(typeof(System.Web.UI.WebControls.WebControl))]
    [ClientScriptResource(
        "JalleLin.Gantt_AjaxBehavior", "JalleLin.Gantt_AjaxBehavior.js"
    )]
    [RequiredScript(typeof(CommonToolkitScripts))]
    [RequiredScript(typeof(TimerScript))]
    [RequiredScript(typeof(DragDropScripts))]
    public class Gantt_AjaxExtender : ExtenderControlBase
    {
        [ExtenderControlProperty]
        public string ClientGanttRows
        {
            // Returns "" until PrepareAjaxScript assigns it, and also when no row object was ever
            // requested.
            get { return GetPropertyValue<string>("ClientGanttRows", ""); }
            set { SetPropertyValue<string>("ClientGanttRows", value); }
        }

        [ExtenderControlProperty]
        public string ClientTimeItems
        {
            get { return GetPropertyValue<string>("ClientTimeItems", ""); }
            set { SetPropertyValue<string>("ClientTimeItems", value); }
        }

        [ExtenderControlProperty]
        public string DateScalerDetails
        {
            get { return GetPropertyValue<string>("DateScalerDetails", ""); }
            set { SetPropertyValue<string>("DateScalerDetails", value); }
        }

        /// <summary>
        /// The DefaultValue attribute and the getter's fallback are both Horizontal, and they
        /// should stay equal so that design-time serialization matches runtime behavior.
        /// </summary>
        [ExtenderControlProperty]
        [global::System.ComponentModel.DefaultValue(GanttRowOrientation.Horizontal)]
        public GanttRowOrientation Orientation
        {
            get { return GetPropertyValue<GanttRowOrientation>("Orientation", GanttRowOrientation.Horizontal); }
            set { SetPropertyValue<GanttRowOrientation>("Orientation", value); }
        }

        [ExtenderControlProperty]
        public string TimeItemMarkerImage
        {
            get { return GetPropertyValue<string>("TimeItemMarkerImage", "");}
            set { SetPropertyValue<string>("TimeItemMarkerImage", value); }
        }

        [ExtenderControlProperty]
        public string TargetControlIDForScript
        {
            get { return GetPropertyValue<string>("TargetControlIDForScript", ""); }
            set { SetPropertyValue<string>("TargetControlIDForScript", value); }
        }

        [ExtenderControlProperty]
        public bool TimeItemCreateMode
        {
            get { return GetPropertyValue<bool>("TimeItemCreateMode", false); }
            set { SetPropertyValue<bool>("TimeItemCreateMode", value); }
        }

        /// <summary>
        /// Like Orientation, the attribute default and the getter fallback are both true.
        /// </summary>
        [ExtenderControlProperty]
        [global::System.ComponentModel.DefaultValue(true)]
        public bool RaiseChangeOnlyOnMouseUp
        {
            get { return GetPropertyValue<bool>("RaiseChangeOnlyOnMouseUp", true); }
            set { SetPropertyValue<bool>("RaiseChangeOnlyOnMouseUp", value); }
        }

        /// <summary>
        /// Created lazily on the first Get-New call. Null means no object was ever requested, and
        /// the serializers then return "" instead of "[]".
        /// </summary>
        private global::System.Collections.ArrayList _timeItemClientDataCollection = null;
        private global::System.Collections.ArrayList _ganttRowClientDataCollection = null;

        /// <summary>
        /// Adds the new object to the list before handing it out, so the caller fills it in place.
        /// Edits are serialized only if they happen before PrepareAjaxScript.
        /// </summary>
        public GanttRowClientData GetNewGanttRowClientData()
        {
            if (_ganttRowClientDataCollection == null)
                _ganttRowClientDataCollection = new global::System.Collections.ArrayList();

            GanttRowClientData CData = new GanttRowClientData();

            _ganttRowClientDataCollection.Add(CData);
            return CData;
        }


        public TimeItemClientData GetNewTimeItemClientData()
        {
            if (_timeItemClientDataCollection == null)
                _timeItemClientDataCollection = new global::System.Collections.ArrayList();

            TimeItemClientData CData = new TimeItemClientData();

            _timeItemClientDataCollection.Add(CData);

            return CData;
        }

        /// <summary>
        /// A plain field, not toolkit property state. Its value only reaches the client through the
        /// date-scaler item built in PrepareAjaxScript.
        /// </summary>
        private string _dateScalerId = "";

        [global::System.ComponentModel.Browsable(false)]
        public string DateScalerId
        {
            get { return _dateScalerId; }
            set { _dateScalerId = value; }
        }

        private string _dateScalerImg = "";

        [global::System.ComponentModel.Browsable(false)]
        public string DateScalerImg
        {
            get { return _dateScalerImg; }
            set { _dateScalerImg = value; }
        }

        /// <summary>
        /// Captures the current state of both lists and both date-scaler fields at call time. It
        /// must run after all data objects are filled, otherwise later changes are lost.
        /// </summary>
        public void PrepareAjaxScript()
        {
            ClientGanttRows = GetGanttRowClientData();
            ClientTimeItems = GetTimeItemClientData();

            //
            // Add (fake) TimeItems to support Date Scaler
            //
            TimeItemClientData DSCData = new TimeItemClientData();
            // Builds the fake date-scaler item. Its row is DateScalerId, Tid "DS" distinguishes it
            // from real items, and Lay and UserString are left null.
            DSCData.ARE = false;
            DSCData.AY = false;
            DSCData.IX = 0;
            DSCData.IY = 0;
            DSCData.Rid = this.DateScalerId;
            DSCData.Tid = "DS";
            DSCData.Img = this.DateScalerImg;
            DSCData.Z = 999;  // Just too high for the marker to come in front

            StringBuilder json = new StringBuilder();
            // Written as a single object rather than an array, unlike ClientTimeItems.
            AddOneTimeItemClientData(json, DSCData);

            DateScalerDetails = json.ToString();
        }

        /// <summary>
        /// Example: a Rid of a'b is written as { Rid:'a\'b' }, because JavaScriptStringEncode
        /// escapes the quote.
        /// </summary>
        private void AddOneGanttRowClientData(
            StringBuilder json, GanttRowClientData x
        )
        {
            // Prepare JSON and return it
            json.Append("{ Rid:'").Append(HttpUtility.JavaScriptStringEncode(x.Rid)).Append("' }");
        }

        /// <summary>
        /// AY and ARE are emitted as quoted lowercase strings, so true becomes 'true' and the
        /// client receives strings, not booleans. IX, IY and Z are written bare as numbers. Example
        /// output: { Img:'m.png', IX:0, IY:0, Rid:'r1', Tid:'t1', AY:'false', Lay:'', ARE:'false',
        /// Z:999, UserString:'' } when Lay and UserString encode to empty.
        /// </summary>
        private void AddOneTimeItemClientData(StringBuilder json, TimeItemClientData x)
        {
            // JSON string we have to convert double backslashes sequences to quadruple ones
            
            json.Append("{ Img:'").Append(HttpUtility.JavaScriptStringEncode(x.Img)).Append("', IX:").Append(x.IX.ToString()).
                Append(", IY:").Append(x.IY.ToString()).Append(", Rid:'").Append(HttpUtility.JavaScriptStringEncode(x.Rid)).Append("', Tid:'").Append(HttpUtility.JavaScriptStringEncode(x.Tid)).
                Append("', AY:'").Append(x.AY.ToString().ToLower()).Append("', Lay:'").Append(HttpUtility.JavaScriptStringEncode(x.Lay)).Append("', ARE:'").
                Append(x.ARE.ToString().ToLower()).Append("', Z:").Append(x.Z).
                Append(", UserString:'").Append(HttpUtility.JavaScriptStringEncode(x.UserString)).Append("' }");
        }


        /// <summary>
        /// Example: rows r1 and r2 give [{ Rid:'r1' },{ Rid:'r2' }]. A list that exists but holds
        /// no items gives "[]".
        /// </summary>
        private string GetGanttRowClientData()
        {
            if (_ganttRowClientDataCollection != null)
            {
                // Prepare JSON and return it
                StringBuilder json = new StringBuilder();
                json.Append("[");
                for (int i = 0; i < _ganttRowClientDataCollection.Count; i++)
                {
                    // A comma goes before every element except the first, so no trailing comma is
                    // produced.
                    if (i > 0)
                        json.Append(",");

                    // Only GetNewGanttRowClientData adds to this private list, so the cast always
                    // yields a GanttRowClientData.
                    var x = _ganttRowClientDataCollection[i] as GanttRowClientData;
                    AddOneGanttRowClientData(json, x);
                }
                json.Append("]");
                return json.ToString();
            }
            else
                return "";
        }

        /// <summary>
        /// Same shape as GetGanttRowClientData, using AddOneTimeItemClientData for each element.
        /// </summary>
        private string GetTimeItemClientData()
        {
            if (_timeItemClientDataCollection != null)
            {
                // Prepare JSON and return it
                StringBuilder json = new StringBuilder();
                json.Append("[");
                for (int i = 0; i < _timeItemClientDataCollection.Count; i++)
                {
                    if (i > 0)
                        json.Append(",");

                    // Only GetNewTimeItemClientData adds to this private list, so the cast always
                    // succeeds.
                    var x = _timeItemClientDataCollection[i] as TimeItemClientData;
                    AddOneTimeItemClientData(json, x);
                }
                json.Append("]");
                return json.ToString();
            }
            else
                return "";

        }
    }
    /// <summary>
    /// Sent to the client through the Orientation property, which falls back to Horizontal.
    /// </summary>
    public enum GanttRowOrientation
    {
        Horizontal, Vertical
    }
}
