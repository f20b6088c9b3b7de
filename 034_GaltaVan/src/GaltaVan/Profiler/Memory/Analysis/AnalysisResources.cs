namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Texts of the delegate and EventHandler issues (the resources table was not in the tree).
    /// In the singular and plural texts, {0} is the type kind and {1} the instance count.
    /// </summary>
    internal static class AnalysisResources
    {
        internal static string DirectEventHandlerTypeIssueTitle
        {
            // Titles take no format arguments.
            get { return "Direct EventHandler roots"; }
        }

        internal static string DirectEventHandlerTypeIssueSingularText
        {
            // The singular form uses only {0}; the count is written as "one" rather than through
            // {1}.
            get { return "This {0} has one instance that is directly rooted by an EventHandler. This can indicate that an EventHandler has not been properly removed."; }
        }

        internal static string DirectEventHandlerTypeIssuePluralText
        {
            // For example, string.Format(text, "class", 3) gives "This class has 3 instances that
            // are directly rooted by an EventHandler. ..."
            get { return "This {0} has {1} instances that are directly rooted by an EventHandler. This can indicate that an EventHandler has not been properly removed."; }
        }

        internal static string DirectEventHandlerInstanceIssueText
        {
            // Instance texts take no arguments. A brace added here would need doubling ("{{")
            // wherever the text goes through string.Format.
            get { return "This instance is directly rooted by an EventHandler. This can indicate that the EventHandler has not been properly removed, which can cause a memory leak."; }
        }

        internal static string DisposedDirectEventHandlerTypeIssueTitle
        {
            get { return "Disposed instance with direct EventHandler roots"; }
        }

        /// <summary>
        /// The disposed variants say "often indicates" where the non-disposed ones say "can
        /// indicate"; keep that pairing when editing either family.
        /// </summary>
        internal static string DisposedDirectEventHandlerTypeIssueSingularText
        {
            get { return "This {0} has one instance that is disposed and directly rooted by an EventHandler. This often indicates that an EventHandler has not been properly removed."; }
        }

        internal static string DisposedDirectEventHandlerTypeIssuePluralText
        {
            get { return "This {0} has {1} instances that are disposed and directly rooted by an EventHandler. This often indicates that an EventHandler has not been properly removed."; }
        }

        internal static string DisposedDirectEventHandlerInstanceIssueText
        {
            get { return "This instance is disposed and directly rooted by an EventHandler. This often indicates that the EventHandler has not been properly removed, which can cause a memory leak."; }
        }

        internal static string DirectDelegateIssueTitle
        {
            get { return "Direct delegate roots"; }
        }

        internal static string DisposedDirectDelegateIssueTitle
        {
            get { return "Disposed instance with direct delegate roots"; }
        }

        internal static string DisposedDirectDelegateTypeIssueSingularText
        {
            get { return "This {0} has one instance that is disposed and directly rooted by a delegate. This often indicates that the delegate has not been properly removed."; }
        }

        /// <summary>
        /// Same argument order as the other plural texts: {0} is the type kind and {1} the count.
        /// </summary>
        internal static string DisposedDirectDelegateTypeIssuePluralText
        {
            get { return "This {0} has {1} instances that are disposed and directly rooted by a delegate. This often indicates that the delegate has not been properly removed."; }
        }

        internal static string DisposedDirectDelegateInstanceIssueText
        {
            get { return "This instance is disposed and directly rooted by a delegate. This often indicates that the delegate has not been properly removed, which can cause a memory leak."; }
        }

        internal static string IndirectDelegateIssueTitle
        {
            get { return "Indirect delegate roots"; }
        }

        internal static string IndirectDelegateTypeIssueSingularText
        {
            get { return "This {0} has one instance that is indirectly rooted by a delegate. This can indicate that the delegate has not been properly removed."; }
        }

        internal static string IndirectDelegateTypeIssuePluralText
        {
            get { return "This {0} has {1} instances that are indirectly rooted by a delegate. This can indicate that the delegate has not been properly removed."; }
        }

        internal static string IndirectDelegateInstanceIssueText
        {
            get { return "This instance is indirectly rooted by a delegate. This can indicate that the delegate has not been properly removed, which can cause a memory leak."; }
        }

        internal static string DisposedIndirectDelegateIssueTitle
        {
            get { return "Disposed instance with indirect delegate roots"; }
        }

        internal static string DisposedIndirectDelegateTypeIssueSingularText
        {
            // The disposed indirect texts say "still indirectly rooted", and their type texts say
            // "a delegate" where the disposed direct ones say "the delegate".
            get { return "This {0} has one instance that is disposed and still indirectly rooted by a delegate. This often indicates that a delegate has not been properly removed."; }
        }

        internal static string DisposedIndirectDelegateTypeIssuePluralText
        {
            get { return "This {0} has {1} instances that are disposed and still indirectly rooted by a delegate. This often indicates that a delegate has not been properly removed."; }
        }

        internal static string DisposedIndirectDelegateInstanceIssueText
        {
            get { return "This instance is disposed and still indirectly rooted by a delegate. This often indicates that a delegate has not been properly removed, which can cause a memory leak."; }
        }

        internal static string InvalidDisposableTypesFile
        {
            // Takes a single argument for {0}. It is the only text here outside the issue
            // families.
            get { return "Invalid disposable types definition file: {0}"; }
        }
    }
}
