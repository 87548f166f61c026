[assembly: System.Web.UI.WebResource("JalleLin.Gantt_AjaxBehavior.js", "text/javascript")]
