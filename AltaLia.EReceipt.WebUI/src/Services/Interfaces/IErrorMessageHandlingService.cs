namespace AltaLia.EReceipt.WebUI.Services.Interfaces
{
    /// <summary>
    /// Сервис передачи сообщений об ошибках в интерфейс
    /// </summary>
    public interface IErrorMessageHandlingService
    {
        /// <summary>
        /// Получатель сообщений (подписывается интерфейс)
        /// </summary>
        Action<string>? SendError { get; set; }

        /// <summary>
        /// Передать сообщение
        /// </summary>
        void Invoke(string message);

        /// <summary>
        /// Передать сообщение, заменив в нём ключи локализованным текстом
        /// </summary>
        void Invoke(string message, string[] keys);
    }
}
