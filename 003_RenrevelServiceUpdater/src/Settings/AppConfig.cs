using System.Collections.Generic;

namespace Renrevel.ServiceUpdater.Settings
{
    /// <summary>
    /// Bound from the "AppConfigs" configuration section; lists left out of the config stay null.
    /// </summary>
    public class AppConfig : IAppConfig
    {
        public string ProjectPath { get; set; }
        
        public string BackUpPath { get; set; }
        
        public string DownloadFolder { get; set; }
        
        public List<string> ServicesNames { get; set; }
        
        public List<string> ProjectNames { get; set; }
        
        public List<string> ProcessesNames { get; set; }
        
        public List<string> ServicesFolderNames { get; set; }
    }
}
