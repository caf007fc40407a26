namespace SelraNia.Common.ClientDataSets
{
    /// <summary>
    /// The recurrence of a scheduled item as the client sends it.
    /// </summary>
    public class CRecurrence
    {
    }

    public class CMonthlyRecurrence : CRecurrence
    {
    }

    public class CWeeklyRecurrence : CRecurrence
    {
    }
}
