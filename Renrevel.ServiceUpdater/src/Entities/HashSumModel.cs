namespace Renrevel.ServiceUpdater.Entities
{
    /// <summary>
    /// Файл контрольных сумм на сервере обновлений (SHA-256, HEX в верхнем регистре)
    /// </summary>
    public class HashSumModel
    {
        public string LinuxHashSum { get; set; }

        public string WindowsHashSum { get; set; }
    }
}
