using System;
using System.Collections.Generic;
using Automation.ObjectModel;
using System.ComponentModel;

namespace Automation.PluginAccessibility
{
    /// <summary>
    /// Class to implement plugin based object search.
    /// </summary>
    [LicenseProvider(typeof(Licensing.LicenseKeyProvider))]
    public class PluginObjectSearch
    {
        static PluginObjectSearch()
        {
            // Runs once per AppDomain; LicenseManager.Validate throws a LicenseException when no
            // valid license is found.
            System.ComponentModel.LicenseManager.Validate(typeof(PluginObjectSearch));
        }

        /// <summary>
        /// Method to search an object.
        /// </summary>
        /// <param name="obj">AAObject instance.</param>
        /// <param name="parameters">A parameter list search criteria.</param>
        /// <param name="pluginInput">Plugininfo instance.</param>
        /// <returns>PluginObjectNode instance.</returns>
        public PluginObjectNode SearchObject(AAObject obj, List<object> parameters,Plugininfo pluginInput )
        {
            // A new channel is opened for each search and closed before the reply is parsed.
            PluginChannel pc = new PluginChannel();
            PluginCommand cmd = new PluginCommand(PluginCommandType.SEARCH_OBJECT);

            cmd.LoadSearchCriteria(obj, parameters);
            cmd.LoadOtherProperty(pluginInput);
            pc.processId = obj.Technology.ProcessID;
            pc.ExecutionWait = pluginInput.execWait;
            // FLASH and SILVERLIGHT are chosen by techType first; only then is applicationType
            // used to select HTML. SILVERLIGHT also needs the window handle for mouse injection.
            if (obj.Technology.techType == AAOABTechnologyType.FLASH) pc.Technology = PluginTechnology.FLASH;
            else if (obj.Technology.techType == AAOABTechnologyType.SILVERLIGHT)
            {
                pc.Technology = PluginTechnology.SILVERLIGHT;
                pc.SLWindowHwnd = Convert.ToString(obj.Technology.WinHandle);
            }
            else if (obj.Technology.applicationType == AAOABApplicationType.EXTJSAPPLICATION)
            {
                pc.Technology = PluginTechnology.HTML;
                pc.ApplicationType = AAOABApplicationType.EXTJSAPPLICATION;
            }
            else if (obj.Technology.applicationType == AAOABApplicationType.WEBBROWSERAPPLICATION)
            {
                pc.Technology = PluginTechnology.HTML;
                pc.ApplicationType = AAOABApplicationType.WEBBROWSERAPPLICATION;
            }


            PluginStatus status = PluginStatus.CONNECTION_ERROR;
            try
            {
                // Spins until the receive thread answers #START_CONFIGURATION#, then waits a
                // further 200 ms before sending. A channel that Create could not open fails the
                // search before anything is sent.
                status = pc.Create();
                while (status == PluginStatus.SUCCESS && !pc.isConfigurationSend) ;
                System.Threading.Thread.Sleep(200);

            }
            catch
            { 
            }
            if (status != PluginStatus.SUCCESS) throw new Exception("Unable to connect to the browser plugin: " + status);

            // SEARCH_OBJECT makes SendCommand wait for a terminal marker before Close runs.
            pc.SendCommand(cmd);
            pc.Close();

            string strResponse = pc.GetResponseString();
            if (string.IsNullOrEmpty(strResponse)) return null;

            PluginObjectNode objNode = new PluginObjectNode();
            // The reply is parsed in the CAPTURE_OBJECT_NODE format.
            objNode.ConvertStringToXML(strResponse, PluginCommandType.CAPTURE_OBJECT_NODE);

            // null means no reply, no node was found or the node has no properties.
            if (objNode.objNode == null || objNode.objNode.Properties.Count == 0) return null;
            return objNode;
        }
    }
}
