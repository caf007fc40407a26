// Placeholder declarations until this part is written; delete when empty.
namespace SelraNia.Server.Logic { public partial class BaseMeetingLogic { } }
namespace SelraNia.Common.Types { public partial class CompleteActionEnum { } }
namespace SelraNia.Common.Types { public partial class DecisionDelete { } }
namespace SelraNia.Common.Types { public partial class DecisionDetails { } }
namespace SelraNia.Common.Types { public partial class DecisionFreeze { } }
namespace SelraNia.Server.Logic { public partial class DecisionLogic { } }
namespace SelraNia.Common.Types { public partial class DecisionReopen { } }
namespace SelraNia.Common.Types { public partial class DocSendActionEnum { } }
namespace SelraNia.Common.Types { public partial class DocSubTypeEnum { } }
namespace SelraNia.Common.Meeting { public partial class DocumentPublishData { } }
namespace SelraNia.Common.Meeting { public partial class DocumentTemplateInfo { } }
namespace SelraNia.Common.Meeting { public partial class DocumentTemplateInfoLevel { } }
namespace SelraNia.Common.Entities { public partial class Meeting { } }
namespace SelraNia.Common.Types { public partial class MeetingDetails { } }
namespace SelraNia.Common.Types { public partial class OptionsFlags { } }
namespace SelraNia.Common.Meeting { public partial class PublushPermissionsReturnData { } }
namespace SelraNia.Common.Types { public partial class SendMailEnum { } }
namespace SelraNia.Common.Entities { public partial class Task { } }
namespace SelraNia.Common.Types { public partial class TaskComplete { } }
namespace SelraNia.Common.Types { public partial class TaskDetails { } }
namespace SelraNia.Common.Types { public partial class TaskForward { } }
namespace SelraNia.Server.Logic { public partial class TaskLogic { } }
namespace SelraNia.Common.Types { public partial class TaskOptionsData { } }
namespace SelraNia.Common.Types { public partial class TaskReject { } }
namespace SelraNia.Common.Types { public partial class TaskReopen { } }
namespace SelraNia.Server.Logic { public partial class MeetingLogic : BaseMeetingLogic { } }
namespace SelraNia.Common.Helpers { public class TypeDefaults<T> { } }
