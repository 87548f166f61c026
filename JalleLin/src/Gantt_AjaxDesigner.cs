/*
 * Design-time designer tied to Gantt_AjaxExtender through the toolkit's generic extender designer
 * base.
 */
namespace JalleLin
{
    class Gantt_AjaxDesigner : AjaxControlToolkit.Design.ExtenderControlBaseDesigner<Gantt_AjaxExtender>
    {
        public Gantt_AjaxDesigner()
        {
        }
    }
}
