using AltaLia.EReceipt.SharedModels.Client;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.Prro.Dto.BusinessUnit;

namespace AltaLia.EReceipt.WebUI.Services.Interfaces
{
    /// <summary>
    /// Интерфейс сервиса пользователей
    /// </summary>
    public interface IUserService
    {
        /// <summary>
        /// Создание пользователя
        /// </summary>
        /// <param name="userCreateModel">Данные для создания пользователя</param>
        System.Threading.Tasks.Task<bool> Create(CashierCreateModel userCreateModel, TokenModel token);

        /// <summary>
        /// Получить данные пользователя для создания кассира
        /// </summary>
        System.Threading.Tasks.Task<CashierCreateModel> GetUserCreateInfo(string serialNumber);

        /// <summary>
        /// Получить список бизнес юнитов
        /// </summary>
        /// <param name="serialNumber"> серийный номер РРО</param>
        System.Threading.Tasks.Task<System.Collections.Generic.List<BusinessUnitEntity>> GetBusinessUnits(string serialNumber);

        /// <summary>
        /// Получение пользователей
        /// </summary>
        System.Threading.Tasks.Task<System.Collections.Generic.List<UserViewModel>> GetAll(TokenModel token);

        /// <summary>
        /// Получение всех пользователей
        /// </summary>
        System.Threading.Tasks.Task<System.Collections.Generic.List<UserViewModel>> GetAll();

        /// <summary>
        /// Получение пользователя
        /// </summary>
        /// <param name="userId">Идентификатор пользователя</param>
        System.Threading.Tasks.Task<UserViewModel> Get(System.Guid userId, TokenModel token);

        /// <summary>
        /// Получить пользователя для отображения
        /// </summary>
        System.Threading.Tasks.Task<UserViewModel> GetUserView(TokenModel token);

        /// <summary>
        /// Обновление пользователя
        /// </summary>
        /// <param name="userId">Идентификатор пользователя</param>
        /// <param name="userUpdateModel">Данные для обновления пользователя</param>
        System.Threading.Tasks.Task<bool> Update(System.Guid userId, UserUpdateModel userUpdateModel, TokenModel token);

        /// <summary>
        /// Удаление пользователя
        /// </summary>
        /// <param name="userId">Идентификатор пользователя</param>
        System.Threading.Tasks.Task<bool> Delete(System.Guid userId);

        /// <summary>
        /// Обновление версии РРО
        /// </summary>
        /// <param name="version">Версия РРО</param>
        System.Threading.Tasks.Task<bool> UpdateVersion(string version);

        /// <summary>
        /// Проверка наличия пользователя-администратора в системе
        /// </summary>
        System.Threading.Tasks.Task<bool> CheckIfAdminAvailable();

        /// <summary>
        /// Регистрация клиента
        /// </summary>
        System.Threading.Tasks.Task<bool> CreateClient(CreateClientModel createClientModel);

        /// <summary>
        /// Повторная отправка имейла для подтверждения его адреса
        /// </summary>
        System.Threading.Tasks.Task<bool> ResendConfirmationEmail(RecipientAddress resendEmailModel);

        /// <summary>
        /// Получение имейла администратора системы
        /// </summary>
        System.Threading.Tasks.Task<RecipientAddress> GetAdminEmail();

        /// <summary>
        /// Сброс пароля администратора
        /// </summary>
        System.Threading.Tasks.Task<bool> ResetPassword();

        /// <summary>
        /// Проверка подтверждения имейла
        /// </summary>
        System.Threading.Tasks.Task<bool> GetIsEmailConfirmed();

        /// <summary>
        /// Замена имейла администратора
        /// </summary>
        /// <param name="email">Новый имейл</param>
        System.Threading.Tasks.Task<bool> ChangeEmailAddress(string email);
    }
}
