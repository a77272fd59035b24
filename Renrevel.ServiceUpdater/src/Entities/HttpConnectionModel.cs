namespace Renrevel.ServiceUpdater.Entities
{
    /// <summary>
    /// Сервер обновлений (секция "HttpServer"): адрес, пути к файлам версий и контрольных сумм, параметры скачивания
    /// </summary>
    public class HttpConnectionModel
    {
        public string Url { get; set; }

        public string VersionFilePath { get; set; }

        public string HashFilePath { get; set; }

        public string VersionPathUrl => Url + "/" + VersionFilePath;

        public string HashPathUrl => Url + "/" + HashFilePath;

        /// <summary>
        /// Таймаут соединения и чтения, мс
        /// </summary>
        public int ConnectionTimeout { get; set; } = 60000;

        /// <summary>
        /// Пауза между попытками соединения, мс
        /// </summary>
        public int ConnectionDelay { get; set; } = 5000;

        public int RepeatCount { get; set; } = 3;

        /// <summary>
        /// Размер буфера, байт
        /// </summary>
        public int BufferSize { get; set; } = 8192;
    }
}
