using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renrevel.ServiceUpdater.DataAccess.Repositories
{
    /// <summary>
    /// Data access over SQLite using raw query strings. Parameters defaults to null for queries
    /// with no inputs. ExecuteNonQueryAsync returns the affected row count, and the two Get methods
    /// map result rows onto TModel.
    /// </summary>
    public interface ISqLiteRepository
    {
        /// <summary>
        /// Получить объект из строки запроса
        /// </summary>
        /// <typeparam name="TModel">Модель результата</typeparam>
        /// <param name="query">Строка запроса</param>
        /// <param name="parameters">Входящие параметры</param>    
        /// <returns>Модель с данными</returns>
        Task<TModel> GetOneAsync<TModel>(string query, object parameters = null);

        /// <summary>
        /// Получить коллекцию объектов из строки запроса
        /// </summary>
        /// <typeparam name="TModel">Модель результата</typeparam>
        /// <param name="query">Строка запроса</param>
        /// <param name="parameters">Входящие параметры</param>
        /// <returns>Коллекция моделей с данными</returns>
        Task<IEnumerable<TModel>> GetManyAsync<TModel>(string query, object parameters = null);    

        /// <summary>
        /// Выполнить sql запрос
        /// </summary>
        /// <param name="query">Строка запроса</param>
        /// <param name="parameters">Входящие параметры</param>
        /// <returns>Затронутые строки</returns>
        Task<int> ExecuteNonQueryAsync(string query, object parameters = null);
    }
}
