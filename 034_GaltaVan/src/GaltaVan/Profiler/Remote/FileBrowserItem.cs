/*
 * Describes one entry in a remote file browser listing as a data contract, so the name, item type
 * and subfolder flag can be serialized across the service boundary.
 */
using System;
using System.Runtime.Serialization;

namespace GaltaVan.Profiler.Remote
{
    [DataContract]
    public class FileBrowserItem
    {
        public FileBrowserItem(string name, FileBrowserItemType type, bool hasSubFolders)
        {
            this.Name = name;
            this.Type = type;
            this.HasSubFolders = hasSubFolders;
        }


        /// <summary>
        /// The setters are private, but the serializer can still set properties marked as data
        /// members when deserializing.
        /// </summary>
        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public FileBrowserItemType Type { get; private set; }

        [DataMember]
        public bool HasSubFolders { get; private set; }
    }
}
