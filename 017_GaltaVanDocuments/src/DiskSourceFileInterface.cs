/*
 * Specialises the stream-copying writer for files on disk: it can only write to a DiskFile
 * destination, and it deletes the source file by its path. The constructor takes a DiskFile, so
 * SourceFile is always one and the cast in Delete holds.
 */
using System;
using System.IO;

namespace GaltaVan.Documents
{
    public class DiskSourceFileInterface : SourceFileInterface
    {
        public DiskSourceFileInterface(DiskFile sourceFile, string extension, string filesDescription)
            : base(sourceFile, extension, filesDescription)
        { }

        protected override Stream CreateOutputStream(AbstractFile destFile, string streamName)
        {
            DiskFile diskFile = destFile as DiskFile;
            if (diskFile != null)
            {
                return diskFile.CreateOutputStream(streamName);
            }

            throw new NotImplementedException("Cannot create output stream for a destFile of type: " + destFile.GetType().ToString());
        }

        protected override SourceFileInterface Create(AbstractFile destFile)
        {
            DiskFile diskFile = destFile as DiskFile;
            if (diskFile != null)
            {
                // The copy at the new location keeps this interface's extension and description.
                return new DiskSourceFileInterface(diskFile, Extension, FilesDescription);
            }

            throw new NotImplementedException("Cannot create output stream for a destFile of type: " + destFile.GetType().ToString());
        }

        public override void Delete()
        {
            DiskFile diskFile = (DiskFile)SourceFile;
            // Removes only the main file at FilePath; sibling stream files stay.
            File.Delete(diskFile.FilePath);
        }
    }
}
