namespace SelraNia.Common.Types
{
    public struct MeetingDetails
    {
    }

    public enum DocSendActionEnum
    {
        Publish = 1
    }

    /// <summary>
    /// The sub-type of a meeting document, which chooses the logic that publishes it.
    /// </summary>
    public enum DocSubTypeEnum
    {
        Meeting = 1
    }
}
