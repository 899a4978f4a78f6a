// Stand-in for the portable settings provider library (Bluegrams.Application), which is not
// served here. Only the members SplashScreeWin calls: it keeps the given settings in one XML file,
// SettingsDirectory/SettingsFileName, instead of the user's profile. Compiled into MideRia.
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Bluegrams.Application
{
    public class PortableSettingsProvider : SettingsProvider
    {
        public static string SettingsFileName { get; set; } = "portable.config";

        public static string SettingsDirectory { get; set; }

        public override string ApplicationName { get; set; }

        private static string FilePath => Path.Combine(SettingsDirectory ?? string.Empty, SettingsFileName);

        public PortableSettingsProvider()
        {
            Initialize(nameof(PortableSettingsProvider), null);
        }

        /// <summary>Makes this provider the store of every property of each settings object.</summary>
        public static void ApplyProvider(params ApplicationSettingsBase[] settingsList)
        {
            foreach (var settings in settingsList)
            {
                var provider = new PortableSettingsProvider { ApplicationName = settings.GetType().FullName };
                settings.Providers.Add(provider);
                foreach (SettingsProperty property in settings.Properties)
                    property.Provider = provider;
                settings.Reload();
            }
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            XElement root = Load();
            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                var value = new SettingsPropertyValue(property);
                XElement stored = root.Elements("setting").FirstOrDefault(e => (string)e.Attribute("name") == property.Name);
                if (stored != null)
                    value.SerializedValue = stored.Value;
                value.IsDirty = false;
                values.Add(value);
            }
            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            XElement root = Load();
            foreach (SettingsPropertyValue value in collection)
            {
                root.Elements("setting").Where(e => (string)e.Attribute("name") == value.Name).Remove();
                if (value.SerializedValue != null)
                    root.Add(new XElement("setting", new XAttribute("name", value.Name), value.SerializedValue.ToString()));
            }
            if (!string.IsNullOrEmpty(SettingsDirectory))
                Directory.CreateDirectory(SettingsDirectory);
            root.Save(FilePath);
        }

        private static XElement Load()
        {
            return File.Exists(FilePath) ? XElement.Load(FilePath) : new XElement("settings");
        }
    }
}
