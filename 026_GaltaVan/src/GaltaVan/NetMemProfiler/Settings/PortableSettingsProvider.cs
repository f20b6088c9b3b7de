/*
 * Stores application settings as XML in a file in the executable's folder. Two lazily loaded
 * XmlDocuments are cached: one for settings carrying a SettingsManageabilityAttribute and one for
 * the rest. A file that cannot be loaded is replaced by an empty document with a Settings root.
 * GetPropertyValues reads element text under that root or falls back to the property's default.
 * SetPropertyValues writes every value into the documents, then saves each loaded document.
 * Because GetAppSettingsPath returns the same folder for both kinds, the two fields end up holding
 * one shared document.
 */
using System;
using System.IO;
using System.Configuration;
using System.Windows.Forms;
using System.Xml;

using GaltaVan.Diagnostics;

namespace GaltaVan.NetMemProfiler.Settings
{
    using Application = System.Windows.Forms.Application;

    /// <summary>
    /// Settings provider for the memory profiler.
    /// </summary>
    class PortableSettingsProvider : SettingsProvider
    {
        #region Private types.

        private static readonly ILogger dbgLogger = LoggerManager.GetLogger( "GaltaVan.NetMemProfiler.Settings.PortableSettingsProvider" );

        #endregion Private types.

        #region Types and Constructors

        const string SettingsRoot = "Settings";

        public PortableSettingsProvider()
        {
        }

        #endregion Types and Constructors

        public override void Initialize(string name, System.Collections.Specialized.NameValueCollection col)
        {
            // The name passed in is ignored; the provider always initializes under
            // ApplicationName.
            base.Initialize(this.ApplicationName, col);
        }

        #region Properties

        public override string ApplicationName
        {
            //Need to override this because if this is null, serialization does not happen
            get
            {
                // Uses the product name when it has non-blank text; otherwise uses the
                // executable's file name without its extension, so app.exe gives app.
                if (Application.ProductName.Trim().Length > 0)
                    return Application.ProductName;
                FileInfo fi = new FileInfo(Application.ExecutablePath);
                return fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length);
            }
            set
            {
                //Do nothing
            }
        }

        public override string Name
        {
            get
            {
                return "PortableSettingsProvider";
            }
        }

        /// <summary>
        /// Returns the storage path of the settings file.
        /// </summary>
        public virtual string GetAppSettingsPath( bool roaming)
        {
            // The roaming flag is ignored, so both kinds of setting resolve to the executable's
            // directory and one file there, such as app.user.config.
            FileInfo fi = new FileInfo(Application.ExecutablePath);
            return fi.DirectoryName;
        }

        /// <summary>
        /// Returns the name of the settings file
        /// </summary>
        public virtual string GetAppSettingsFilename()
        {
            return this.ApplicationName + ".user.config";
        }

        #endregion Properties

        /// <summary>
        /// Values first go into the in-memory documents. The two saves sit in separate try blocks,
        /// so a failure saving one is logged and does not stop the other. Only documents already
        /// loaded are saved, and a document shared by both fields is written twice to the same
        /// path.
        /// </summary>
        public override void SetPropertyValues( SettingsContext context, SettingsPropertyValueCollection propvals )
        {
            foreach (SettingsPropertyValue propVal in propvals)
            {
                SetValue(propVal);
            }

            try
            {
                if (_roamingSettingsXML != null)
                {
                    _roamingSettingsXML.Save( Path.Combine( this.GetAppSettingsPath( true ), this.GetAppSettingsFilename() ) );
                }
            }
            catch (Exception ex)
            {
                dbgLogger.Error( "Failed to SetPropertyValues", ex );
            }

            try
            {
                if (_localSettingsXML != null)
                {
                    _localSettingsXML.Save( Path.Combine( this.GetAppSettingsPath(false), this.GetAppSettingsFilename() ) );
                }
            }
            catch (Exception ex)
            {
                dbgLogger.Error( "Failed to SetPropertyValues", ex );
            }
        }

        public override SettingsPropertyValueCollection GetPropertyValues( SettingsContext context, SettingsPropertyCollection props )
        {
            SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();

            foreach (SettingsProperty setting in props)
            {
                SettingsPropertyValue value= new SettingsPropertyValue(setting);

                // Marked clean because the value was just read. SerializedValue holds the stored
                // string, and the settings framework converts it to the property's type on access.
                value.IsDirty = false;

                value.SerializedValue = GetValue(setting);
                values.Add(value);
            }

            return values;
        }

        #region Private methods

        private XmlDocument _roamingSettingsXML;
        private XmlDocument _localSettingsXML;

        private XmlDocument RoamingSettingsXML
        {
            get
            {
                if (_roamingSettingsXML == null)
                {
                    string fileName = Path.Combine( this.GetAppSettingsPath(true), this.GetAppSettingsFilename() );
                    // When the local document was already loaded from the same path, it is reused,
                    // so both kinds of setting edit one XmlDocument. The local getter below
                    // applies the same rule in reverse.
                    if (_localSettingsXML != null && fileName == Path.Combine( this.GetAppSettingsPath(false), this.GetAppSettingsFilename() ))
                        _roamingSettingsXML = _localSettingsXML;
                    else
                        _roamingSettingsXML = LoadOrInitXmlSettings( fileName );
                }
                return _roamingSettingsXML;
            }
        }

