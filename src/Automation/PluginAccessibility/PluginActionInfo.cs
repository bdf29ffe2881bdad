/*
 * Bundles an object action with two string values, set together by the constructor, as a plain
 * value type passed between plugin calls.
 */
using System;
using Automation.ObjectModel;

namespace Automation.PluginAccessibility
{
    public struct PluginActionInfo
    {
        public AAOABObjectAction Action;

        public string Value;

        public string Value1;

        public PluginActionInfo(AAOABObjectAction action, string value, string value1)
        {
            this.Action = action;
            this.Value = value;
            this.Value1 = value1;
        }
    }
}
