using System;
using System.Reflection;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Runtime;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;
using Xunit;

namespace GaltaVan.Tests.ViewModels
{
    // The add field flyout (AddFieldViewModel) offers the fields and pseudo fields of the listed
    // types, and after a separator those of the type the typed path leads to.
    public class AddFieldViewModelTests
    {
        /// <summary>
        /// An empty session, needed only to construct the ProfiledProcess.
        /// </summary>
        private sealed class Session : ProfilerSession
        {
        }

        /// <summary>
        /// A minimal managed type with an assembly, so RuntimeType instances can be built directly
        /// in the test.
        /// </summary>
        private sealed class TestType : ManagedType
        {
            internal TestType(uint id, string name)
                : base(new ManagedTypeId(id), "Demo", name, true, CorElementType.CLASS, true)
            {
                Assembly = new ManagedAssembly(new AssemblyName("Demo"), 1);
            }
        }

        [Fact]
        public void SuggestionsFollowTheTypedPath()
        {
            var process = new ProfiledProcess(new Session(), new ProcessHeader(new Data.ProcessHeader(), true));
            var runtime = new ManagedRuntime(new Version(4, 0));
            var point = new RuntimeType(runtime, new RuntimeTypeId(1), new TestType(1, "Point"), null);
            point.AddField(new TypeField(1, point, "x", FieldAttributes.Public, 0, CorElementType.I4, null, false, false));
            var shape = new RuntimeType(runtime, new RuntimeTypeId(2), new TestType(2, "Shape"), null);
            shape.AddField(new TypeField(2, shape, "origin", FieldAttributes.Private, 0, CorElementType.CLASS, point, false, false));
            // A custom field on Shape. It is offered at the top level together with Shape's real
            // field.
            process.GetOrAddCustomField(shape, null, "area", FieldAttributes.Public);

            var vm = AddFieldViewModel.Create(process, new[] { shape }, NameProvider.Default);
            Assert.Equal(new[] { "area", "origin" }, vm.AvailableFieldPaths);

            // The trailing dot moves to the fields of origin's type, Point. The offered paths keep
            // the typed prefix.
            vm.FieldPath = "origin.";
            Assert.Equal(new[] { "origin.x" }, vm.AvailableFieldPaths);

            // An unknown field leads nowhere, so nothing is offered.
            vm.FieldPath = "size.";
            Assert.Empty(vm.AvailableFieldPaths);
        }
    }
}
