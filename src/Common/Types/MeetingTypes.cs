namespace SelraNia.Common.Types
{
    public struct MeetingDetails
    {
    }

    /// <summary>
    /// What publishing a meeting document does: publish it, or only check that the user may.
    /// </summary>
    public enum DocSendActionEnum
    {
        Publish = 1,
        Validate = 2
    }

    /// <summary>
    /// The sub-type of a meeting document, which chooses the logic that publishes it.
    /// </summary>
    public enum DocSubTypeEnum
    {
        Meeting = 1
    }
}