        private XmlDocument LocalSettingsXML
        {
            get
            {
                if (_localSettingsXML == null)
                {
                    string fileName = Path.Combine( this.GetAppSettingsPath(false), this.GetAppSettingsFilename() );
                    if (_roamingSettingsXML != null && fileName == Path.Combine( this.GetAppSettingsPath(true), this.GetAppSettingsFilename() ))
                        _localSettingsXML = _roamingSettingsXML;
                    else
                        _localSettingsXML = LoadOrInitXmlSettings( fileName);
                }
                return _localSettingsXML;
            }
        }

        private XmlDocument LoadOrInitXmlSettings( string fileName )
        {
            XmlDocument result = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities named in the file.
            result.XmlResolver = null;

            try
            {
                result.Load( fileName );
                
            }
            catch ( Exception ex )
            {
                // A missing, unreadable or malformed file lands here. The partly loaded document
                // is dropped for an empty one holding only an XML declaration and a Settings root,
                // which is written to disk at the next save.
                dbgLogger.Info( String.Format( "Failed to open settings file '{0}', creating a new one.", fileName), ex );

                result = new XmlDocument();
                XmlDeclaration xmldecl;
                xmldecl = result.CreateXmlDeclaration("1.0", "utf-8", string.Empty);
                result.AppendChild(xmldecl);

                XmlNode rootNode = null;
                rootNode = result.CreateNode( XmlNodeType.Element, SettingsRoot, "");
                result.AppendChild(rootNode);
            }

            return result;
        }

        private string GetValue(SettingsProperty setting)
        {
            string value = "";

            XmlNode settingNode= null;

            try
            {
                // The path is relative to the document, so it finds the child element named after
                // the setting under the Settings root.
                settingNode = GetXmlSettings( setting ).SelectSingleNode("Settings/" + setting.Name);

            }
            catch ( Exception ex )
            {
                dbgLogger.Warn( String.Format("Failed to get setting '{0}'", setting != null ? setting.Name : "(null)" ), ex );
            }

            if (settingNode != null)
            {
                value = settingNode.InnerText; 
            }
            else
            {
                dbgLogger.Info( String.Format("Setting not found '{0}', returning default", setting != null ? setting.Name : "(null)" ) );

                // A missing node yields the default value as text, or an empty string when the
                // property has no default.
                if (setting.DefaultValue != null)
                {
                    value = setting.DefaultValue.ToString();
                }
                else
                {
                    value = "";
                }
            }

            return value;
        }

        private XmlDocument GetXmlSettings( SettingsProperty setting)
        {
            if (this.IsRoaming(setting))
            {
                return this.RoamingSettingsXML;
            }
            else
            {
                return this.LocalSettingsXML;
            }
        }

        private void SetValue(SettingsPropertyValue propVal)
        {
            XmlElement settingsRoot = null;
            XmlElement settingNode = null;

            var settingsXml = GetXmlSettings( propVal.Property );

            try
            {
                // If the document has no Settings root, the inner selection throws. The exception
                // is logged, settingNode stays null, and the last branch below skips the value.
                settingsRoot = (XmlElement)settingsXml.SelectSingleNode(SettingsRoot);
                settingNode = (XmlElement)settingsRoot.SelectSingleNode(propVal.Name);
            }
            catch (Exception ex)
            {
                dbgLogger.Warn( "Failed to select setting node " + (propVal?.Name ?? "(null)"), ex );
                settingNode = null;
            }

            try
            {
                // An existing element has its text replaced; otherwise a new element named after
                // the property is appended under the root. A null SerializedValue throws inside
                // this try and is only logged.
                if (settingNode != null)
                {
                    settingNode.InnerText = propVal.SerializedValue.ToString();
                }
                else if (settingsRoot != null)
                {
                    settingNode = settingsXml.CreateElement(propVal.Name);
                    settingNode.InnerText = propVal.SerializedValue.ToString();
                    settingsRoot.AppendChild(settingNode);
                }
                else
                {
                    dbgLogger.Warn( "Failed to SetValue, settingsRoot is missing" );
                }
            }
            catch ( Exception ex )
            {
                dbgLogger.Warn( "Failed to update setting node " + (propVal?.Name ?? "(null)"), ex );
            }
        }

        private bool IsRoaming(SettingsProperty prop)
        {
            //Determine if the setting is marked as Roaming
            foreach( System.Collections.DictionaryEntry d in prop.Attributes)
            {
                // Any attribute value that is a SettingsManageabilityAttribute routes the setting
                // to RoamingSettingsXML.
                if (d.Value is SettingsManageabilityAttribute)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion PrivateMethods
    }
}
