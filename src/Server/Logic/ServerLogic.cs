/*
 * Holds one instance of each logic class, created together with the ServerLogic that owns it and
 * exposed through get-only properties, so every caller of one ServerLogic shares the same logic
 * objects.
 */
using SelraNia.Common.Types;
using SelraNia.Server.Data;

namespace SelraNia.Server.Logic
{
    /// <summary>
    /// One instance of each logic class (GlobalSettings.Logic).
    /// </summary>
    public class ServerLogic
    {
        /// <summary>
        /// Each initializer runs once per ServerLogic, so a property returns the same object for
        /// the life of that instance; nothing here replaces it.
        /// </summary>
        public GeneralLogic GeneralLogic { get; } = new GeneralLogic();

        public WebLogic WebLogic { get; } = new WebLogic();

        public PrincipalLogic PrincipalLogic { get; } = new PrincipalLogic();

        public UserLogic UserLogic { get; } = new UserLogic();

        public GroupLogic GroupLogic { get; } = new GroupLogic();

        public FieldLogic FieldLogic { get; } = new FieldLogic();

        public FolderLogic FolderLogic { get; } = new FolderLogic();

        public LookupValueLogic LookupValueLogic { get; } = new LookupValueLogic();

        public TemplateLogic TemplateLogic { get; } = new TemplateLogic();

        public StandAloneLogic StandAloneLogic { get; } = new StandAloneLogic();

        public DocLogic DocLogic { get; } = new DocLogic();

        public TaskLogic TaskLogic { get; } = new TaskLogic();

        public DecisionLogic DecisionLogic { get; } = new DecisionLogic();

        public MeetingLogic MeetingLogic { get; } = new MeetingLogic();

        public SearchLogic SearchLogic { get; } = new SearchLogic();

        public PollingLogic PollingLogic { get; } = new PollingLogic();

        /// <summary>
        /// The logic that publishes meeting documents of the sub-type.
        /// </summary>
        public BaseMeetingLogic GetMeetingLogic(DocSubTypeEnum docSubType)
        {
            // Returns the shared MeetingLogic instance, the same object the MeetingLogic property
            // gives, for every sub-type.
            return MeetingLogic;
        }
    }
}
