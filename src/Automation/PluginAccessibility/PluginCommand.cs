using System;
using System.Collections.Generic;
using Automation.ObjectModel;

namespace Automation.PluginAccessibility
{
    /// <summary>
    /// A command for the plug-in. PluginChannel sends it as XML, in which CommandType stands by
    /// its enum name.
    /// </summary>
    [Serializable]
    public class PluginCommand
    {
        public PluginCommandType CommandType { get; set; }
        public List<PluginObjectProperty> Properties { get; set; }

        /// <summary>
        /// For XmlSerializer only.
        /// </summary>
        public PluginCommand()
            : this(PluginCommandType.NONE)
        {
        }

        public PluginCommand(PluginCommandType commandType)
        {
            CommandType = commandType;
            Properties = new List<PluginObjectProperty>();
        }

        /// <summary>
        /// Adds the object's process id, then one SearchCriteria property for each parameter.
        /// </summary>
        public void LoadSearchCriteria(AAObject obj, List<object> parameters)
        {
            Properties.Add(new PluginObjectProperty("ProcessID", obj.Technology.ProcessID));
            foreach (object parameter in parameters)
                Properties.Add(new PluginObjectProperty("SearchCriteria", Convert.ToString(parameter)));
        }

        public void LoadOtherProperty(Plugininfo pluginInput)
        {
            Properties.Add(new PluginObjectProperty("ExecutionWait", pluginInput.execWait.ToString()));
            Properties.Add(new PluginObjectProperty("SearchX", pluginInput.SearchX.ToString()));
            Properties.Add(new PluginObjectProperty("SearchY", pluginInput.SearchY.ToString()));
            Properties.Add(new PluginObjectProperty("ParentTop", pluginInput.ParentTop.ToString()));
            Properties.Add(new PluginObjectProperty("ParentLeft", pluginInput.ParentLeft.ToString()));
            Properties.Add(new PluginObjectProperty("FolderPath", pluginInput.FolderPath));
        }

        /// <summary>
        /// The action goes by name as Action_Method, and the action's Value and Value1 as Value1
        /// and Value2.
        /// </summary>
        public void LoadPlayCriteria(PluginActionInfo actionInfo)
        {
            Properties.Add(new PluginObjectProperty("Action_Method", actionInfo.Action.ToString()));
            Properties.Add(new PluginObjectProperty("Value1", actionInfo.Value));
            Properties.Add(new PluginObjectProperty("Value2", actionInfo.Value1));
        }
    }
}
