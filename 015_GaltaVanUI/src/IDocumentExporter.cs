using System.Windows.Forms;
using GaltaVan.Documents;

namespace GaltaVan.UI
{
    /// <summary>
    /// Exposes simple means for exporting/saving a documents to disk.
    /// </summary>
    public interface IDocumentExporter
    {
        /// <summary>
        /// Gets the extensions which this exporter is capable of exporting
        /// (sorted by weight). Not that a document may have more than
        /// one extensions for each 'type' (such as for a bitmap exporter
        /// we might have: 'bmp', 'dib', 'tif', 'tiff' or something similar).
        /// </summary>
        /// <value></value>
        string[] DocumentExtensions { get; }
        
        /// <summary>
        /// Gets the descriptions for the file types exposed by this 
        /// exporter (presumably so that users can see which different
        /// options are available).
        /// </summary>
        /// <value></value>
        string[] DocumentDescriptions { get; }

        /// <summary>
        /// Whether this exporter can write the given document.
        /// </summary>
        bool CanExportDocument(IDocument document);

        /// <summary>
        /// Writes the document to fileName. filterIndex selects among DocumentExtensions and
        /// DocumentDescriptions.
        /// </summary>
        void ExportDocument(IWin32Window topLevelWindow, string fileName, IDocument document,
            int filterIndex);
    }
}
