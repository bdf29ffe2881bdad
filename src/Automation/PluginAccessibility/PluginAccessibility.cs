/*
 * Defines the enumerations the automation plugin layer shares. They name the kind of application
 * and UI technology a plugin targets, the command sent to it, the action played on a found object,
 * the status a call reports, and the browser that hosts Flash content. The enums marked
 * Serializable can be carried inside binary-serialized objects. Each member has an explicit
 * numeric value, so reordering or renumbering members changes what stored or compared values mean.
 */
using System;
using System.Windows.Forms;

namespace Automation.PluginAccessibility
{
    public enum PluginApplication
    {
        NONE = 0,
        WINDOWS = 1,
        WEB = 2
    }

    [Serializable]
    public enum PluginTechnology
    {
        /// <summary>
        /// PluginTechnology starts NONE at 1, while the other enums here start at 0. As a result,
        /// default(PluginTechnology) is 0 and matches no named member.
        /// </summary>
        NONE = 1,
        DOTNET = 2,
        WPF = 3,
        SILVERLIGHT = 4,
        FLASH = 5,
        HTML = 6,
    }

    [Serializable]
    public enum PluginCommandType
    {
        /// <summary>
        /// Command values start at NONE = 0, so a default-initialized command field reads as no
        /// command.
        /// </summary>
        NONE = 0,
        CREATE_AVATAR = 1,
        DETECT_OBJECT_NODE = 2,
        CAPTURE_OBJECT_NODE = 3,
        START_RECORDING = 4,
        STOP_RECORDING = 5,
        PLAY_OBJECT_ACTION = 6,
        SEARCH_OBJECT = 7,
        GET_SEARCHED_OBJECT = 8,
        OPEN_URL = 9,
    }
    [Serializable]
    public enum PluginObjectActionType
    {
        /// <summary>
        /// Click and LeftClick are separate members with distinct values (0 and 1), so code that
        /// handles one does not handle the other.
        /// </summary>
        Click = 0,
        LeftClick = 1,
        RightClick = 2,
        DoubleClick = 3,
        MiddleClick = 4,
        SetText = 5,
        SendKeystroke = 6,
        SetFocus = 7,
        GetText = 8,
        AppendText = 9,
        Check = 10,
        UnCheck = 11,
        SetIntermideateState = 12,
        Toggle = 13,
        Select = 14,
        GetSelectedIndex = 15,
        GetSelectedText = 16,
        SelectItemByIndex = 17,
        SelectItemByText = 18,
        GetTextByIndex = 19,
        GetIndexByText = 20,
        GetName = 21,
        GetValue = 22,
        GetStatus = 23,
        GetProperty = 24,
        GetChildrenName = 25,
        GetChildrenValue = 26,
        GetTotalItems = 27,
        GetTotalRows = 28,
        GetTotalColumns = 29,
        GetCellByIndex = 30,
        GetCellByText = 31,
        SetCellByIndex = 32,
        SetCellByText = 33,
        ExtractToCSV = 34,
        ExtractToArray = 35,
        Expand = 36,
        Collaps = 37,
        GetItemObject = 38,
    }

    /// <summary>
    /// Unlike the command and action enums, PluginStatus is not marked Serializable. SUCCESS is 0,
    /// so default(PluginStatus) reads as success.
    /// </summary>
    public enum PluginStatus
    {
        SUCCESS = 0,
        UNABLE_TO_CONNECT = 1,
        RECEIVE_TIMEOUT = 2,
        NOT_CONNECTED = 3,
        CREATE_TREE_ERROR = 4,
        CMD_SERIALIZATION_ERROR = 5,
        CONNECTION_ERROR = 6,
        UNABLE_TO_RECEIVE = 7,
    }
    public enum FlashBrowserType
    {
        IE = 0,
        MOZILLA = 1,
        CHROME = 2
    }
}
