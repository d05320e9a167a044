// Stand-ins for outside libraries that files under src/ import with `using` but never call. A `using` of a
// namespace compiles only when some type is in it, so each holds one empty class. ELAD_FastPlotterControl is a
// placeholder only: its MarkerLayouts comes with the plot control.
namespace Microsoft.Reporting.WinForms { internal class Stub { } }
namespace ReportLibrary { internal class Stub { } }
namespace TestSys { internal class Stub { } }
namespace TestSys.PNA4500 { internal class Stub { } }
namespace Mcl_PM_USB_NETLib { internal class Stub { } }
namespace VectorVnaVnaFunctionClass { internal class Stub { } }
namespace KeifEVRIVEX { internal class Stub { } }
namespace EVRIVEX_RS { internal class Stub { } }
namespace EVRIVEX { internal class Stub { } }
namespace PNA4500DLLInterface { internal class Stub { } }
namespace PNA4500BatteryInterface { internal class Stub { } }
namespace ELAD_FastPlotterControl { internal class Stub { } }
