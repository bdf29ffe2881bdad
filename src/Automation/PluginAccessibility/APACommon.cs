/*
 * Holds two shared file-path statics, null until assigned, and a converter that restores
 * characters from placeholder symbols.
 */
using System;
using System.Windows.Forms;
using System.Management;

namespace Automation.PluginAccessibility
{
    public class APACommon
    {
        public static string objectMapperFile = null;
        public static string JavaScriptFile = null;

        //****** Conversion Function *********
        public string ReverseSpecialCharter(String inputValue)
        {
            // For example "~b#" becomes "<b>"; a null input throws.
            return inputValue.Replace("~", "<").Replace("!", "(").Replace("@", ")").Replace("#", ">").Replace("$", Convert.ToString('"'));
        }
    }
}
