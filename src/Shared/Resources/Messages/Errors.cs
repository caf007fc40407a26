namespace SelraNia.Shared.Resources.Messages
{
    /// <summary>
    /// Messages of errors reported to the client.
    /// </summary>
    public static class Errors
    {
        public static string SaveTemplateOldVersion
        {
            get { return "This client version is too old to save templates. Please update the client."; }
        }
    }
}
