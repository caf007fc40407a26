namespace SelraNia.Common.Types
{
    /// <summary>
    /// A decision's details: a null value or list leaves the decision's as it is. To recipients get
    /// the Responder right, CC recipients the InformationCopy right.
    /// </summary>
    public struct DecisionDetails
    {
        public string Subject;
        public string DescriptionHtml;
        public long[] ToRecipients;
        public long[] CcRecipients;
        public bool SaveAsDraft;
        public long TemplateID;
    }

    public struct DecisionDelete
    {
        public string Comment;
        public string RichComment;
    }

    public struct DecisionFreeze
    {
        public string Comment;
        public string RichComment;
    }

    public struct DecisionReopen
    {
        public string Comment;
        public string RichComment;
    }
}
