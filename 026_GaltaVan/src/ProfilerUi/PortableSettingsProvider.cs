/*
 * Stores application settings as XML in a user config file in the executable's directory. The
 * settings system calls GetPropertyValues to read and SetPropertyValues to write, and both route
 * each property to a roaming or local XmlDocument, chosen by whether the property carries a
 * SettingsManageabilityAttribute. Each document is loaded lazily on first use and cached in a
 * field. Because GetApplicationDirectory ignores its flag, both documents resolve to the same
 * path, so whichever is loaded second reuses the first instance. Values live as child elements,
 * named after each property, of a root Settings element, and a missing or unreadable file yields a
 * fresh empty document.
 */
using System;
using System.Configuration;
using System.IO;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml;

using GaltaVan.Diagnostics;

namespace ProfilerUi
{
    using Log = GaltaVan.Diagnostics.Logger;

    internal sealed class PortableSettingsProvider : SettingsProvider
    {
        private static readonly Log log = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Settings.PortableSettingsProvider");

        private XmlDocument xmlRoaming;
        private XmlDocument xmlLocal;

        public override void Initialize(string name, System.Collections.Specialized.NameValueCollection values)
        {
            // The base is initialized with ApplicationName rather than the name argument.
            base.Initialize(ApplicationName, values);
        }

        public override string ApplicationName
        {
            get
            {
                // When the product name is blank, this falls back to the executable's file name
                // without its extension, so a path ending in Viewer.exe yields Viewer.
                if (Application.ProductName.Trim().Length > 0)
                    return Application.ProductName;
                else
                {
                    FileInfo fi = new FileInfo(Application.ExecutablePath);
                    return fi.Name.Substring(0, (fi.Name.Length - fi.Extension.Length));
                }
            }
            // Assignments are ignored, so the name is always derived from the running application.
            set
            {
                //do nothing
            }
        }


        public override string Name
        {
            get
            {
                return "PortableSettingsProvider";
            }
        }


        public string GetApplicationDirectory(bool roaming)
        {
            // The roaming flag is not consulted, so roaming and local settings both resolve to the
            // executable's directory.
            FileInfo fi = new FileInfo(Application.ExecutablePath);
            return fi.DirectoryName;
        }

        public string GetUserConfigFileName()
        {
            return ApplicationName + ".user.config";
        }

        /// <summary>
        /// Must override this, this is the bit that actually does the saving of 
        /// the settings 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="values"></param>
        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection values)
        {
            // All values are first written into the cached documents, and only then is each
            // document saved in its own try block, so one failing save does not stop the other.
            // Errors are logged, not thrown. If both fields hold the same document, the same file
            // is written twice.
            foreach (SettingsPropertyValue value in values)
            {
                SetValue(value);
            }

            try
            {
                // A null field means that kind of document was never loaded in this session, so
                // there is nothing to save.
                if (xmlRoaming != null)
                    xmlRoaming.Save(Path.Combine(GetApplicationDirectory(true), GetUserConfigFileName()));
            }
            catch (Exception e)
            {
                log.Error("Failed to SetPropertyValues", e);
            }

            try
            {
                if (xmlLocal != null)
                    xmlLocal.Save(Path.Combine(GetApplicationDirectory(false), GetUserConfigFileName()));
            }
            catch (Exception e)
            {
                log.Error("Failed to SetPropertyValues", e);
            }
        }


