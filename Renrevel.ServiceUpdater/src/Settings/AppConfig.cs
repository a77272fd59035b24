using System.Collections.Generic;

namespace Renrevel.ServiceUpdater.Settings
{
    /// <summary>
    /// Bound from the "AppConfigs" configuration section; the lists the tasks read start empty, so a list
    /// left out of the config or given there as [] is empty, not null.
    /// </summary>
    public class AppConfig : IAppConfig
    {
        public string ProjectPath { get; set; }
        
        public string BackUpPath { get; set; }
        
        public string DownloadFolder { get; set; }
        
        public List<string> ServicesNames { get; set; } = new List<string>();
        
        public List<string> ProjectNames { get; set; }
        
        public List<string> ProcessesNames { get; set; } = new List<string>();
        
        public List<string> ServicesFolderNames { get; set; } = new List<string>();
    }
}
