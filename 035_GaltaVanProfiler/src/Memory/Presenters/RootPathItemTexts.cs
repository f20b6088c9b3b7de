/*
 * Holds the namespace, type name and field name shown for one item of a root path, with a
 * parameterless form that stands for an unidentified root. GetFullName joins the namespace and
 * name with the separator of the chosen syntax language.
 */
using System;
using A;
using GaltaVan.Metadata;

namespace GaltaVan.Profiler.Memory.Presenters
{
    public class RootPathItemTexts
    {
        string nsName;
        string name;
        string fieldName;

        public RootPathItemTexts(string namespaceName, string name, string fieldName)
        {
            this.nsName = namespaceName;
            this.name = name;
            this.fieldName = fieldName;
        }

        public RootPathItemTexts()
        {
            this.nsName = "";
            this.name = Strings.UnidentifiedRoot;
            this.fieldName = "";
        }

        public string Namespace => this.nsName;

        public string Name => this.name;

        public string GetFullName(SyntaxLanguage language)
        {
            // An empty namespace returns the bare name; namespace "System" and name "String" give
            // "System.String", or "System::String" for C++.
            if (nsName.Length > 0)
            {
                if (language == SyntaxLanguage.Cpp)
                    return this.nsName + "::" + this.name;
                else
                    return this.nsName + "." + this.name;
            }

            return name;
        }

        public string FieldName => this.fieldName;
    }
}
