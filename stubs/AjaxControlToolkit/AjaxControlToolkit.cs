// Stand-in for AjaxControlToolkit, which no registry serves here: only the members that
// JalleLin's Gantt_AjaxExtender uses. No toolkit script ships; behaviors rely on MicrosoftAjax.js.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.UI;

namespace AjaxControlToolkit
{
    public abstract class ExtenderControlBase : ExtenderControl
    {
        protected T GetPropertyValue<T>(string propertyName, T nullValue)
        {
            object value = ViewState[propertyName];
            return value == null ? nullValue : (T)value;
        }

        protected void SetPropertyValue<T>(string propertyName, T value)
        {
            ViewState[propertyName] = value;
        }

        protected override IEnumerable<ScriptDescriptor> GetScriptDescriptors(Control targetControl)
        {
            ScriptBehaviorDescriptor descriptor = new ScriptBehaviorDescriptor(Script().ClientType, targetControl.ClientID);
            foreach (PropertyInfo property in GetType().GetProperties())
                if (property.IsDefined(typeof(ExtenderControlPropertyAttribute), true))
                    descriptor.AddProperty(property.Name, property.GetValue(this, null));
            return new ScriptDescriptor[] { descriptor };
        }

        protected override IEnumerable<ScriptReference> GetScriptReferences()
        {
            return new ScriptReference[] { new ScriptReference(Script().ResourcePath, GetType().Assembly.FullName) };
        }

        ClientScriptResourceAttribute Script()
        {
            return (ClientScriptResourceAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ClientScriptResourceAttribute));
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ExtenderControlPropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ClientScriptResourceAttribute : Attribute
    {
        public ClientScriptResourceAttribute(string clientType, string resourcePath)
        {
            ClientType = clientType;
            ResourcePath = resourcePath;
        }

        public string ClientType { get; private set; }
        public string ResourcePath { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequiredScriptAttribute : Attribute
    {
        /// <summary>
        /// This stub ignores the script type, unlike AjaxControlToolkit, where RequiredScript makes
        /// the extender load that type's scripts as well.
        /// </summary>
        public RequiredScriptAttribute(Type scriptType)
        {
        }
    }

    public static class CommonToolkitScripts { }
    public static class TimerScript { }
    public static class DragDropScripts { }
}

namespace AjaxControlToolkit.Design
{
    public class ExtenderControlBaseDesigner<T> where T : ExtenderControlBase
    {
    }
}
