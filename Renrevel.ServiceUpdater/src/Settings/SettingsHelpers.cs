using Microsoft.Extensions.Configuration;

namespace Renrevel.ServiceUpdater.Settings
{
    public static class SettingsHelpers
    {
        /// <summary>
        /// Binds a configuration section; null when the section is absent
        /// </summary>
        public static T Get<T>(IConfiguration configuration, string sectionName)
        {
            return configuration.GetSection(sectionName).Get<T>();
        }
    }
}
