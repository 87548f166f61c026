/*
 * Carries one row's Rid, which the extender writes into the client row list.
 */
namespace JalleLin
{
    public class GanttRowClientData
    {
        string _rid;

        public string Rid
        {
            get { return _rid; }
            set { _rid = value; }
        }

    }
}
