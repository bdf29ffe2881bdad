namespace Automation.ObjectModel
{
    /// <summary>
    /// Numbering starts at FLASH = 1, so default(AAOABTechnologyType) is 0 and names neither
    /// plug-in: such an object is reached through its application type.
    /// </summary>
    public enum AAOABTechnologyType
    {
        FLASH = 1,
        SILVERLIGHT = 2
    }

    /// <summary>
    /// WINDOWSAPPLICATION is 0, so an unset field reads as a Windows application. Only
    /// EXTJSAPPLICATION and WEBBROWSERAPPLICATION configure an HTML channel.
    /// </summary>
    public enum AAOABApplicationType
    {
        WINDOWSAPPLICATION = 0,
        EXTJSAPPLICATION = 1,
        WEBBROWSERAPPLICATION = 2
    }

    /// <summary>
    /// The actions that the plug-in plays, by the names of PluginObjectActionType, followed by
    /// those that PluginExecutor handles itself. The name is what is sent as Action_Method.
    /// </summary>
    public enum AAOABObjectAction
    {
        Click,
        LeftClick,
        RightClick,
        DoubleClick,
        MiddleClick,
        SetText,
        SendKeystroke,
        SetFocus,
        GetText,
        AppendText,
        Check,
        UnCheck,
        SetIntermideateState,
        Toggle,
        Select,
        GetSelectedIndex,
        GetSelectedText,
        SelectItemByIndex,
        SelectItemByText,
        GetTextByIndex,
        GetIndexByText,
        GetName,
        GetValue,
        GetStatus,
        GetProperty,
        GetChildrenName,
        GetChildrenValue,
        GetTotalItems,
        GetTotalRows,
        GetTotalColumns,
        GetCellByIndex,
        GetCellByText,
        SetCellByIndex,
        SetCellByText,
        ExtractToCSV,
        ExtractToArray,
        Expand,
        Collaps,
        GetItemObject,
        SetTime,
        SetDateTime,
        SetYear,
        LoadAPlugin,
        LaunchURLByValue
    }
}