        /// <summary>
        /// Must override this, this is the bit that does the loading of the 
        /// settings.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="collection"></param>
        /// <returns></returns>
        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty setting in collection)
            {
                SettingsPropertyValue value = new SettingsPropertyValue(setting);
                // Each value is marked not dirty because it matches what is stored or the declared
                // default.
                value.IsDirty = false;
                value.SerializedValue = GetValue(setting);
                values.Add(value);
            }
            return values;
        }

        private XmlDocument SettingsXmlRoaming
        {
            get { 
                if (xmlRoaming == null)
                {
                    string path = Path.Combine(GetApplicationDirectory(true), GetUserConfigFileName());
                    // The local document is reused when it is already loaded and its path matches,
                    // so one file is never held as two diverging documents.
                    xmlRoaming = (xmlLocal != null && path == Path.Combine(GetApplicationDirectory(false), GetUserConfigFileName()))
                        ? xmlLocal : LoadSettingsXml(path);
                }
                return xmlRoaming;
            }
        }

        private XmlDocument SettingsXmlLocal
        {
            get
            {
                if (xmlLocal == null)
                {
                    string path = Path.Combine(GetApplicationDirectory(false), GetUserConfigFileName());
                    // This mirrors the roaming getter and shares the roaming document when the
                    // paths match.
                    xmlLocal = (xmlRoaming != null && path == Path.Combine(GetApplicationDirectory(true), GetUserConfigFileName()))
                        ? xmlRoaming : LoadSettingsXml(path);
                }
                return xmlLocal;
            }
        }

        private XmlDocument LoadSettingsXml(string path)
        {
            XmlDocument settingsXml = new XmlDocument();
            // A null resolver stops the document from fetching external resources such as DTDs
            // while loading.
            settingsXml.XmlResolver = null;

            try
            {
                settingsXml.Load(path);
            }
            catch (Exception ex)
            {
                // Any load failure, including a missing file, is logged at info level. The
                // document is replaced by one holding only the declaration and an empty Settings
                // root, which SetValue can append to.
                log.Info(String.Format("Failed to open settings file '{0}', creating a new one.", path), ex);
                settingsXml = new XmlDocument();
                XmlDeclaration dec = settingsXml.CreateXmlDeclaration("1.0", "utf-8", String.Empty);
                settingsXml.AppendChild(dec);

                XmlNode nodeElement;
                nodeElement = settingsXml.CreateNode(XmlNodeType.Element, "Settings", "");
                settingsXml.AppendChild(nodeElement);
            }

            return settingsXml;
        }

        private string GetValue(SettingsProperty setting)
        {
            string value = "";
            XmlNode settingXmlNode = null;

            try
            {
                XmlDocument settingsXml = GetSettingsXmlDocument(setting);
                // The property name is used as an XPath step, so the lookup finds only a direct
                // child of the Settings root.
                settingXmlNode = settingsXml.SelectSingleNode("Settings/" + setting.Name);
            }
            catch (Exception e)
            {
                log.Warn(String.Format("Failed to get setting '{0}'", (setting != null ? setting.Name : "(null)")), e);
            }

            if (settingXmlNode != null)
            {
                value = settingXmlNode.InnerText;
            }
            else
            {
                // When the node is absent or the lookup threw, the declared default is returned as
                // text, or an empty string if there is none.
                log.Info(String.Format("Setting not found '{0}', returning default",
                    (setting != null ? setting.Name : "(null)")));

                if (setting.DefaultValue != null)
                    value = setting.DefaultValue.ToString();
                else
                    value = "";
            }

            return value;
        }

        private XmlDocument GetSettingsXmlDocument(SettingsProperty setting)
        {
            XmlDocument settingsXml = SettingIsRoaming(setting) ? SettingsXmlRoaming : SettingsXmlLocal;
            return settingsXml;
        }

        private void SetValue(SettingsPropertyValue propVal)
        {
            XmlElement SettingsNode = null;
            XmlElement SettingNode = null;

            XmlDocument SettingsXml = GetSettingsXmlDocument(propVal.Property);

            //check to see if the node exists, if so then set its new value
            try
            {
                SettingsNode = (XmlElement)SettingsXml.SelectSingleNode("Settings");
                // If the document has no Settings root, SettingsNode is null and this line throws,
                // leaving SettingNode null. The branch below then logs a warning instead of
                // writing.
                SettingNode = (XmlElement)SettingsNode.SelectSingleNode(propVal.Name);
            }
            catch (Exception e)
            {
                log.Warn("Failed to select setting node " + (propVal != null ? propVal.Name : "(null)"), e);
                SettingNode = null;
            }

            try
            {
                if (SettingNode != null)
                {
                    // An existing element is overwritten with the serialized value's text.
                    // Otherwise a new element named after the property is appended under the root.
                    SettingNode.InnerText = propVal.SerializedValue.ToString();
                }
                else
                {
                    if (SettingsNode != null)
                    {
                        //store the value as an element of the Settings Node
                        SettingNode = SettingsXml.CreateElement(propVal.Name);
                        SettingNode.InnerText = propVal.SerializedValue.ToString();
                        SettingsNode.AppendChild(SettingNode);
                    }
                    else
                    {
                        log.Warn("Failed to SetValue, settingsRoot is missing");
                    }
                }
            }
            catch (Exception e)
            {
                log.Warn("Failed to update setting node " + (propVal != null ? propVal.Name : "(null)"), e);
            }
        }

        private bool SettingIsRoaming(SettingsProperty prop)
        {
            // Only the presence of a SettingsManageabilityAttribute is checked, so any property
            // with one is treated as roaming and every other as local.
            foreach (System.Collections.DictionaryEntry de in prop.Attributes)
            {
                Attribute a = (Attribute)de.Value;
                if (a is System.Configuration.SettingsManageabilityAttribute)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
