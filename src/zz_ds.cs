// Placeholder declarations until this part is written; delete when empty.
namespace SelraNia.Common.DataSets { public partial class ActivityDataSet : System.Data.DataSet { } }
namespace SelraNia.Common.ClientDataSets { public partial class CDocDataSet : System.Data.DataSet { } }
namespace SelraNia.Common.ClientDataSets { public partial class CSearchCriteriasDataSet : System.Data.DataSet { } }
namespace SelraNia.Common.ClientDataSets { public partial class CSearchDataSet : System.Data.DataSet { } }
namespace SelraNia.Common.ClientDataSets { public partial class CSettingsDataSet : System.Data.DataSet { } }
namespace SelraNia.Common.ClientDataSets { public partial class CTemplateDataset : System.Data.DataSet { } }
namespace SelraNia.Common.DataSets { public partial class DocDataSet : System.Data.DataSet { } }
namespace SelraNia.Common.DataSets { public partial class EntityNameDataSet : System.Data.DataSet { } }
namespace SelraNia.Common.DataSets { public partial class FieldDataSet : System.Data.DataSet { } }
namespace SelraNia.Common.DataSets { public partial class FolderDataSet : System.Data.DataSet { } }
namespace SelraNia.Common.DataSets { public partial class LookupValueDataSet : System.Data.DataSet { } }
namespace SelraNia.Common.DataSets { public partial class PollingDataSet : System.Data.DataSet { } }
namespace SelraNia.Common.ClientDataSets { public partial class ReportDataSet : System.Data.DataSet { } }
namespace SelraNia.Common.DataSets { public partial class TemplateDataSet : System.Data.DataSet { } }
namespace SelraNia.Common.DataSets { public partial class UpdatesDataSet : System.Data.DataSet { } }
namespace SelraNia.Common.DataSets { public partial class EntityNameDataSet { public class ListRow { } } public partial class DocDataSet { public class ABCustomFieldsRow { } } }
namespace SelraNia.Common.ClientDataSets { public partial class CDocDataSet { public class ActivitiesDataTable { } public class ActivitiesRow { } public class AttachmentsRow { } public class RightsRow { } public class CustomFieldsRow { } public class UsersRow { } } }
