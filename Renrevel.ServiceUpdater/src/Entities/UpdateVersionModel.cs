namespace Renrevel.ServiceUpdater.Entities
{
    /// <summary>
    /// Файл версий на сервере обновлений
    /// </summary>
    public class UpdateVersionModel
    {
        public string UpdateTo { get; set; }

        public string LinuxUpdateTo { get; set; }
    }
}
