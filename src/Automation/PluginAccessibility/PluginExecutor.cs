/*
 * Sends commands to a plugin over a PluginChannel and returns the plugin's reply as a string. Each
 * public call builds a PluginCommand and configures a fresh channel with process id, execution
 * wait and technology. It then calls Create, spins until the channel reports its configuration
 * sent, pauses 200 ms and throws unless Create returned SUCCESS. After that it calls SendCommand
 * and Close, then reads the response. ParentLeft and ParentTop are instance state read by
 * GetSearchedObject, so callers set them first.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using Automation.ObjectModel;

namespace Automation.PluginAccessibility
{
    public class PluginExecutor
    {
        /// <summary>
        /// Offsets of the parent window, sent as properties by GetSearchedObject; both are 0 until
        /// set.
        /// </summary>
        int parentLeft;
        int parentTop;
        public int ParentLeft
        {
            get { return parentLeft; }
            set { parentLeft = value; }
        }
        public int ParentTop
        {
            get { return parentTop; }
            set { parentTop = value; }
        }
        /// <summary>
        /// Plays one action on a located object: obj and parameters become search criteria,
        /// pluginInput supplies other properties, and the action with its two values becomes play
        /// criteria.
        /// </summary>
        public string ExecuteAction(AAObject obj,
                                            AAOABObjectAction action,
                                            List<object> parameters,
                                            object value1, object value2,
                                            Plugininfo pluginInput)
        {
            PluginChannel pluginChannel = new PluginChannel();
            PluginCommand pluginCommand = new PluginCommand(PluginCommandType.PLAY_OBJECT_ACTION);

            // Setting Time
            if (action.Equals(AAOABObjectAction.SetTime) || action.Equals(AAOABObjectAction.SetDateTime))
            {
                // Under a culture whose designators are AM/PM, "2:05 PM" gives value1 "14:05PM"
                // and value2 "02:05:00 PM"; a string DateTime.Parse cannot read throws
                // FormatException here, before any channel is opened.
                if (value1 != null && !string.IsNullOrEmpty(value1.ToString()))
                    value1 = ConvertStringToDate(value1.ToString()).ToString("HH:mmtt");

                if (value2 != null && !string.IsNullOrEmpty(value2.ToString()))
                    value2 = ConvertStringToDate(value2.ToString()).ToString("hh:mm:ss tt");
            }
            else if (action.Equals(AAOABObjectAction.SetYear))
            {
                // ToFourDigitYear widens a two-digit year using the current calendar's two-digit
                // cutoff and returns years of 100 or more unchanged; a non-numeric value1 makes
                // Convert.ToInt32 throw.
                if (value1 != null && !string.IsNullOrEmpty(value1.ToString()))
                    value1 = Thread.CurrentThread.CurrentCulture.Calendar.ToFourDigitYear(Convert.ToInt32(value1));
            }

            pluginCommand.LoadSearchCriteria(obj, parameters);
            pluginCommand.LoadOtherProperty(pluginInput);
            // Convert.ToString turns a null value into an empty string, so unset values are sent
            // as empty instead of failing.
            pluginCommand.LoadPlayCriteria(new PluginActionInfo(action, Convert.ToString(value1), Convert.ToString(value2)));

            pluginChannel.processId = obj.Technology.ProcessID;
            pluginChannel.ExecutionWait = pluginInput.execWait;

            // Technology type is checked before application type, so a Flash or Silverlight object
            // is never sent as HTML; if no branch matches, Technology is not assigned here.
            if (obj.Technology.techType == AAOABTechnologyType.FLASH)
            {
                pluginChannel.Technology = PluginTechnology.FLASH;
            }
            else if (obj.Technology.techType == AAOABTechnologyType.SILVERLIGHT)
            {
                pluginChannel.Technology = PluginTechnology.SILVERLIGHT;
                // Only the Silverlight branch passes a window handle to the channel.
                pluginChannel.SLWindowHwnd = obj.Technology.WinHandle;
            }
            else if (obj.Technology.applicationType == AAOABApplicationType.EXTJSAPPLICATION ||
                        obj.Technology.applicationType == AAOABApplicationType.WEBBROWSERAPPLICATION)
            {
                pluginChannel.Technology = PluginTechnology.HTML;
                pluginChannel.ApplicationType = obj.Technology.applicationType;
            }

            // Starting at CONNECTION_ERROR means an exception thrown by Create, which the empty
            // catch swallows, still ends in the throw below.
            PluginStatus status = PluginStatus.CONNECTION_ERROR;

            try
            {

                status = pluginChannel.Create();

                // Spins until the channel reports its configuration sent, then waits 200 ms more.
                // A channel that Create could not open fails the call before the command is sent.
                while (status == PluginStatus.SUCCESS && !pluginChannel.isConfigurationSend)
                {

                }

                Thread.Sleep(200);
            }
            catch
            {
            }
            if (status != PluginStatus.SUCCESS) throw new Exception("Unable to connect to the browser plugin: " + status);

            pluginChannel.SendCommand(pluginCommand);
            pluginChannel.Close();
            return pluginChannel.GetResponseString();
        }


        /// <summary>
        /// Runs a browser-level action that needs no located object, sent as an OPEN_URL command
        /// carrying the action name, both values and the execution wait; value1 and value2 must be
        /// non-null because ToString is called on them.
        /// </summary>
        public string ExecuteAction(AAOABObjectAction action,
                                            object value1, object value2,
                                            Plugininfo pluginInput, AAOABApplicationType applicationType)
        {
            // LoadAPlugin skips all the channel setup below and returns the string built by
            // LoadWebPlugin.
            if (action == AAOABObjectAction.LoadAPlugin)
            {
                return LoadWebPlugin(value1.ToString());
            }

            string processId = string.Empty;

            if (applicationType == AAOABApplicationType.WEBBROWSERAPPLICATION)
            {
                if (action == AAOABObjectAction.LaunchURLByValue)
                {
                    // For Launch URL new web application will be generated. URL will be passed instead of processID
                    processId = value2.ToString();
                }
                else
                {
                    // Get the process ID of the web browser
                    processId = GetProcessIDOfTheWebBrowserWindow();
                }
            }

            // For application types other than WEBBROWSERAPPLICATION, processId stays empty and is
            // never set on the channel.
            PluginChannel pluginChannel = new PluginChannel();

            PluginCommand command = new PluginCommand(PluginCommandType.OPEN_URL);
            command.Properties.Add(new PluginObjectProperty("Action_Method", action.ToString()));
            command.Properties.Add(new PluginObjectProperty("Value1", value1.ToString()));
            command.Properties.Add(new PluginObjectProperty("Value2", value2.ToString()));
            command.Properties.Add(new PluginObjectProperty("ExecutionWait", pluginInput.execWait.ToString()));
            pluginChannel.ExecutionWait = pluginInput.execWait;
            pluginChannel.Technology = PluginTechnology.HTML;
            pluginChannel.ApplicationType = applicationType;

            if (applicationType == AAOABApplicationType.WEBBROWSERAPPLICATION)
            {
                pluginChannel.processId = processId;
            }

            PluginStatus status = PluginStatus.CONNECTION_ERROR;
            try
            {
                status = pluginChannel.Create();

                while (status == PluginStatus.SUCCESS && !pluginChannel.isConfigurationSend)
                {
                }
                Thread.Sleep(200);
            }
            catch
            {
            }
            if (status != PluginStatus.SUCCESS) throw new Exception("Unable to connect to the browser plugin: " + status);

            pluginChannel.SendCommand(command);
            pluginChannel.Close();
            return pluginChannel.GetResponseString();
        }

        /// <summary>
        /// Sends a plain text command made of the enum name, a comma and baseUrl, such as
        /// "LoadAPlugin,&lt;baseUrl&gt;". Unlike the other calls, it ignores the status from
        /// Create, does not wait for configuration, and reads the reply before Close; the reply is
        /// wrapped as HTML.Activate(this,'reply').
        /// </summary>
        private string LoadWebPlugin(string baseUrl)
        {
            PluginChannel pluginChannel = new PluginChannel();
            PluginStatus status = pluginChannel.Create();
            pluginChannel.SendCommand(AAOABObjectAction.LoadAPlugin + "," + baseUrl);
            Thread.Sleep(200);
            string pluginReply = pluginChannel.GetResponseString();
            pluginChannel.Close();
            return "HTML.Activate(this,'" + pluginReply + "')";
        }

        /// <summary>
        /// Polls the plugin for the browser process id for up to 30 seconds. Each round sends
        /// GET_PROCESS_ID_FIRST, waits 200 ms and reads the reply, then sleeps 2 s if no id
        /// arrived, so about 14 rounds fit before it returns an empty string.
        /// </summary>
        private string GetProcessIDOfTheWebBrowserWindow()
        {
            string processId = string.Empty;
            DateTime starttime = DateTime.Now;

            PluginChannel pluginChannel = new PluginChannel();
            PluginStatus status = pluginChannel.Create();
            Thread.Sleep(200);

            while ((DateTime.Now - starttime).TotalSeconds < 30)
            {
                pluginChannel.SendCommand("GET_PROCESS_ID_FIRST");
                Thread.Sleep(200);

                processId = pluginChannel.GetResponseString();

                if (!string.IsNullOrEmpty(processId))
                {
                    // A reply such as "PROCESSID=4312" yields "4312"; a bare "PROCESSID=" leaves
                    // an empty id and starts another round.
                    processId = processId.Substring("PROCESSID=".Length);

                    if (!string.IsNullOrEmpty(processId))
                    {
                        break;
                    }
                }

                Thread.Sleep(2000);
            }

            pluginChannel.Close();
            return processId;
        }

        /// <summary>
        /// Asks the plugin for the searched object. Unlike ExecuteAction, the command carries only
        /// the parent offsets, not search criteria from obj, and there is no HTML branch.
        /// </summary>
        public string GetSearchedObject(AAObject obj, Plugininfo pluginInput)
        {
            PluginChannel pluginChannel = new PluginChannel();
            PluginCommand pluginCommand = new PluginCommand(PluginCommandType.GET_SEARCHED_OBJECT);
            pluginChannel.processId = obj.Technology.ProcessID;
            pluginChannel.ExecutionWait = pluginInput.execWait;

            pluginCommand.Properties.Add(new PluginObjectProperty("ParentLeft", ParentLeft.ToString()));
            pluginCommand.Properties.Add(new PluginObjectProperty("ParentTop", ParentTop.ToString()));

            if (obj.Technology.techType == AAOABTechnologyType.FLASH)
            {
                pluginChannel.Technology = PluginTechnology.FLASH;
            }
            else if (obj.Technology.techType == AAOABTechnologyType.SILVERLIGHT)
            {
                pluginChannel.Technology = PluginTechnology.SILVERLIGHT;
                pluginChannel.SLWindowHwnd = obj.Technology.WinHandle;
            }
            
            PluginStatus status = PluginStatus.CONNECTION_ERROR;

            try
            {
                status = pluginChannel.Create();
                while (status == PluginStatus.SUCCESS && !pluginChannel.isConfigurationSend)
                {
                }
                Thread.Sleep(200);
            }
            catch
            {
            }
            if (status != PluginStatus.SUCCESS) throw new Exception("Unable to connect to the browser plugin: " + status);

            pluginChannel.SendCommand(pluginCommand);
            pluginChannel.Close();
            return pluginChannel.GetResponseString();
        }

        /// <summary>
        /// A new DateTimeFormatInfo is culture-independent, so parsing ignores the thread culture
        /// and a slashed numeric date is read month first.
        /// </summary>
        DateTime ConvertStringToDate(string input)
        {
            DateTimeFormatInfo fmtDateTime = new DateTimeFormatInfo();
            DateTime dt = DateTime.Parse(input, fmtDateTime);
            return dt;
        }
    }
}
