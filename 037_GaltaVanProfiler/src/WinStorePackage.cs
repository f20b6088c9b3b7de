/*
 * Models installed store packages and their apps as data contracts, plus a paged collection that
 * carries a window of apps together with the packages they belong to. The link between a package
 * and its apps is not itself serialized: a package's app list is rebuilt empty when it is
 * deserialized, and each app keeps only its PackageId. WinStoreAppCollection restores the links
 * after deserialization by matching PackageId to package Id. Merge then joins consecutive pages
 * that share a CollectionId into one growing collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Collections;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Windows 8 package retriever interface.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IWinStorePackageRetriever
    {
        /// <summary>
        /// Gets whether Windows 8 packages are available.
        /// </summary>
        bool IsWinStoreAvailable { get; }

        /// <summary>
        /// Gets an collection containing all installed windows 8 packages.
        /// </summary>
        /// <returns>The installed windows 8 packages.</returns>
        ICollection<WinStorePackage> GetWinStorePackages(bool extractIconData );

        /// <summary>
        /// Gets the windows 8 package.
        /// </summary>
        WinStorePackage GetPackageFromFolder(string path);

        /// <summary>
        /// Gets the windows 8 package with the specified id.
        /// </summary>
        WinStorePackage GetPackageFromId(string packageId);
    }


    /// <summary>
    /// Package metadata with its apps; the Apps list is not a data member, so it only holds apps
    /// attached in memory.
    /// </summary>
    [DataContract]
    [System.Reflection.Obfuscation]
    public class WinStorePackage
    {
        [DataMember]
        public string Id { get; private set; }

        [DataMember]
        public string Family { get; private set; }

        [DataMember]
        public string InstallLocation { get; private set; }
        [DataMember]
        public string DisplayName { get; private set; }
        [DataMember]
        public string Description { get; private set; }
        [DataMember]
        public string Version { get; private set; }
        [DataMember]
        public string IconPath { get; private set; }

        [DataMember]
        public byte[] IconData { get; private set; }

        [DataMember]
        public bool IsIconDataExtracted { get; private set; }

        /// <summary>
        /// Field initializers do not run when DataContractSerializer creates the object, which is
        /// why OnDeserializing assigns this list again.
        /// </summary>
        IList<WinStoreApp> apps = new List<WinStoreApp>();

        public WinStorePackage(string id, string family, string installLocation, string version, string displayName, string description, string iconPath,byte[] iconData,bool iconDataExtracted)
        {
            this.Id = id;
            this.Family = family;
            this.Version = version;
            this.InstallLocation = installLocation;

            // Only these three are defaulted to empty strings; Id, Family, Version and
            // InstallLocation are stored as given and may be null.
            this.DisplayName = displayName ?? String.Empty;
            this.Description = description ?? String.Empty;
            this.IconPath = iconPath ?? String.Empty;
            this.IconData = iconData;
            this.IsIconDataExtracted = iconDataExtracted;
        }

        public IList<WinStoreApp> Apps { get { return this.apps; } }

        /// <summary>
        /// Moves an app here from any other package; does nothing if the app already belongs to
        /// this one. The old package drops the app before the Package setter runs, and that setter
        /// throws ArgumentException if app.PackageId differs from this Id.
        /// </summary>
        internal void AddApp( WinStoreApp app )
        {
            if( app.Package != this )
            {
                if( app.Package != null )
                    app.Package.RemoveApp(app);

                app.Package = this;

                this.apps.Add(app);
            } 
        }

        /// <summary>
        /// The new app's PackageId is taken from this package, so the Package setter's Id check
        /// always passes. Nothing stops two apps with the same id from being added.
        /// </summary>
        public void AddApp(string id, string displayName, string description, string exePath, string userModelId, string iconPath, byte[] iconData, bool iconDataExtracted, string backgroundColor)
        {
            WinStoreApp app = new WinStoreApp(this, id, displayName, description, exePath, userModelId, iconPath, iconData, iconDataExtracted, backgroundColor );
            
            this.apps.Add(app);
        }

        private void RemoveApp(WinStoreApp app)
        {
            this.apps.Remove(app);
            // Setting null skips the Id check in the Package setter.
            app.Package = null;
        }

        [OnDeserializing]
        void OnDeserializing(StreamingContext context)
        {
            // Keeps Apps non-null after deserialization; the list fills again only through
            // WinStoreAppCollection.OnDeserialized.
            this.apps = new List<WinStoreApp>();
        }
    }

    /// <summary>
    /// PackageId is serialized but the package reference is not; PackageId is the key used to
    /// reattach an app to its package.
    /// </summary>
    [DataContract]
    [System.Reflection.Obfuscation]
    public class WinStoreApp
    {
        [DataMember]
        public string PackageId { get; private set; }

        WinStorePackage package;

        public WinStorePackage Package 
        {
            get { return this.package; }
            set
            {
                // Assigning the current value does nothing, and null is always accepted. Any other
                // package must have Id equal to PackageId.
                if( this.package != value )
                {
                    if( value != null && value.Id != PackageId )
                        throw new ArgumentException("value");

                    this.package = value;
                }
            }
        }

        [DataMember]
        public string Id { get; private set; }

        [DataMember]
        public string DisplayName { get; private set; }
        [DataMember]
        public string Description { get; private set; }
        [DataMember]
        public string UserModelId { get; private set; }
        [DataMember]
        public string IconPath { get; private set; }

        [DataMember]
        public byte[] IconData { get; private set; }

        [DataMember]
        public bool IsIconDataExtracted { get; private set; }

        [DataMember]
        public string BackgroundColor { get; private set; }

        [DataMember]
        public string ExecutablePath { get; private set; }

        internal WinStoreApp(WinStorePackage package, string id, string displayName, string description, string exePath, string userModelId, string iconPath, byte[] iconData,bool iconDataExtracted, string backgroundColor)
        {
            // PackageId has to be set before Package, because the setter compares against it. A
            // null package throws when its Id is read.
            this.PackageId = package.Id;
            this.Package = package;
            this.Id = id;
            // DisplayName falls back to the id. Description and ExecutablePath fall back to empty
            // strings, while the remaining strings keep null.
            this.DisplayName = displayName ?? id;
            this.Description = description ?? String.Empty;
            this.ExecutablePath = exePath ?? String.Empty;
            this.UserModelId = userModelId;
            this.IconPath = iconPath;
            this.IconData = iconData;
            this.IsIconDataExtracted = iconDataExtracted;
            this.BackgroundColor = backgroundColor;
        }
    }

    /// <summary>
    /// One page of apps from a larger sequence, together with each distinct package those apps
    /// belong to.
    /// </summary>
    [DataContract]
    [System.Reflection.Obfuscation]
    public class WinStoreAppCollection
    {
        /// <summary>
        /// Takes every app from index 0 under a new random CollectionId.
        /// </summary>
        public WinStoreAppCollection(IEnumerable<WinStoreApp> apps)
            : this( apps, Guid.NewGuid(), 0, Int32.MaxValue )
        {
        }

        /// <summary>
        /// Skips apps before firstAppIndex, then takes apps while itemsToRetreive is below
        /// maxItems. Both apps and newly seen packages count toward that limit, so a page can end
        /// one over it. With maxItems 3 and apps A1 in P, B1 in Q, C1 in R: A1 and P bring the
        /// count to 2, and B1 and Q bring it to 4, so C1 is left out.
        /// </summary>
        public WinStoreAppCollection(IEnumerable<WinStoreApp> apps, Guid collectionId, int firstAppIndex,
            int maxItems)
        {
            List<WinStoreApp> appList = new List<WinStoreApp>();
            List<WinStorePackage> packageList = new List<WinStorePackage>();
            int appCount = 0;
            
            if (apps != null)
            {
                int itemsToRetreive = 0;
                foreach (WinStoreApp app in apps)
                {
                    if (itemsToRetreive < maxItems && appCount >= firstAppIndex)
                    {
                        // Only apps inside the window are checked for a package.
                        if (app.Package == null) throw new InvalidOperationException("App package must be initialized.");

                        appList.Add(app);
                        itemsToRetreive++;

                        // Packages are deduplicated by Id, so each package appears once however
                        // many of its apps are on the page.
                        if (packageList.Find(p => p.Id == app.PackageId) == null)
                        {
                            packageList.Add(app.Package);
                            itemsToRetreive++;
                        }
                    }

                    appCount++;
                }

            }


            this.CollectionId = collectionId;
            this.Apps = appList.ToArray();
            this.Packages = packageList.ToArray();
            // Counts every app enumerated, including those outside the window, so IsPartial can
            // tell whether more pages remain.
            this.TotalAppsCount = appCount;
            this.FirstAppIndex = firstAppIndex;
        }

        /// <summary>
        /// A page with FirstAppIndex 0 replaces this collection's contents, Id and total. Any other
        /// page must continue exactly where this one ends: with 50 apps held, the next page needs
        /// FirstAppIndex 50, the same CollectionId and the same TotalAppsCount.
        /// </summary>
        public void Merge(WinStoreAppCollection other)
        {
            List<WinStoreApp> appList = new List<WinStoreApp>();
            List<WinStorePackage> packageList = new List<WinStorePackage>();

            if (other.FirstAppIndex != 0)
            {
                if (this.CollectionId != other.CollectionId ||
                    this.TotalAppsCount != other.TotalAppsCount || 
                    other.FirstAppIndex != this.Apps.Length )
                    throw new ArgumentException("Collections must match.");

                appList.AddRange(this.Apps);
                packageList.AddRange(this.Packages);
            } else
            {
                this.TotalAppsCount = other.TotalAppsCount;
                this.CollectionId = other.CollectionId;
            }

            // If a package with the same Id is already held, the app is attached to that instance,
            // which moves it off its own instance. Otherwise the app's own package is added.
            foreach (WinStoreApp app in other.Apps)
            {
                appList.Add(app);
                WinStorePackage package = packageList.Find(p => p.Id == app.PackageId);
                if (package == null)
                {
                    packageList.Add(app.Package);
                } else
                {
                    package.AddApp(app);
                }
            }

            this.Apps = appList.ToArray();
            this.Packages = packageList.ToArray();
        }

        [DataMember]
        public Guid CollectionId { get; private set; }

        [DataMember]
        public WinStoreApp[] Apps { get; private set; }
        [DataMember]
        public int TotalAppsCount { get; private set; }
        [DataMember]
        public int FirstAppIndex { get; private set; }

        [DataMember]
        public WinStorePackage[] Packages { get; private set; }

        /// <summary>
        /// True until merged pages hold as many apps as the full sequence had.
        /// </summary>
        public bool IsPartial { get { return Apps.Length < TotalAppsCount; } }       
        /// <summary>
        /// Rebuilds the package-app links lost in serialization. Apps whose PackageId matches no
        /// package stay detached.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            if (Apps != null && Packages != null)
            {
                foreach (WinStoreApp app in Apps)
                {
                    WinStorePackage package = Array.Find(Packages, p => p.Id == app.PackageId);
                    if (package != null)
                        package.AddApp(app);
                }
            }
        }
    }
}
