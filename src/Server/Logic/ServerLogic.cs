namespace SelraNia.Server.Logic
{
    /// <summary>
    /// One instance of each logic class (GlobalSettings.Logic).
    /// </summary>
    public class ServerLogic
    {
        public GeneralLogic GeneralLogic { get; } = new GeneralLogic();

        public WebLogic WebLogic { get; } = new WebLogic();
    }
}
