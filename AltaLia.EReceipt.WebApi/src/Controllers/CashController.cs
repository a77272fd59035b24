/*
 * Records cash deposits into and withdrawals from the register through two POST endpoints that
 * follow one pattern. Each rejects a non-positive amount or a closed shift, rounds the amount to
 * cents, reads the cash balance, runs the operation on Registrar, then reads the balance again and
 * checks that it moved by exactly the amount. On success it returns both balances and the fiscal
 * number from the operation. Any failure returns 400 with a keyed ModelState error.
 */
using Microsoft.AspNetCore.Mvc;
using AltaLia.EReceipt.Models;
using AltaLia.EReceipt.WebApi.Actions;
using AltaLia.EReceipt.WebApi.Classes;
using AltaLia.PDFHelper;
using AltaLia.Prro.Dto.Enums;
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace AltaLia.EReceipt.WebApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class CashController : BaseController
    {
        public CashController(JwtTokenService jwtTokenService, FiscalServiceFactory fiscalServiceFactory)
        : base(jwtTokenService, fiscalServiceFactory)
        { }

        /// <summary>
        /// Касса - внести готівку
        /// </summary>
        /// <param name="cashIn"></param>
        /// <returns></returns>
        [HttpPost("CashIn")]
        [CashierAuthorize, TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken, TokenAuthorizationFilter.Action.HasInstance)]
        public async Task<IActionResult> CashIn([FromBody] decimal cashIn)
        {
            // Error
            if (cashIn <= 0)
            {
                ModelState.AddModelError("InvalidValueNegative", "Потрібно внести валідну суму готівки");
                return BadRequest(ModelState);
            }

            // Only the Closed state is refused, so any other shift state lets the operation go
            // ahead.
            if (Registrar.GetCurrentState().CurrentShiftState == ShiftState.Closed)
            {
                ModelState.AddModelError("Shift", "Зміна повинна бути відкрита");
                return BadRequest(ModelState);
            }

            // Rounding comes after the positive check and rounds midpoints away from zero, so
            // 12.345 becomes 12.35 and 12.344 becomes 12.34.
            cashIn = Math.Round(cashIn, 2, MidpointRounding.AwayFromZero);

            // The balance is read first so that the change can be checked against the rounded
            // amount below.
            var beforeCashIn = await Registrar.GetCashCurrentValue();

            var fiscalNumber = await Registrar.CashIn(cashIn, null);

            var current = await Registrar.GetCashCurrentValue();

            // The decimal comparison is exact: with 100.00 before and 25.50 deposited, only 125.50
            // after passes. The deposit call has already finished when this check runs.
            if (current - beforeCashIn != cashIn)
            {
                ModelState.AddModelError("CashInFailed", $"Результуюча сума {current} коли {beforeCashIn + cashIn} очікується (попередня сума = {beforeCashIn})");
                return BadRequest(ModelState);
            }

            // InitialBalance and FinalBalance are the two balance reads, so the client sees the
            // change that was checked.
            return Ok(new CashStatus
            {
                InitialBalance = beforeCashIn,
                FinalBalance = current,
                FiscalNumber = fiscalNumber
            });
        }

        /// <summary>
        /// Касса - Вилучити готівку
        /// </summary>
        /// <param name="cashOut"></param>
        /// <returns></returns>
        [HttpPost("CashOut")]
        [CashierAuthorize, TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken, TokenAuthorizationFilter.Action.HasInstance)]
        public async Task<IActionResult> CashOut([FromBody] decimal cashOut)
        {
            // Error
            if (cashOut <= 0)
            {
                ModelState.AddModelError("InvalidValueNegative", "Потрібно внести валідну суму готівки");
                return BadRequest(ModelState);
            }

            if (Registrar.GetCurrentState().CurrentShiftState == ShiftState.Closed)
            {
                ModelState.AddModelError("Shift", "Зміна повинна бути відкрита");
                return BadRequest(ModelState);
            }

            cashOut = Math.Round(cashOut, 2, MidpointRounding.AwayFromZero);

            var beforeCashOut = await Registrar.GetCashCurrentValue();

            // Withdrawing the whole balance is allowed: 50.00 from 50.00 passes, but 50.01 is
            // refused before any operation runs.
            if (beforeCashOut < cashOut)
            {
                ModelState.AddModelError("InvalidValueNotEnough", $"{cashOut} це більше ніж поточна сума готівки в касі ({beforeCashOut})");
                return BadRequest(ModelState);
            }

            var fiscalNumber = await Registrar.CashOut(cashOut, null);

            var current = await Registrar.GetCashCurrentValue();

            // This mirrors the deposit check: with 80.00 before and 30.00 withdrawn, the balance
            // must now read 50.00.
            if (beforeCashOut - current != cashOut)
            {
                ModelState.AddModelError("CashOutFailed", $"Результуюча сума {current} коли {beforeCashOut - cashOut} очікується (попередня сума = {beforeCashOut})");
                return BadRequest(ModelState);
            }

            return Ok(new CashStatus
            {
                InitialBalance = beforeCashOut,
                FinalBalance = current,
                FiscalNumber = fiscalNumber
            });
        }
    }
}
