namespace SelraNia.Common.Types
{
    public struct DecisionDetails
    {
    }

    public struct DecisionDelete
    {
    }

    public struct DecisionFreeze
    {
    }

    public struct DecisionReopen
    {
    }
}
