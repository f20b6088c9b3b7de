/*
 * Holds the XML-serializable list of issues the user chose to ignore, read and written with
 * XmlSerializer in the project namespace. The root holds IgnoredIssue entries, and each entry
 * carries an id, a runtime flag and criteria objects whose concrete subclass decides the element
 * name. Criteria match by type names, call stacks, instance ids, root paths, or a combination of
 * these. Root paths end in a Root subclass that is likewise chosen by element name.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	[Serializable, XmlType(Namespace=ProfilerProject.Namespace)]
	[XmlRoot( ElementName="IgnoredIssues", Namespace=ProfilerProject.Namespace)]
	public class IgnoredIssuesCollection
	{
		/// <summary>
		/// Items are written as repeated IgnoredIssue siblings directly under the root, with no
		/// wrapping array element.
		/// </summary>
		[XmlElement(ElementName="IgnoredIssue")]
		public IgnoredIssue[] IgnoredIssues{get;set;}
	}

	[XmlType(Namespace = ProfilerProject.Namespace)]
	[Serializable]
	public class IgnoredIssue
	{
		[XmlAttribute]
		public string IssueId {get;set;}

		[XmlAttribute]
        public bool RuntimeIssue { get; set; }

		/// <summary>
		/// When writing, XmlSerializer takes the element name from the runtime subclass; when
		/// reading, it takes the type from the element name. An IssueCriteria subclass that is not
		/// listed here can't be written.
		/// </summary>
		[XmlElement("CombinedIssueCriteria", typeof(CombinedIssueCriteria))]
		[XmlElement("TypesAndCallStacksIssueCriteria", typeof(TypesAndCallStacksIssueCriteria))]
		[XmlElement("CallStacksIssueCriteria", typeof(CallStacksIssueCriteria))]
		[XmlElement("TypesIssueCriteria", typeof(TypesIssueCriteria))]
		[XmlElement("InstanceIssueCriteria", typeof(InstanceIssueCriteria))]
		[XmlElement("RootPathsIssueCriteria", typeof(RootPathsIssueCriteria))]
		public IssueCriteria[] Criterias {get;set;}
	}

	[XmlType(Namespace = ProfilerProject.Namespace)]
	[Serializable]
	public class IssueCriteria
	{
		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to create instances while
		/// reading.
		/// </summary>
		public IssueCriteria()
		{}
	} 

	[Serializable,XmlType(Namespace=ProfilerProject.Namespace)]
    public class CombinedIssueCriteria : IssueCriteria
	{
		/// <summary>
		/// Each part is optional; a null property is left out of the XML.
		/// </summary>
		public TypesIssueCriteria TypesIssueCriteria{get;set;}
		public CallStacksIssueCriteria CallStacksIssueCriteria{get;set;}
		public RootPathsIssueCriteria RootPathsIssueCriteria{get;set;}
	}

	[Serializable, XmlType(Namespace=ProfilerProject.Namespace)]
    public class TypesAndCallStacksIssueCriteria : IssueCriteria
	{
		[XmlArrayItem(ElementName="Type")]
		public string[] Types{get;set;}

		[XmlArrayItem(ElementName="CallStack")]
		public  NamedCallStack[] CallStacks{get;set;}

        /// <summary>
        /// With DefaultValue(false), a false flag is not written, and a missing element reads back
        /// as false.
        /// </summary>
        [DefaultValue(false)]
		public bool IncludeAllInstantiations{get;set;}

        [DefaultValue(false)]
		public bool IncludeChildAllocations{get;set;}
	}
	
    [Serializable,XmlType(Namespace=ProfilerProject.Namespace)]
    public class InstanceIssueCriteria : IssueCriteria
    {
        [XmlArrayItem(ElementName="Id")]
        public uint[] InstanceIds {get;set;}
    }

    [Serializable,XmlType(Namespace=ProfilerProject.Namespace)]
	public class NamedCallStack 
	{
        [DefaultValue(false)]
        public bool IsTruncated;

		/// <summary>
		/// Function names are written as repeated Function elements directly inside the call stack
		/// element, with no nil markers.
		/// </summary>
		[XmlElement("Function",IsNullable=false)]
		public string[] Functions{get;set;}
		
		/// <summary>
		/// The initializer matches DefaultValue, so All is never written and a missing element
		/// still reads back as All.
		/// </summary>
		[DefaultValue(FunctionVisibilityLevel.All)]
        public FunctionVisibilityLevel FunctionVisibilityLevel = FunctionVisibilityLevel.All;
	}

	[Serializable,XmlType(Namespace=ProfilerProject.Namespace)]
    public class CallStacksIssueCriteria : IssueCriteria
	{
		/// <summary>
		/// Unlike Functions, this array is wrapped: a CallStacks element holds the CallStack items.
		/// </summary>
		[XmlArrayItem("CallStack", IsNullable=false)]
		public NamedCallStack[] CallStacks{get;set;}

		[DefaultValue(false)]
		public bool IncludeAllInstantiations{get;set;}
		
		[DefaultValue(false)]
		public bool IncludeChildAllocations{get;set;}
	}


    [Serializable, XmlType(Namespace = ProfilerProject.Namespace)]
    public class TypesIssueCriteria : IssueCriteria
    {
        [XmlArrayItem(ElementName = "Type")]
        public string[] Types { get; set; }

        [DefaultValue(false)]
        public bool IncludeAllInstantiations { get; set; }

        [DefaultValue(false)]
        public bool IncludeDerived { get; set; }
    }
	
	[Serializable, XmlType(Namespace=ProfilerProject.Namespace)]
    public class RootPathsIssueCriteria : IssueCriteria
	{
		[XmlArrayItem(ElementName = "RootPath")]
		public IgnoreRootPath[] RootPaths{get;set;}

        [DefaultValue(false)]
		public bool IncludeAllInstantiations{get;set;}
	}

	[Serializable, XmlType(Namespace=ProfilerProject.Namespace)]
    public class IgnoreRootPath
	{
		[XmlElement("Entry")]
		public IgnoreRootPathEntry[] Entries{get;set;}

		/// <summary>
		/// The root kind is picked by element name, in the same way as the criteria above.
		/// </summary>
		[XmlElement(ElementName="GCHandle",Type=typeof(GCHandleRoot))]
		[XmlElement(ElementName="Finalizer",Type=typeof(FinalizerRoot))]
		[XmlElement(ElementName="OtherRoot",Type=typeof(OtherRoot))]
		[XmlElement(ElementName="StaticField",Type=typeof(StaticFieldRoot))]
		[XmlElement(ElementName="Method",Type=typeof(MethodRoot))]
		public Root Root{get;set;}
	}

    public class Root
	{
		/// <summary>
		/// Written as an attribute on whichever root element was chosen.
		/// </summary>
		[XmlAttribute]
		public int Flags;
	}

	[Serializable,XmlType(Namespace=ProfilerProject.Namespace)]
	public class IgnoreRootPathEntry
	{
		public string Type{get;set;}
		[XmlArrayItem("Field")]
		public string[] Fields{get;set;}
	}

	[Serializable,XmlType(Namespace=ProfilerProject.Namespace, TypeName="GCHandle")]
	public class GCHandleRoot : Root
	{
	}
	
	[Serializable,XmlType(Namespace=ProfilerProject.Namespace, TypeName="Finalizer")]
	public class FinalizerRoot : Root
	{}
	
    [Serializable,XmlType(Namespace=ProfilerProject.Namespace, TypeName="OtherRoot")]
    public class OtherRoot : Root
	{}

	/// <summary>
	/// Identifies the static field by its type name and field name, both stored as strings.
	/// </summary>
	[Serializable,XmlType(Namespace=ProfilerProject.Namespace, TypeName="StaticField")]
    public class StaticFieldRoot : Root
	{
		public string Type{get;set;}
		public string Field{get;set;}
	}

    [Serializable, XmlType(Namespace = ProfilerProject.Namespace, TypeName = "Method")]
    public class MethodRoot : Root
    {
        public string Method { get; set; }
    }

}
