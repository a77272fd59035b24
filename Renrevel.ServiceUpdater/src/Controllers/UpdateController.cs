/*
 * Exposes the updater over HTTP under api/Update, and each action passes its work to the injected
 * IUpdateManager. For the two update actions, the request body becomes a JobModel and the manager
 * runs it. If the manager returns false, the same model is passed to Restore to roll back. Both
 * update actions first read the manager's shared InProcess flag and return 204 while it is set.
 * Every action except IsHttpAvailable logs exceptions through Serilog's static Log and answers 204
 * No Content, while success returns 200 with the manager's result.
 */
using Microsoft.AspNetCore.Mvc;
using Renrevel.ServiceUpdater.Enums;
using Renrevel.ServiceUpdater.Services.Interfaces;
using Serilog;
using System;
using System.Threading.Tasks;

namespace Renrevel.ServiceUpdater.Controllers
{
    /// <summary>
    /// Each action route is the method name added to api/Update, for example
    /// api/Update/UpdateWithoutDownload. ApiController makes ASP.NET Core reject an invalid body
    /// with 400 before the action runs.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    public class UpdateController : ControllerBase
    {
        /// <summary>
        /// This manager is the only state the controller uses, and its InProcess flag is read again
        /// on each request.
        /// </summary>
        private readonly IUpdateManager _updateManager;      

        public UpdateController(IUpdateManager updateManager)
        {
            _updateManager = updateManager;            
        }

        /// <summary>
        /// Обновить сервисы
        /// </summary>    
        /// <returns>Обновится ли код в конечных диреториях</returns>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(400)]
        [HttpPost(nameof(UpdateServices))]
        public async Task<IActionResult> UpdateServices([FromBody] Entities.UpdateInfoModel model)
        {
            try
            {
                // A busy updater yields 204 with no body instead of true or false, so callers tell
                // "busy" from a result by the status code.
                if (_updateManager.InProcess)
                {
                    return NoContent();
                }

                Log.Information($"Updating is started: {DateTime.Now}");

                // The model is built once so the same instance reaches Update and, on a false
                // result, Restore.
                var newModel = new Entities.JobModel(model);

                var result = await _updateManager.Update(newModel);

                // Restore's own result is discarded, so the response still carries false even when
                // the rollback succeeds.
                if (!result)
                {
                    await _updateManager.Restore(newModel);
                }

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("Updating services UpdateServices error" + ex);

                // Any exception, including one thrown by Restore, ends as 204 with no body, and
                // the details go only to the log.
                return NoContent();
            }
        }

        /// <summary>
        /// Проверка доступности веб-сервера обновлений
        /// </summary>
        /// <returns>Доступность</returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpPost(nameof(IsHttpAvailable))]
        public async Task<IActionResult> IsHttpAvailable()
        {
            // Returns 200 true without calling the manager, so it shows only that the web server
            // answers. The action is hidden from API description.
            return Ok(true);
        }

        /// <summary>
        /// Обновить сервисы без скачивания
        /// </summary>    
        /// <returns>Обновятся ли конечные приложения</returns>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(400)]
        [HttpPost(nameof(UpdateWithoutDownload))]
        public async Task<IActionResult> UpdateWithoutDownload([FromBody] Entities.UpdateInfoModel model)
        {
            try
            {
                // The same busy check as UpdateServices: 204 while the manager reports InProcess.
                if (_updateManager.InProcess)
                {
                    return NoContent();
                }

                Log.Information($"Update without download is started: {DateTime.Now}");

                var newModel = new Entities.JobModel(model);

                // The flow matches UpdateServices, except the manager's UpdateWithoutDownload does
                // the work.
                var result = await _updateManager.UpdateWithoutDownload(newModel);

                if (!result)
                {
                    await _updateManager.Restore(newModel);
                }

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("Updating services UpdateServices error" + ex);

                return NoContent();
            }
        }

        /// <summary>
        /// Восстановить сервисы
        /// </summary>    
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(400)]
        [HttpPost(nameof(RestoreServices))]
        public async Task<IActionResult> RestoreServices([FromBody] Entities.UpdateInfoModel model)
        {
            try
            {
                // Unlike the update actions, this one does not read InProcess before calling
                // Restore.
                Log.Information($"Restoring is started: {DateTime.Now}");

                var newModel = new Entities.JobModel(model);

                // Restore's boolean result goes back unchanged as the 200 body.
                var result = await _updateManager.Restore(newModel);

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("Updating services RestoreServices error" + ex);

                return NoContent();
            }
        }

        /// <summary>
        /// Получить статус сервиса
        /// </summary>
        /// <returns>Busy/Free</returns>
        [ProducesResponseType(200, Type = typeof(UpdaterStatus))]
        [ProducesResponseType(400)]
        [HttpGet(nameof(GetStatus))]
        public async Task<IActionResult> GetStatus()
        {
            try
            {
                // Maps the flag directly: true gives Busy and false gives Free.
                return _updateManager.InProcess ? Ok(UpdaterStatus.Busy) : Ok(UpdaterStatus.Free);
            }
            catch (Exception ex)
            {
                Log.Error("Updating services GetStatus error" + ex);

                return NoContent();
            }
        }

        /// <summary>
        /// Отменить обновление/восстановление
        /// </summary>
        /// <returns>Отменилась ли операция</returns>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(400)]
        [HttpPost(nameof(CancelUpdate))]
        public async Task<IActionResult> CancelUpdate()
        {
            try
            {
                // The manager decides whether anything was cancelled, and its boolean is returned
                // as is.
                var result = await _updateManager.CancelUpdate();

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("Updating services CancelUpdate error" + ex);

                return NoContent();
            }
        }

        /// <summary>
        /// Получить последнюю доступную версию на сервере
        /// </summary>
        /// <returns>Последняя версия</returns>
        [ProducesResponseType(200, Type = typeof(string))]
        [ProducesResponseType(400)]
        [HttpGet(nameof(GetLastVersion))]
        public async Task<IActionResult> GetLastVersion()
        {
            try
            {
                // The version string from the manager is returned without parsing or checks.
                var result = await _updateManager.GetLastVersion();

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("Updating services GetLastVersion error" + ex);

                return NoContent();
            }
        }

        /// <summary>
        /// Получить активную версию на сервере
        /// </summary>
        /// <returns>Активная версия</returns>
        [ProducesResponseType(200, Type = typeof(string))]
        [ProducesResponseType(400)]
        [HttpGet(nameof(GetCurrentVersion))]
        public async Task<IActionResult> GetCurrentVersion()
        {
            try
            {
                // Same as GetLastVersion, but for the version the manager reports as active.
                var result = await _updateManager.GetCurrentVersion();

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("Updating services GetCurrentVersion error" + ex);

                return NoContent();
            }
        }
    }
}
