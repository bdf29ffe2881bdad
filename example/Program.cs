/*
 * Reads a plug-in reply from the file named by the first argument, parses it with PluginObjectNode
 * and prints its node, parent and item parts and its item texts. It then builds a web-browser
 * AAObject for the process id in the second argument and runs PluginObjectSearch on it. It prints
 * either the found node or the message of the licence failure that refused the search. Print
 * writes each property of one part as name = value, or "none" for a null part.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Automation.ObjectModel;
using Automation.PluginAccessibility;

namespace Example
{
    /// <summary>
    /// Usage: Example.exe REPLY_FILE PROCESS_ID. Prints the parts of a plug-in reply read from
    /// REPLY_FILE, then searches a web-browser object of PROCESS_ID.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Both arguments are indexed directly, so fewer than two arguments ends in an
        /// IndexOutOfRangeException.
        /// </summary>
        static void Main(string[] args)
        {
            PluginObjectNode reply = new PluginObjectNode();
            reply.ConvertStringToXML(File.ReadAllText(args[0]));
            Print("node", reply.objNode);
            Print("parent", reply.objParent);
            Print("item", reply.objItem);
            // Items stays null when the reply has no Items element, as PluginObjectNodeTests
            // shows.
            Console.WriteLine("items: " + (reply.Items == null ? "none" : string.Join(", ", reply.Items)));

            AAObject obj = new AAObject();
            obj.Technology.ProcessID = args[1];
            obj.Technology.applicationType = AAOABApplicationType.WEBBROWSERAPPLICATION;
            try
            {
                // The search gets an empty parameter list, and a null result is reported as a
                // plain message.
                PluginObjectNode found = new PluginObjectSearch().SearchObject(obj, new List<object>(), new Plugininfo());
                if (found == null)
                    Console.WriteLine("search: no object found");
                else
                    Print("search found", found.objNode);
            }
            catch (TypeInitializationException ex)
            {
                // LicenceTests shows that a refused search raises TypeInitializationException with
                // a LicenseException inside, so InnerException carries the reason.
                Console.WriteLine("search refused: " + ex.InnerException.Message);
            }
        }

        static void Print(string part, PluginObject obj)
        {
            if (obj == null)
            {
                Console.WriteLine(part + ": none");
                return;
            }
            Console.WriteLine(part + ":");
            foreach (PluginObjectProperty property in obj.Properties)
                Console.WriteLine("  " + property.Name + " = " + property.Value);
        }
    }
}
