/*
 * Sends a receipt by email. The service builds a mail message for the 80 mm paper width, the
 * controller checks that it has recipients, a sender, a subject and a body, then sends it and maps
 * the service's sent status to an HTTP result.
 */
using AltaLia.EReceipt.Models.Exceptions;
using AltaLia.EReceipt.Services.Interfaces;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.WebApi.Classes;
using AltaLia.EReceipt.WebApi.Actions;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using AltaLia.EReceipt.SharedModels.Receipt;

namespace AltaLia.EReceipt.WebApi.Controllers
{
	[Route("api/[controller]")]
	[ApiController]
	public class MessageSenderController : BaseController
	{
		private readonly IMessageSenderService _messageSenderService;

		public MessageSenderController(IMessageSenderService messageSenderService, JwtTokenService jwtTokenService) : base(jwtTokenService, null)
		{
			_messageSenderService = messageSenderService;
		}

		[HttpPost("SendReceiptByEmail")]
		[TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
		public async Task<IActionResult> SendReceiptByEmail([FromBody] ReceiptSendModel receipt)
		{
			// The company id from the token wins. The receipt's own CompanyId is used only when
			// the token value is null, empty or whitespace.
			var mailMessage = await _messageSenderService.GenerateMailAsync(receipt.Receipt, PaperWidth.Width80, string.IsNullOrWhiteSpace(CompanyId) ? receipt.CompanyId.ToString() : CompanyId);
			if (mailMessage?.To == null || !mailMessage.To.Any() || mailMessage.From == null || string.IsNullOrEmpty(mailMessage.Subject) || string.IsNullOrEmpty(mailMessage.Body))
			{
				ModelState.AddModelError("MailMessage", "Некоректні дані для надсилання документа на електронну пошту");
				return BadRequest(ModelState);
			}

			try
			{
				// Here the fallback applies only when CompanyId is null, so an empty or whitespace
				// token value is passed unchanged. Only ValidateEmailSettingsException is turned
				// into a 400; other exceptions propagate.
				await _messageSenderService.SendEmail(mailMessage, CompanyId ?? receipt.CompanyId.ToString());
			}
			catch (ValidateEmailSettingsException)
			{
				ModelState.AddModelError("MailSettingsError", "Перевірте коректність налаштувань електронної пошти");
				return BadRequest(ModelState);
			}

			// SentStatus is read from the service after the send. Null is reported as a timeout,
			// false as a failure carrying the service's message, and true leads to a 204.
			if (!_messageSenderService.SentStatus.HasValue)
			{
				ModelState.AddModelError("SentStatusMessageTimedOut", "Сервер електронної пошти не відповідає");
				return BadRequest(ModelState);
			}

			if (!_messageSenderService.SentStatus.Value)
			{
				ModelState.AddModelError("SentStatusMessage", _messageSenderService.SentStatusMessage);
				return BadRequest(ModelState);
			}

			return NoContent();
		}
	}
}
