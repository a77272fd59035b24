namespace Renrevel.ServiceUpdater.Entities
{
    /// <summary>
    /// Тело запроса на обновление/восстановление; все поля необязательны: незаданные заполняются из настроек и последней работы
    /// </summary>
    public class UpdateInfoModel
    {
        public string? Url { get; set; }

        public string? CurrentVersion { get; set; }

        public string? UpdateVersion { get; set; }
    }
}
