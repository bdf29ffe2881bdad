/*
 * Opens a socket to a local plugin server, runs a text handshake with a browser plugin and sends
 * commands to it, collecting the replies in a static response string. The receive callback
 * classifies each incoming message by its marker prefix or suffix. It updates response,
 * connectResponse or errorResponse and sets a static ManualResetEvent that the sending methods
 * reset and wait on. Create must succeed before SendCommand does anything; Close releases the
 * socket and clears the flags. For SILVERLIGHT the handshake also runs an external helper process
 * while a worker thread drives the mouse, and the helper's exit codes become exceptions.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Automation.ObjectModel;

namespace Automation.PluginAccessibility
{
    /// <summary>
    /// Class to create channel between automation and browser plugin.
    /// </summary>
    [LicenseProvider(typeof(Licensing.LicenseKeyProvider))]
    public class PluginChannel
    {

        /// <summary>
        /// Written by the socket's connect callback and polled by Create's loop, so it is volatile
        /// to make the change visible across threads.
        /// </summary>
        volatile bool isConnected;
        /// <summary>
        /// True only when the plugin answers #CONNECT# with a reply ending in #RUNNING. SendCommand
        /// clears it before sending #START#, so it reflects only the current handshake.
        /// </summary>
        bool connectResponse;

        /// <summary>
        /// Null until Create runs; the callbacks and SendCommand use it without a null check and so
        /// rely on Create having run first.
        /// </summary>
        PluginSocketClient clientSocket;

        string eventResponse;

        /// <summary>
        /// Static, so it is shared by every channel instance. The receive callback sets it when a
        /// reply is complete, and senders reset it before each send they wait on.
        /// </summary>
        static ManualResetEvent mreResponse;

        /// <summary>
        /// Filled from an #END_RESIZING# message; CheckConnectionResponse closes the channel and
        /// throws with this text once it is non-empty.
        /// </summary>
        string errorResponse;

        /// <summary>
        /// Actual response string.
        /// </summary>
        public static string response;

        /// <summary>
        /// Object to lock thread when response is updating.
        /// </summary>
        object responseLock;

        /// <summary>
        /// Browser process id.
        /// </summary>
        public string processId;

        /// <summary>
        /// An execWait parameter.
        /// </summary>
        public int ExecutionWait;

        /// <summary>
        /// Application techonology type.
        /// </summary>
        public PluginTechnology Technology;

        /// <summary>
        /// A string that represents silverlight main window handle.
        /// </summary>
        public string SLWindowHwnd;

        /// <summary>
        /// Indicates that creation command send to coponent.
        /// </summary>
        public volatile bool isConfigurationSend;


        /// <summary>
        /// Matters only for HTML, where the configuration reply is sent only for EXTJSAPPLICATION
        /// and WEBBROWSERAPPLICATION.
        /// </summary>
        AAOABApplicationType applicationType;

        /// <summary>
        /// Application type of the plugin.
        /// </summary>
        public AAOABApplicationType ApplicationType
        {
            get { return (applicationType); }
            set { applicationType = value; }
        }

        /// <summary>
        /// Represents OnPluginInject event definition.
        /// It will be raised when the plugin hitting method is used.
        /// </summary>
        public delegate void OnPluginInjectEvent(bool isEntered);

        /// <summary>
        /// Represents OnPluginInject event.
        /// It will be raised when the plugin hitting method is used.
        /// </summary>
        public event OnPluginInjectEvent OnPluginInject;

        /// <summary>
        /// Runs once per type before any instance exists. LicenseManager.Validate throws when the
        /// license check fails, which makes the type unusable. It also creates the shared event
        /// unsignaled and empties the shared response.
        /// </summary>
        static PluginChannel()
        {
            System.ComponentModel.LicenseManager.Validate(typeof(PluginChannel));
            mreResponse = new ManualResetEvent(false);
            response = string.Empty;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public PluginChannel()
        {
            // ExecutionWait stays 0 unless a caller sets it, and 0 means CheckConnectionResponse
            // has no overall time limit.
            isConnected = false;
            connectResponse = false;
            clientSocket = null;
            eventResponse = string.Empty;
            errorResponse = string.Empty;
            responseLock = new object();
            SLWindowHwnd = string.Empty;
            ExecutionWait = 0;
            Technology = PluginTechnology.NONE;
            isConfigurationSend = false;
            applicationType = AAOABApplicationType.WINDOWSAPPLICATION;
        }

        /// <summary>
        /// Function to raise client response.
        /// </summary>
        /// <param name="strResponse">Event response.</param>
        private void clientSocket_OnMessageReceived(string strResponse)
        {
            // Only this callback takes responseLock, so overlapping deliveries are handled one at
            // a time. Readers of response in other methods do not lock.
            lock (responseLock)
            {
                // Line breaks are stripped so the suffix tests see the marker at the very end. For
                // example, "data#SUCCESS#\r\n" becomes "data#SUCCESS#".
                strResponse = strResponse.Replace("\r", "");
                strResponse = strResponse.Replace("\n", "");

                // A terminal marker completes the reply. The text is appended to chunks gathered
                // by the final else branch, and the waiter is released. For example, "<a>"
                // followed by "</a>#SUCCESS#" leaves response as "<a></a>#SUCCESS#".
                if (strResponse.EndsWith("#SUCCESS#") ||
                    strResponse.EndsWith("#ERROR#") ||
                    strResponse.EndsWith("#NONE#") || strResponse.EndsWith("#FAILURE#"))
                {
                    response += strResponse;
                    mreResponse.Set();
                }
                else if (strResponse.StartsWith("#START_CONFIGURATION#"))
                {
                    // The configuration reply depends on Technology. If no branch matches,
                    // isConfigurationSend stays false, and callers that spin on that flag keep
                    // waiting.
                    if (Technology == PluginTechnology.SILVERLIGHT)
                    {
                        // The process id is appended as is after the processId tag.
                        clientSocket.Send("cnfcmd><configuration><apptype>Silverlight</apptype><processId>" + this.processId);
                        isConfigurationSend = true;
                    }
                    else if (Technology == PluginTechnology.FLASH)
                    {
                        clientSocket.Send("cnfcmd><configuration><apptype>Flash</apptype><processId>" + this.processId);
                        isConfigurationSend = true;
                    }
                    else if (Technology == PluginTechnology.HTML)
                    {
                        if (ApplicationType == AAOABApplicationType.EXTJSAPPLICATION)
                        {
                            clientSocket.Send("cnfcmd><configuration><apptype>EXTJS</apptype></configuration>");
                            isConfigurationSend = true;
                        }
                        else if (ApplicationType == AAOABApplicationType.WEBBROWSERAPPLICATION)
                        {
                            clientSocket.Send("cnfcmd><configuration><apptype>HTML</apptype><processId>" + this.processId);
                            isConfigurationSend = true;
                        }
                    }
                }
                else if (strResponse.StartsWith("#CONNECT#"))
                {
                    // Either way the waiter is released, so SendCommand's wait on #START# ends and
                    // connectResponse tells it whether the plugin reported #RUNNING.
                    if (strResponse.EndsWith("#RUNNING"))
                    {
                        connectResponse = true;
                    }
                    mreResponse.Set();
                }
                else if (strResponse.StartsWith("#INFO#"))
                {
                    // The #INFO# payload replaces response. If an object mapper file is configured
                    // and the plugin reports a different name (compared case-insensitively, and
                    // other than #SUCCESS#), the configured file is sent before the waiter is
                    // released. The 500 ms pause happens while responseLock is held.
                    response = strResponse.Substring("#INFO#".Length);
                    if (!string.IsNullOrEmpty(APACommon.objectMapperFile) && !response.Equals("#SUCCESS#") &&
                        !response.ToLower().Equals(APACommon.objectMapperFile.ToLower()))
                    {
                        
                        clientSocket.Send("cnfcmd><configuration><objmapperFile>" + APACommon.objectMapperFile);
                        Thread.Sleep(500);
                    }
                    mreResponse.Set();
                }
                else if (strResponse.StartsWith("#ADDCOORDINATE#"))
                {
                    // Coordinates replace response rather than being appended.
                    response = strResponse.Substring("#ADDCOORDINATE#".Length);
                    mreResponse.Set();
                }
                else if (strResponse.StartsWith("#END_RESIZING#"))
                {
                    // The waiter is released before errorResponse is written, so a poller may see
                    // it on its next 100 ms check.
                    mreResponse.Set();
                    errorResponse = strResponse;
                }
                else if (strResponse.StartsWith("#BROWSER#"))
                {
                    // Unlike #INFO# and #ADDCOORDINATE#, the whole message, marker included,
                    // becomes the response.
                    response = strResponse;
                    mreResponse.Set();
                }
                else
                {
                    // Untagged chunks only accumulate and do not release the waiter; the reply
                    // completes when a chunk ending in a terminal marker arrives.
                    response += strResponse;
                }
            }
        }

        /// <summary>
        /// Function to raise client connect.
        /// </summary>
        private void clientSocket_OnConnected()
        {
            // Setting the flag first lets Create's spin loop finish. For the three plugin
            // technologies, #CONNECT# is then sent after a 100 ms pause, and its reply is handled
            // by the #CONNECT# branch of the receive callback.
            isConnected = true;
            if (Technology == PluginTechnology.SILVERLIGHT || Technology == PluginTechnology.FLASH || Technology == PluginTechnology.HTML)
            {
                Thread.Sleep(100);
                clientSocket.Send("#CONNECT#");
            }
        }

        /// <summary>
        /// Function to check connection with browser plugin.
        /// </summary>
        private void CheckConnectionResponse()
        {
            // Polls the shared response until it ends with a terminal marker. The outer limit
            // applies only when ExecutionWait is positive and is checked between 5-second inner
            // rounds. For example, ExecutionWait 10 gives up after more than 40 seconds, possibly
            // up to about 5 seconds later.
            DateTime dt = DateTime.Now;
            while (true)
            {
                if ((ExecutionWait > 0) && ((DateTime.Now - dt).TotalSeconds > (ExecutionWait * 4))) break;
                if (response.TrimEnd().EndsWith("#SUCCESS#") ||
                    response.TrimEnd().EndsWith("#ERROR#") ||
                    response.TrimEnd().EndsWith("#NONE#") ||
                    response.TrimEnd().EndsWith("#FAILURE#"))
                    break;
                // For SILVERLIGHT, #HELLO# is sent at the start of each round, so roughly every 5
                // seconds while no terminal marker has arrived.
                if(Technology == PluginTechnology.SILVERLIGHT)
                clientSocket.Send("#HELLO#");
                DateTime dt1 = DateTime.Now;
                while ((DateTime.Now - dt1).TotalSeconds < 5)
                {
                    if (response.TrimEnd().EndsWith("#SUCCESS#") ||
                        response.TrimEnd().EndsWith("#ERROR#") ||
                        response.TrimEnd().EndsWith("#NONE#") ||
                        response.TrimEnd().EndsWith("#FAILURE#"))
                        break;
                    // An #END_RESIZING# message turns into an exception here after the socket is
                    // closed, which ends the wait with an error.
                    if (!(string.IsNullOrEmpty(errorResponse)))
                    {
                        Close();
                        throw new Exception(errorResponse);
                    }
                    Thread.Sleep(100);
                }
                
            }
        }

        /// <summary>
        /// String method to serialize plugin command.
        /// </summary>
        /// <param name="cmd">PluginCommand instance that need to be serialized.</param>
        /// <returns>Serialized string.</returns>
        private string StringCmdSerialization(PluginCommand cmd)
        {
            // Serializes the runtime type, so the XML is built from the command's actual class.
            // Any failure yields an empty string, which SendCommand reports as
            // CMD_SERIALIZATION_ERROR.
            try
            {
                XmlSerializer xmlSerial = new XmlSerializer(cmd.GetType());
                using (StringWriter textWriter = new StringWriter())
                {
                    xmlSerial.Serialize(textWriter, cmd);
                    return textWriter.ToString();
                }
            }
            catch 
            {
                return string.Empty; 
            }
        }


        /// <summary>
        /// While the named global mutex can be opened, polls every 100 ms for at most about 5
        /// seconds. Once OpenExisting throws, it returns after a 500 ms pause. Every opened handle
        /// is released in the finally block.
        /// </summary>
        private void CheckFirstTimeHotKey()
        {
            Mutex mutex = null;
            DateTime dt = DateTime.Now;
            while (true)
            {
                if ((DateTime.Now - dt).TotalSeconds > 5) break;
                try
                {
                    mutex = Mutex.OpenExisting("Global\\BrwExtMutex");
                    Thread.Sleep(100);
                }
                catch
                {
                    Thread.Sleep(500);
                    break;
                }
                finally
                {
                    if (mutex != null)
                    {
                        mutex.SafeWaitHandle.Dispose();
                        mutex.Close();
                    }
                }
            }
        }

        [DllImport("user32.dll",EntryPoint="SetCursorPos")]
        public static extern bool SetCursorPos(int X, int Y);

        /// <summary>
        /// Returns false when the named global mutex exists and true when opening it throws for any
        /// reason, including when it does not exist. Both paths pause 100 ms.
        /// </summary>
        private bool IsHotKeyAlreadyInUse()
        {
            Mutex mutex = null;
            try
            {
                mutex = Mutex.OpenExisting("Global\\BrwExtMutex");
                Thread.Sleep(100);
                return false;
            }
            catch
            {
                Thread.Sleep(100);
                return true;
            }
            finally
            {
                if (mutex != null)
                {
                    mutex.SafeWaitHandle.Dispose();
                    mutex.Close();
                }
            }
        }

        /// <summary>
        /// Method to create plugin instance.
        /// </summary>
        /// <returns>Status of the method.</returns>
        public PluginStatus Create()
        {
            try
            {
                // The shared response is cleared and the server process is ensured before the
                // event is reset and the socket opened.
                response = string.Empty;
                CheckForServerService();
                mreResponse.Reset();

                // Handlers are attached before Connect so the connect callback and early messages
                // reach this instance.
                clientSocket = new PluginSocketClient();
                clientSocket.OnConnected += new PluginSocketClient.OnConnectedHandler(clientSocket_OnConnected);
                clientSocket.OnMessageReceived += new PluginSocketClient.OnMessageReceivedHandler(clientSocket_OnMessageReceived);
                // Connects to the server on the local machine.
                clientSocket.Connect("127.0.0.1", 4530);


                // Blocks until clientSocket_OnConnected sets isConnected; a connect that has not
                // completed within 5 seconds, as when it failed, is a CONNECTION_ERROR.
                DateTime dt = DateTime.Now;
                do
                {
                    if ((DateTime.Now - dt).TotalSeconds > 5) return PluginStatus.CONNECTION_ERROR;
                } while (!isConnected);
                
                return PluginStatus.SUCCESS;
            }
            catch
            {
                // Any exception, including the "Possible reasons" error rethrown by
                // CheckForServerService, is reported as CONNECTION_ERROR rather than thrown.
                isConnected = false;
                return PluginStatus.CONNECTION_ERROR;
            }

        }

        /// <summary>
        /// Method to close plugin instance.
        /// </summary>
        /// <returns>Status of the method.</returns>
        public PluginStatus Close()
        {
            // clientSocket is null until Create gets past starting the server. The flags are
            // cleared so the next Create starts a fresh handshake.
            if (clientSocket != null) clientSocket.Close();
            isConnected = false;
            isConfigurationSend = false;
            return PluginStatus.SUCCESS;
        }

        

        /// <summary>
        /// Method to send plugin command to plugin channel.
        /// </summary>
        /// <param name="cmdPlugin">PluginCommand instance that contains command to be serialized and sent to plugin.</param>
        /// <returns>Status of the method.</returns>
        public PluginStatus SendCommand(PluginCommand cmdPlugin)
        {
            // Handshake: send #START#, then block until a reply sets the event, for at most 30
            // seconds. connectResponse is cleared first so that only this reply counts.
            mreResponse.Reset();
            // The event is already reset at this point. When Create did not succeed, the method
            // returns without sending anything.
            if (!isConnected) return PluginStatus.NOT_CONNECTED;


            //The following code is for identifying the injected event in flash or silverlight

            connectResponse = false;
            Thread.Sleep(100);
            clientSocket.Send("#START#");
            if (!mreResponse.WaitOne(30000)) return PluginStatus.RECEIVE_TIMEOUT;
            // For SILVERLIGHT with a running plugin, the helper-process injection runs before the
            // command; it can throw after closing the channel.
            if (Technology == PluginTechnology.SILVERLIGHT)
            {
                if (connectResponse)
                {
                    StartInjectMethod();
                    Thread.Sleep(100);
                }
            }
            else if (Technology == PluginTechnology.FLASH || Technology == PluginTechnology.HTML )
            {
                // The event is still set from the #START# reply, so each WaitOne returns at once.
                // #RESPONSE# is therefore sent about every 100 ms for about 3 seconds, since the
                // callback never clears connectResponse.
                if (connectResponse)
                {
                    DateTime dt = DateTime.Now;
                    while ((connectResponse) && ((DateTime.Now - dt).TotalSeconds < 3))
                    {
                        Thread.Sleep(100);
                        clientSocket.Send("#RESPONSE#");
                        mreResponse.WaitOne();
                    }
                }
            }

            // The object mapper check runs only for FLASH and SILVERLIGHT. It waits with no
            // timeout for the reply, which the #INFO# branch handles and which may send the
            // configured file back.
            if (!string.IsNullOrEmpty(APACommon.objectMapperFile) && (Technology == PluginTechnology.FLASH || Technology == PluginTechnology.SILVERLIGHT))
            {
                mreResponse.Reset();
                clientSocket.Send("#OBJECTMAPPERFILE#");
                mreResponse.WaitOne();
            }

            string strCmd = StringCmdSerialization(cmdPlugin);
            if(string.IsNullOrEmpty(strCmd)) return PluginStatus.CMD_SERIALIZATION_ERROR;

            mreResponse.Reset();
            Thread.Sleep(100);
            // response is emptied after the reset and just before the send, so the reply to this
            // command accumulates from an empty string.
            response = string.Empty;
            clientSocket.Send(strCmd);
            // Command types are matched by name in the serialized XML. For these types the call
            // blocks until a terminal marker arrives; any other command returns SUCCESS right
            // after sending. In both cases the reply's content does not change the returned
            // status.
            if (strCmd.Contains(PluginCommandType.CREATE_AVATAR.ToString()) ||
                strCmd.Contains(PluginCommandType.PLAY_OBJECT_ACTION.ToString()) ||
                strCmd.Contains(PluginCommandType.DETECT_OBJECT_NODE.ToString()) ||
                strCmd.Contains(PluginCommandType.CAPTURE_OBJECT_NODE.ToString()) ||
                strCmd.Contains(PluginCommandType.SEARCH_OBJECT.ToString()) ||
                strCmd.Contains(PluginCommandType.GET_SEARCHED_OBJECT.ToString()) ||
                strCmd.Contains(PluginCommandType.OPEN_URL.ToString()))
            {
                CheckConnectionResponse();
            }

            return PluginStatus.SUCCESS;
        }

        /// <summary>
        /// Method to send plugin command to plugin channel.
        /// </summary>
        /// <param name="command">Command string that need to be sent to plugin channel.</param>
        /// <returns>Status of the method.</returns>
        public PluginStatus SendCommand(string command)
        {
            // An empty command is rejected before the connection check, with CREATE_TREE_ERROR.
            if (string.IsNullOrEmpty(command)) return PluginStatus.CREATE_TREE_ERROR;
            if (!isConnected) return PluginStatus.NOT_CONNECTED;

            // Reset before sending so that only the reply to this command releases a wait below.
            mreResponse.Reset();
            clientSocket.Send(command);
            // Only these four markers cause a wait, and each wait has no timeout. #PREVPAGE# is
            // matched regardless of case, while the others must match exactly.
            if (command.Contains("#OPENURL#"))
            {
                mreResponse.WaitOne();
            }
            else if (command.Contains("#CREATETREE#"))
            {
                mreResponse.WaitOne();
            }
            else if (command.Contains("#NEXTPAGE#"))
            {
                mreResponse.WaitOne();
            }
            else if (command.ToUpper().Contains("#PREVPAGE#"))
            {
                mreResponse.WaitOne();
            }

            return PluginStatus.SUCCESS;
        }

        /// <summary>
        /// Method to start injection of mouse hook event and send command to Automation base application.
        /// </summary>
        public void StartInjectMethod()
        {
            // The lock object is shared by the worker thread and the cleanup code, so Abort is not
            // issued while the worker is inside a locked mouse step.
            Thread thrdClick = null;
            object lockThread = new object();

            // Subscribers get true here; the finally block always raises false, even when an
            // exception is thrown.
            if (null != OnPluginInject)
                OnPluginInject(true);

            POINT oldPoint = new POINT();
            BreakPointEventRaiser bper = null;

            // The current foreground window is saved so it can be restored after the mouse steps.
            IntPtr oldHandle = BreakPointEventRaiser.GetForegroundWindow();

            try
            {
                // An empty SLWindowHwnd becomes a zero handle. A non-numeric value throws a
                // FormatException, which the outer catch turns into a closed channel and a
                // rethrown exception.
                bper = new BreakPointEventRaiser(new IntPtr(Convert.ToInt32(string.IsNullOrEmpty(SLWindowHwnd) ? "0" : SLWindowHwnd)));

                bper.GetCursorPosition(out oldPoint.X, out oldPoint.Y);


                // The worker makes three steps, each gated on IsHotKeyAlreadyInUse returning
                // false, that is, on the named mutex existing: a mouse move, a resize, then a
                // second mouse move.
                if (null == thrdClick)
                    thrdClick = new Thread(new ThreadStart(delegate()
                    {
                        if (!IsHotKeyAlreadyInUse())
                        {
                            lock (lockThread)
                            {
                                Thread.Sleep(100);
                                bper.RaiseMouseMove(true);
                                Thread.Sleep(400);
                            }
                        }

                        if (!IsHotKeyAlreadyInUse())
                        {
                            lock (lockThread)
                            {
                                bper.RaiseResizing();
                            }
                            if (!bper.isMozilla)
                                Thread.Sleep(1000);
                        }

                        if (!IsHotKeyAlreadyInUse())
                        {
                            bper.RaiseMouseMove(false);
                            Thread.Sleep(300);
                        }
                    }));


                // The helper must sit in the application's startup folder; otherwise the else
                // branch throws.
                if (File.Exists(System.IO.Path.Combine(Application.StartupPath, "InjectMethodWinform.exe")))
                {
                    // Any running helper instances are killed first. GetProcessById throws when no
                    // process has that id, and Convert.ToInt32 throws on a non-numeric id, so both
                    // paths close the channel and rethrow the message.
                    Process[] ps = System.Diagnostics.Process.GetProcessesByName("InjectMethodWinform");
                    try
                    {
                        if (ps.Length > 0)
                        {
                            foreach (Process psKill in ps)
                            {
                                psKill.Kill();
                                Thread.Sleep(100);
                            }
                        }
                        if (Process.GetProcessById(Convert.ToInt32(processId)) == null)
                        {
                            Close();
                            throw new Exception("Unable to connect to browser application. The application may be closed.");
                        }

                    }
                    catch (Exception ex)
                    {
                        Close();
                        throw new Exception(ex.Message);
                    }
                    Process click = new Process();

                    // The argument is a leading quote followed by the browser process id.
                    click.StartInfo = new ProcessStartInfo(Application.StartupPath + "\\InjectMethodWinform.exe", "\"" + this.processId);

                    click.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    click.StartInfo.UseShellExecute = false;
                    click.StartInfo.RedirectStandardError = true;
                    click.StartInfo.CreateNoWindow = true;

                    click.Start();

                    // Waits up to about 5 seconds while the named mutex exists, then another 500
                    // ms, before starting the worker that drives the mouse.
                    CheckFirstTimeHotKey();

                    Thread.Sleep(500);
                    thrdClick.Start();

                    // The helper gets 20 seconds; after that it is killed, and the exception
                    // passes through the outer catch, which closes the channel.
                    if (!click.WaitForExit(20000))
                    {
                        try
                        {
                            click.Kill();
                        }
                        catch { }
                        throw new Exception("Waiting time exceeded for third party test tool to finish parsing the content.");
                    }

                    try
                    {
                        // Once the helper has exited, a still-running worker is aborted and the
                        // cursor and foreground window are restored. Errors here are ignored so
                        // that the exit code is still checked.
                        if (thrdClick != null && thrdClick.IsAlive)
                        {
                            lock (lockThread)
                            {
                                thrdClick.Abort();
                            }
                            thrdClick = null;

                            bper.SetCursorPosition(oldPoint.X, oldPoint.Y);
                            bper.SetMouseDown();


                            BreakPointEventRaiser.SetForegroundWindow(oldHandle);
                        }
                    }
                    catch { }

                    //Perform operation based on exit code of process.
                    if (click.ExitCode == -1)
                    {
                        // Exit codes -1 and -3 to -6 each map to their own message, any other
                        // non-zero code to a generic one, and 0 lets the method return normally.
                        throw new Exception("Exception encountered while creating the automation object tree");
                    }
                    else if (click.ExitCode == -3)
                    {
                        throw new Exception("Exception encountered while performing the operation because there is a connection problem with the browser. Please check your object mapping");
                    }
                    else if (click.ExitCode == -4)
                    {
                        throw new Exception("Unable to access Third party test tool. Please check the permission as these APIs may need elevated permission ");
                    }
                    else if (click.ExitCode == -5)
                    {
                        string strEx = "Active application and Third party test tool are both in the same mode" + Environment.NewLine +
                            "If Third party test tool is 32 bit, Browser application and ‘Test Studio QTP-QC Edition’ should be 32 bit.If Third party test tool is 64 bit, Browser application and Test Studio QTP-QC Edition should be 64 bit.If 'Test Studio QTP-QC Edition' was started before the browser was opened, please close those applications and try performing the operation again.Refer Limitations of Rich Internet Application - Internet Explorer for more details";
                        throw new Exception(strEx);
                    }
                    else if (click.ExitCode == -6)
                    {
                        throw new Exception("As we need to inject a mouse hook event to identify the exact object,to capture the mouse coordinates so we make the browser which has the IO/RIA active. In this case, there was a problem in simulating the mouse movement, hence the automation.");
                    }
                    else if (click.ExitCode != 0)
                    {
                        throw new Exception("An error occured while performing the operation,please check if the third party application is active");
                    }
                }
                else
                {
                    throw new Exception("Unable to find the executable file- 'InjectMethodWinform.exe' to inject mouse click");
                }

            }
            catch (Exception ex)
            {
                // Every failure closes the channel and is rethrown with the same message, keeping
                // the original exception as the inner one.
                Thread.Sleep(500);
                Close();
                throw new Exception(ex.Message, ex);
            }
            finally
            {

                // Cleanup is repeated here for paths that threw before the worker was stopped.
                //We need to guarantee raising of false so keep in finally.
                if (null != OnPluginInject)
                    OnPluginInject(false);

                // The same restore steps as after the helper exits run here, and apply only when
                // the worker is still alive, as on paths that threw early.
                Thread.Sleep(500);

                if (thrdClick != null && thrdClick.IsAlive)
                {
                    lock (lockThread)
                    {
                        thrdClick.Abort();
                    }
                    thrdClick = null;

                    bper.SetCursorPosition(oldPoint.X, oldPoint.Y);
                    bper.SetMouseDown();
                    
                    BreakPointEventRaiser.SetForegroundWindow(oldHandle);
                }
            }
        }

        /// <summary>
        /// Method to check for server window service.
        /// </summary>
        /// <returns></returns>
        public bool CheckForServerService()
        {
            try
            {
                // A running process named IOAPLUGINAUTOMATION counts as the server. Otherwise the
                // server executable beside the application is started hidden and given 4 seconds
                // to come up.
                Process[] ps = Process.GetProcessesByName("IOAPLUGINAUTOMATION");
                if (ps.Length <= 0)
                {
                    if (File.Exists(System.IO.Path.Combine(Application.StartupPath, "IOAPluginserver.exe")))
                    {
                        Process click = new Process();
                        click.StartInfo = new ProcessStartInfo(Application.StartupPath + "\\IOAPluginserver.exe");
                        click.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        click.Start();

                        Thread.Sleep(4000);
                    }
                    else
                    {
                        throw new Exception("Possible reasons:1)The browser plugin is not installed. 2)There is no valid license for the plugin. 3)Mozilla Firefox browser has disabled the installed plugin");
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the "Possible reasons" error propagates. Other failures, such as a failed
                // start, are swallowed, so any normal return is true.
                if (ex.Message.ToLower().StartsWith("possible reasons:")) throw new Exception(ex.Message, ex);
            }
            return true;

        }

        /// <summary>
        /// Function to get response string.
        /// </summary>
        /// <returns></returns>
        public string GetResponseString()
        {
            // response is static, so this returns the latest reply received by any channel
            // instance, not only this one.
            return response;
        }
    }
}
