using System.IO;
using System.Xml;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Serialization;
using Xunit;

namespace GaltaVan.Tests.Engine
{
	/// <summary>
	/// The undisposed instances analysis rates a type by what its disposal does, as the disposable
	/// types definition files tell it.
	/// </summary>
	public class DisposableTypeCatalogTests
	{
		private const string Definitions =
			"<DisposableTypes>" +
			"<DisposableAssemblyInfo AssemblyName='System, Version=4.0.0.0, Culture=neutral'>" +
			"<DisposableTypeInfo TypeName='System.Timers.Timer' DetachEvents='true' AdditionalDisposeMethods='Close() ; Stop()' />" +
			"<DisposableTypeInfo TypeName='Acme.Pool' PooledInstance='true'></DisposableTypeInfo>" +
			"</DisposableAssemblyInfo>" +
			"</DisposableTypes>";

		private static DisposableTypeCatalog Read(string xml)
		{
			using (var reader = new HierarchicalReader(XmlReader.Create(new StringReader(xml))))
				return new DisposableTypeCatalog(reader, false);
		}

		[Fact]
		public void ADefinitionFileIsFoundByTypeAndAssemblyWhateverTheAssemblyVersion()
		{
			DisposableTypeCatalog catalog = Read(Definitions);

			DisposableTypeInfo timer = catalog.Find("System.Timers.Timer", "System, Version=2.0.0.0");
			Assert.True(timer.DetachEvents);
			Assert.False(timer.ReleaseResource);
			Assert.Same(timer, catalog.Find("System.Timers.Timer"));
			Assert.True(catalog.Find("Acme.Pool", "System").PooledInstance);
			// Only System types are found by name alone.
			Assert.Null(catalog.Find("Acme.Pool"));
			Assert.Null(catalog.Find("System.Timers.Timer", "Other"));
			// Without a scanned type the dispose methods come from the definitions only.
			Assert.Equal(new[] { "Close()", "Stop()" }, catalog.GetDisposabilityDetectionInfo(timer).InvokedMethods);
		}

		[Fact]
		public void AScannedTypeTakesTheDisposeMethodsOfItsCataloguedBaseType()
		{
			DisposableTypeCatalog catalog = Read(
				"<DisposableTypes><DisposableAssemblyInfo AssemblyName='System'>" +
				"<DisposableTypeInfo TypeName='System.ComponentModel.Component' AdditionalDisposeMethods='Close()' />" +
				"<DisposableTypeInfo TypeName='System.Timers.Timer' />" +
				"</DisposableAssemblyInfo></DisposableTypes>");
			catalog.ProcessAssembly(typeof(System.Timers.Timer).Assembly);

			// Timer's own Close() is found through the base type's entry.
			Assert.Equal(new[] { "Close()", "Dispose(bool)" },
				catalog.GetDisposabilityDetectionInfo(catalog.Find("System.Timers.Timer", "System")).InvokedMethods);
		}

		[Fact]
		public void AWrittenCatalogReadsBackTheSameFacts()
		{
			var text = new StringWriter();
			using (XmlWriter writer = XmlWriter.Create(text))
			{
				Read(Definitions).WriteXml(writer);
				writer.WriteEndElement();
			}

			DisposableTypeCatalog catalog = Read(text.ToString());

			DisposableTypeInfo timer = catalog.Find("System.Timers.Timer", "System");
			Assert.True(timer.DetachEvents);
			Assert.Equal("Close() ; Stop()", timer.AdditionalDisposeMethods);
			Assert.True(catalog.Find("Acme.Pool", "System").PooledInstance);
			// A base type's disposal is part of the derived type's.
			DisposableTypeInfo merged = catalog.Find("Acme.Pool", "System").MergeBaseTypeInfo(timer);
			Assert.True(merged.PooledInstance && merged.DetachEvents);
		}
	}
}
