/*
 * Builds and queries a plugin object tree for a target process over a PluginChannel. Each public
 * query builds a PluginCommand, and CreatePluginObjectTree sends it. CreatePluginObjectTree
 * creates the channel lazily from Technology, ProcessId and SLWindowHandle, waits until the
 * channel has sent its configuration, sends the command, and returns the reply string, or null on
 * failure. Create copies a deserialized tree into this one. GetObjectNodeFromPoint parses the
 * reply into a PluginObjectNode, and GetObjectByProperties into one PluginObject. The channel is
 * kept in objPluginChannel between calls, so the three values above take effect only when a new
 * channel is created.
 */
using Assets.Loading;
using Automation.ObjectModel;
using System;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace Automation.PluginAccessibility
{
    /// <summary>
    /// DeserializeXml reads a reply into this type through XmlSerializer, which fills its public
    /// read-write members.
    /// </summary>
    [Serializable]
    public class PluginObjectTree
    {
        #region Fields

        public  PluginChannel objPluginChannel;

        private PluginTechnology technology;

        private string processId;

        private PluginApplication application;

        private int totalObjects;

        private PluginObject rootObject;

        public string SLWindowHandle;

        #endregion                          

        #region Properties

        public PluginTechnology Technology
        {
            get { return technology; }

            set { technology = value; }
        }

        public string ProcessId
        {
            get { return processId; }

            set { processId = value; }
        }

        public PluginApplication Application
        {
            get { return application; }

            set { application = value; }
        }

        public int TotalObjects
        {
            get { return totalObjects; }

            set { totalObjects = value; }
        }

        public PluginObject RootNode
        {
            get { return rootObject; }

            set { rootObject = value; }
        }

        #endregion
        /// <summary>
        /// XmlSerializer calls this parameterless constructor too; RootNode starts as an empty
        /// PluginObject rather than null.
        /// </summary>
        public PluginObjectTree()
        {
            objPluginChannel = null;
            SLWindowHandle = string.Empty;
            this.TotalObjects = 0;
            this.RootNode = new PluginObject();
            this.Technology = PluginTechnology.NONE;
            this.Application = PluginApplication.NONE;
        }

        /// <summary>
        /// Sends CREATE_AVATAR with parentLeft and parentTop as text, each under a property name
        /// read from an embedded string resource.
        /// </summary>
        public PluginStatus Create(IntPtr wndHandle,int parentLeft, int parentTop)
        {
            PluginCommand apCommand = new PluginCommand(PluginCommandType.CREATE_AVATAR);

            apCommand.Properties.Add(new PluginObjectProperty(ResourceLoader.ReadEmbeddedString(3980), parentLeft.ToString()));
            apCommand.Properties.Add(new PluginObjectProperty(ResourceLoader.ReadEmbeddedString(4004), parentTop.ToString()));


            // This must come before CreatePluginObjectTree, which copies SLWindowHandle into a
            // newly created channel; the handle is stored in decimal, so 0x1A2B becomes "6699".
            SLWindowHandle = Convert.ToString(wndHandle);            
            String xmlString = CreatePluginObjectTree(apCommand);

            // After a half-second pause the channel is closed, but objPluginChannel still refers
            // to the closed instance.
            Thread.Sleep(500);
            if (objPluginChannel != null)
                objPluginChannel.Close();


            // A null or empty reply, or one that fails to deserialize, returns CREATE_TREE_ERROR
            // and leaves this tree's fields unchanged.
            if (string.IsNullOrEmpty(xmlString))
                return PluginStatus.CREATE_TREE_ERROR;            
            else 
            {
                PluginObjectTree objTree = DeserializeXml(xmlString);
                if (objTree != null)
                {
                    // Only these four values are copied; ProcessId, SLWindowHandle and the channel
                    // keep this instance's values.
                    Technology = objTree.Technology;
                    Application = objTree.Application;
                    TotalObjects = objTree.TotalObjects;
                    RootNode = objTree.RootNode;
                    return PluginStatus.SUCCESS;
                }
                else
                    return PluginStatus.CREATE_TREE_ERROR;
            }
        }

        /// <summary>
        /// Sends x, y and criteria.bSubItems as text under embedded property names; unlike Create,
        /// the channel is left open afterwards.
        /// </summary>
        public PluginObjectNode GetObjectNodeFromPoint(int x, int y, AAObjectCriteria criteria,PluginCommandType typeOfCommand)
        {
            String xmlString= String.Empty;
            PluginCommand apCommand = new PluginCommand(typeOfCommand);

            apCommand.Properties.Add(new PluginObjectProperty(ResourceLoader.ReadEmbeddedString(4026), x.ToString()));
            apCommand.Properties.Add(new PluginObjectProperty(ResourceLoader.ReadEmbeddedString(4042), y.ToString()));
            apCommand.Properties.Add(new PluginObjectProperty(ResourceLoader.ReadEmbeddedString(4058), criteria.bSubItems.ToString()));
            xmlString = CreatePluginObjectTree(apCommand);

            if (String.IsNullOrEmpty(xmlString))
                return null;
            else
                return DeserializePluginObjectNode(xmlString, typeOfCommand);

        }

        /// <summary>
        /// Sends a SEARCH_OBJECT command with no properties and closes the channel; an empty reply
        /// or a failed deserialization returns null.
        /// </summary>
        public PluginObject GetObjectByProperties(AAObject objSearch, AAOABSearchCriteria searchCriteria)
        {
            PluginCommand apCommand = new PluginCommand(PluginCommandType.SEARCH_OBJECT);

            String xmlString = CreatePluginObjectTree(apCommand);

            if (objPluginChannel != null)
                objPluginChannel.Close();

            if (String.IsNullOrEmpty(xmlString))
                return null;
            else
            {
                PluginObject pluginObject = DeserializeObject<PluginObject>(xmlString);
                return pluginObject;
            }
        }

        /// <summary>
        /// This function deserialize the xml string given to it and returns the corresponding object of type T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public T DeserializeObject<T>(String xmlString)
        {
            // Any exception during deserialization returns default(T), so callers must check for
            // null.
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(T));
                using (StringReader reader = new StringReader(xmlString))
                {
                    T deserializedObject = (T)xs.Deserialize(reader);
                    return deserializedObject;
                }
            }
            catch
            {
                return default(T);
            }
        }

        private String CreatePluginObjectTree(PluginCommand command)
        {
            PluginStatus objStatus = PluginStatus.SUCCESS;

            // A channel is created only when none exists or its Technology is NONE; otherwise the
            // stored one is reused with its earlier settings.
            if (objPluginChannel == null || objPluginChannel.Technology == PluginTechnology.NONE)
            {
                objPluginChannel = new PluginChannel();
                objPluginChannel.Technology = this.Technology;
                objPluginChannel.processId = this.ProcessId;
                objPluginChannel.SLWindowHwnd = this.SLWindowHandle;
            }

            if (objPluginChannel != null && !objPluginChannel.isConfigurationSend)
            {
                objStatus = objPluginChannel.Create();
                // Spins on the calling thread until the channel sets isConfigurationSend; a failed
                // Create skips the loop and returns null after the pause.
                while (objStatus == PluginStatus.SUCCESS && !objPluginChannel.isConfigurationSend)
                {
                }
                Thread.Sleep(200);
                if (objStatus != PluginStatus.SUCCESS)
                    return null;
            }

            // Any send status other than SUCCESS returns null, which callers treat like an empty
            // reply.
            objStatus = objPluginChannel.SendCommand(command);
            if (objStatus != PluginStatus.SUCCESS)
                return null;

            return objPluginChannel.GetResponseString();
        }

        

        /// <summary>
        /// Parses the reply and converts it into a new PluginObjectTree; any exception from the
        /// regex, the parse or the serializer returns null.
        /// </summary>
        private PluginObjectTree DeserializeXml(String xmlString)
        {
            PluginObjectTree objTree =new PluginObjectTree();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;

                // Matches of a regular expression pattern read from an embedded string are removed
                // before parsing.
                xmlString = Regex.Replace(xmlString, ResourceLoader.ReadEmbeddedString(4080), String.Empty);

                doc.LoadXml(xmlString);
                // OuterXml writes the parsed document out again, so only well-formed XML reaches
                // the serializer.
                string xml = doc.OuterXml;

                using (StringReader oStringReader = new StringReader(xml))
                {
                    System.Xml.Serialization.XmlSerializer xmlSRZ = new System.Xml.Serialization.XmlSerializer(objTree.GetType());
                    // The reader's resolver is also null, so deserialization loads no external
                    // resources either.
                    using (XmlReader reader = new XmlTextReader(oStringReader) { XmlResolver = null })
                    {
                        objTree = (PluginObjectTree)xmlSRZ.Deserialize(reader);
                        reader.Close();
                    }
                    oStringReader.Close();
                }
                return objTree;
            }
            catch
            {
                return null;
                   
            }
        }

        /// <summary>
        /// Parse errors in ConvertStringToXML are not caught here and reach the caller of
        /// GetObjectNodeFromPoint, unlike in DeserializeXml.
        /// </summary>
        private PluginObjectNode DeserializePluginObjectNode(String xmlString,PluginCommandType commandType = PluginCommandType.CAPTURE_OBJECT_NODE)
        {
            PluginObjectNode objNode = new PluginObjectNode();
            
            objNode.ConvertStringToXML(xmlString, commandType);

            return objNode;
        }

    }
}
