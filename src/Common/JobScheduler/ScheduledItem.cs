namespace SelraNia.Common.JobScheduler
{
    /// <summary>
    /// A user's recurring item job, as SchedulerAPI gives it back.
    /// </summary>
    public class ScheduledItem
    {
    }
}
