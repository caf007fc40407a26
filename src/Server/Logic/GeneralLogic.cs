/*
 * Reads and writes the system settings as key/value rows of ABSystemSettings, exposes the License
 * setting and the fixed default account, and serializes a settings list to XML. Settings are
 * queried anew each time the Settings property is read. Writing merges the given keys into the
 * stored rows and saves them in one call.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Types;
using SelraNia.Server.Data;

namespace SelraNia.Server.Logic
{
    public class GeneralLogic
    {
        /// <summary>
        /// The account that ServerSetup seeds; its settings are the defaults of every account.
        /// </summary>
        public const long DEFAULT_ACCOUNT_ID = 2;

        /// <summary>
        /// The licence installed on this server (the License setting).
        /// </summary>
        public string License
        {
            // Returns an empty string when the License setting is absent.
            get { return ConfigReader.GetValue("License", string.Empty); }
        }

        public SystemSettings Settings
        {
            // Each read of this property queries the database again; nothing is kept.
            get { return ReadSystemSettings(); }
        }

        public long DefaultAccountID
        {
            get { return DEFAULT_ACCOUNT_ID; }
        }

        public SystemSettings ReadSystemSettings()
        {
            SystemSettingsDataSet ds = new SystemSettingsDataSet();
            EntityStore.Fill(ds.ABSystemSettings, "SELECT * FROM ABSystemSettings ORDER BY SettingKey");
            SystemSettings settings = new SystemSettings();
            foreach (SystemSettingsDataSet.ABSystemSettingsRow row in ds.ABSystemSettings)
            {
                // A null stored value stays null rather than becoming empty.
                settings.Add(new SystemSettingsKey { Key = row.SettingKey, Value = row.IsSettingValueNull() ? null : row.SettingValue });
            }
            return settings;
        }

        /// <summary>
        /// Adds or replaces each setting by its key.
        /// </summary>
        public bool WriteSystemSettings(List<SystemSettingsKey> settings)
        {
            SystemSettingsDataSet ds = new SystemSettingsDataSet();
            // All rows are loaded so FindBySettingKey can tell an existing key from a new one.
            // Stored keys that are not in the list are left untouched.
            EntityStore.Fill(ds.ABSystemSettings, "SELECT * FROM ABSystemSettings");
            foreach (SystemSettingsKey setting in settings)
            {
                // A key repeated in the list ends with its last value, because the second lookup
                // finds the row just added.
                SystemSettingsDataSet.ABSystemSettingsRow row = ds.ABSystemSettings.FindBySettingKey(setting.Key);
                if (row == null)
                {
                    ds.ABSystemSettings.AddABSystemSettingsRow(setting.Key, setting.Value);
                }
                else
                {
                    row.SettingValue = setting.Value;
                }
            }
            EntityStore.Save(ds);
            // Returns true whenever the save call comes back.
            return true;
        }
    }

    public class SystemSettings : List<SystemSettingsKey>
    {
        public string ToXml()
        {
            using (StringWriter writer = new StringWriter())
            {
                // The settings are copied into a plain List so the object matches the serializer's
                // type. The root element is therefore ArrayOfSystemSettingsKey, not a
                // SystemSettings element.
                new XmlSerializer(typeof(List<SystemSettingsKey>)).Serialize(writer, new List<SystemSettingsKey>(this));
                return writer.ToString();
            }
        }
    }
}
