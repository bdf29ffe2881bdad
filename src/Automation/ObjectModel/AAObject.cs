namespace Automation.ObjectModel
{
    /// <summary>
    /// An object of the application under automation, as the plug-in classes address it.
    /// </summary>
    public class AAObject
    {
        public AATechnology Technology = new AATechnology();
    }

    /// <summary>
    /// Where an object lives: its process, its plug-in technology, its kind of application and,
    /// for Silverlight, its window handle as decimal text.
    /// </summary>
    public class AATechnology
    {
        public string ProcessID;

        public AAOABTechnologyType techType;

        public AAOABApplicationType applicationType;

        public string WinHandle;
    }

    /// <summary>
    /// bSubItems asks the plug-in to report the sub-items of the object at a point.
    /// </summary>
    public class AAObjectCriteria
    {
        public bool bSubItems;
    }

    /// <summary>
    /// The criteria of a search by properties.
    /// </summary>
    public class AAOABSearchCriteria
    {
    }
}
