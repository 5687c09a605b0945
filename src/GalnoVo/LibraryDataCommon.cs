namespace GalnoVo
{
    /// <summary>
    /// A behaviour-library entry: the behaviour's class name and its comma-separated
    /// BehaviorAttribute names.
    /// </summary>
    public class LibraryDataCommon
    {
        public string className;
        public string attributes;
    }
}
