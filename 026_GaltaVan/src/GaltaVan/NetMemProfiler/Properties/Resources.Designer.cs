using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace GaltaVan.NetMemProfiler.Properties
{
    /// <summary>
    /// Strongly typed access to the localized strings and images of the profiler.
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("GaltaVan.NetMemProfiler.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        private static Bitmap GetBitmap(string name)
        {
            return (Bitmap)ResourceManager.GetObject(name, resourceCulture);
        }

        private static string GetString(string name)
        {
            return ResourceManager.GetString(name, resourceCulture);
        }

        internal static Bitmap AjaxLoader { get { return GetBitmap("AjaxLoader"); } }
        internal static string AllAppDomainsItem { get { return GetString("AllAppDomainsItem"); } }
        internal static string AllRuntimesItem { get { return GetString("AllRuntimesItem"); } }
        internal static string AllThreadsItem { get { return GetString("AllThreadsItem"); } }
        internal static string AppDomainFilterHiddenCaption { get { return GetString("AppDomainFilterHiddenCaption"); } }
        internal static string AppDomainFilterHiddenText { get { return GetString("AppDomainFilterHiddenText"); } }
        internal static Bitmap AttachTo { get { return GetBitmap("AttachTo"); } }
        internal static string CalleeFunctionsCount { get { return GetString("CalleeFunctionsCount"); } }
        internal static string CalleeSingularFunctionCount { get { return GetString("CalleeSingularFunctionCount"); } }
        internal static string CallerFunctionsCount { get { return GetString("CallerFunctionsCount"); } }
        internal static string CallerSingularFunctionCount { get { return GetString("CallerSingularFunctionCount"); } }
        internal static string CallStackHidden { get { return GetString("CallStackHidden"); } }
        internal static string CallStackNotAvailable { get { return GetString("CallStackNotAvailable"); } }
        internal static Bitmap CheckPeaksnapshot { get { return GetBitmap("CheckPeaksnapshot"); } }
        internal static Bitmap CloseGraphElementPopup { get { return GetBitmap("CloseGraphElementPopup"); } }
        internal static Bitmap CloseUp { get { return GetBitmap("CloseUp"); } }
        internal static Bitmap CollectPeak16 { get { return GetBitmap("CollectPeak16"); } }
        internal static Bitmap DeletePeak { get { return GetBitmap("DeletePeak"); } }
        internal static Bitmap DisposedInstance { get { return GetBitmap("DisposedInstance"); } }
        internal static Bitmap DropDown { get { return GetBitmap("DropDown"); } }
        internal static string ExpandAll { get { return GetString("ExpandAll"); } }
        internal static string ExpandXOfY { get { return GetString("ExpandXOfY"); } }
        internal static Bitmap GuidedProfiling24 { get { return GetBitmap("GuidedProfiling24"); } }
        internal static Bitmap GuideShortcut { get { return GetBitmap("GuideShortcut"); } }
        internal static Bitmap GuideShortcut2 { get { return GetBitmap("GuideShortcut2"); } }
        internal static string HiddenFrames { get { return GetString("HiddenFrames"); } }
        internal static Bitmap HorzEllipsis { get { return GetBitmap("HorzEllipsis"); } }
        internal static Bitmap ImportMemoryDump { get { return GetBitmap("ImportMemoryDump"); } }
        internal static Bitmap IndirectInformationImage { get { return GetBitmap("IndirectInformationImage"); } }
        internal static Bitmap IndirectWarning_16 { get { return GetBitmap("IndirectWarning_16"); } }
        internal static Bitmap InformationImage { get { return GetBitmap("InformationImage"); } }
        internal static Bitmap InstanceGraphLegend { get { return GetBitmap("InstanceGraphLegend"); } }
        internal static Bitmap Logo { get { return GetBitmap("Logo"); } }
        internal static Bitmap ManagedClass { get { return GetBitmap("ManagedClass"); } }
        internal static Bitmap ManagedFilter16 { get { return GetBitmap("ManagedFilter16"); } }
        internal static Bitmap ManagedFilter24 { get { return GetBitmap("ManagedFilter24"); } }
        internal static Bitmap ManagedRuntime { get { return GetBitmap("ManagedRuntime"); } }
        internal static Bitmap MemLeak { get { return GetBitmap("MemLeak"); } }
        internal static Bitmap MemLeak24 { get { return GetBitmap("MemLeak24"); } }
        internal static Bitmap MinorWarning_16 { get { return GetBitmap("MinorWarning_16"); } }
        internal static Bitmap mpSplashBlank { get { return GetBitmap("mpSplashBlank"); } }
        internal static Bitmap mpSplashProf { get { return GetBitmap("mpSplashProf"); } }
        internal static Bitmap mpSplashStdr { get { return GetBitmap("mpSplashStdr"); } }
        internal static Bitmap msg_critical { get { return GetBitmap("msg_critical"); } }
        internal static Bitmap msg_info { get { return GetBitmap("msg_info"); } }
        internal static Bitmap msg_warning { get { return GetBitmap("msg_warning"); } }
        internal static string MultipleAssemblyNames { get { return GetString("MultipleAssemblyNames"); } }
        internal static string MultipleInstanceRootPaths { get { return GetString("MultipleInstanceRootPaths"); } }
        internal static string MultipleInstanceStacks { get { return GetString("MultipleInstanceStacks"); } }
        internal static string MultipleTypeHierarchies { get { return GetString("MultipleTypeHierarchies"); } }
        internal static Bitmap Namespace { get { return GetBitmap("Namespace"); } }
        internal static string NavigatorNAFormat { get { return GetString("NavigatorNAFormat"); } }
        internal static string NavigatorStdFormat { get { return GetString("NavigatorStdFormat"); } }
        internal static Bitmap NewInstance { get { return GetBitmap("NewInstance"); } }
        internal static string NoThreadName { get { return GetString("NoThreadName"); } }
        internal static Bitmap OpenGraphElementPopup { get { return GetBitmap("OpenGraphElementPopup"); } }
        internal static Bitmap OtherUnmanaged { get { return GetBitmap("OtherUnmanaged"); } }
        internal static Bitmap Pending_16 { get { return GetBitmap("Pending_16"); } }
        internal static Bitmap pin1 { get { return GetBitmap("pin1"); } }
        internal static Bitmap pin2 { get { return GetBitmap("pin2"); } }
        internal static Bitmap ProfileApplication { get { return GetBitmap("ProfileApplication"); } }
        internal static Bitmap ProfileASP { get { return GetBitmap("ProfileASP"); } }
        internal static Bitmap ProfileWPFBrowser { get { return GetBitmap("ProfileWPFBrowser"); } }
        internal static Bitmap PropertiesSmall { get { return GetBitmap("PropertiesSmall"); } }
        internal static Bitmap RealTimeImages_16x16 { get { return GetBitmap("RealTimeImages_16x16"); } }
        internal static string RootPathHidden { get { return GetString("RootPathHidden"); } }
        internal static Bitmap saveHS { get { return GetBitmap("saveHS"); } }
        internal static Bitmap SeriousWarning_16 { get { return GetBitmap("SeriousWarning_16"); } }
        internal static Bitmap Session { get { return GetBitmap("Session"); } }
        internal static string ShowInstanceDetails { get { return GetString("ShowInstanceDetails"); } }
        internal static Bitmap ShowRealTime24 { get { return GetBitmap("ShowRealTime24"); } }
        internal static string ShowSource { get { return GetString("ShowSource"); } }
        internal static string ShowTypeDetails { get { return GetString("ShowTypeDetails"); } }
        internal static Bitmap Snapshot16 { get { return GetBitmap("Snapshot16"); } }
        internal static Bitmap Snapshot24 { get { return GetBitmap("Snapshot24"); } }
        internal static Bitmap Source { get { return GetBitmap("Source"); } }
        internal static Bitmap Stop16 { get { return GetBitmap("Stop16"); } }
        internal static Bitmap Stop24 { get { return GetBitmap("Stop24"); } }
        internal static Bitmap store24 { get { return GetBitmap("store24"); } }
        internal static Bitmap store32 { get { return GetBitmap("store32"); } }
        internal static Bitmap Suggestion_16 { get { return GetBitmap("Suggestion_16"); } }
        internal static Bitmap SyncDetails { get { return GetBitmap("SyncDetails"); } }
        internal static string TruncatedFunctionWarning { get { return GetString("TruncatedFunctionWarning"); } }
        internal static string TruncatedInstance { get { return GetString("TruncatedInstance"); } }
        internal static string TruncatedRootPathItem { get { return GetString("TruncatedRootPathItem"); } }
        internal static string TruncatedSingleFunctionWarning { get { return GetString("TruncatedSingleFunctionWarning"); } }
        internal static string TruncatedStackItem { get { return GetString("TruncatedStackItem"); } }
        internal static string UnidentifiedRoot { get { return GetString("UnidentifiedRoot"); } }
        internal static string UnknownAssemblyName { get { return GetString("UnknownAssemblyName"); } }
        internal static string UnknownFieldName { get { return GetString("UnknownFieldName"); } }
        internal static string UnknownGCHandle { get { return GetString("UnknownGCHandle"); } }
        internal static string UnknownModuleName { get { return GetString("UnknownModuleName"); } }
        internal static string UnknownNamespace { get { return GetString("UnknownNamespace"); } }
        internal static string UnknownTypeName { get { return GetString("UnknownTypeName"); } }
        internal static Bitmap UnmanagedInterop { get { return GetBitmap("UnmanagedInterop"); } }
        internal static Bitmap UnmanagedResource { get { return GetBitmap("UnmanagedResource"); } }
        internal static Bitmap VertEllipsis { get { return GetBitmap("VertEllipsis"); } }
        internal static Bitmap VisualStudioProject24 { get { return GetBitmap("VisualStudioProject24"); } }
        internal static Bitmap WarningImage { get { return GetBitmap("WarningImage"); } }
    }
}
