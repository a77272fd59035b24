/*
 * Sets up one session id per service instance for checkout tracking and keeps it in a session file
 * in the current directory. Init must run first. It loads or creates the stored session and asks
 * the server for checkouts still bound to the stored id. If there are any, it tries to move them
 * to a fresh id. ChangeCheckoutStatus then stamps outgoing checkout updates with the session id
 * and client data that Init gathered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using AltaLia.License.SharedModels;
using AltaLia.License.Validator.Helpers;
using AltaLia.License.Validator.Interfaces;
using AltaLia.License.Validator.Models;

namespace AltaLia.License.Validator.Services
{
    public class SessionHelperService : ISessionHelperService
    {
        private readonly ILicenseManagerHelper _licenseManagerHelper;
        private LicenseSessionModel _sessionModel;
        /// <summary>
        /// Marks an Init in progress, so a second call made while the first is awaiting returns
        /// immediately.
        /// </summary>
        private bool _isInit;

        public bool IsAlreadyInit { get; private set; }
        /// <summary>
        /// Initial random GUID, replaced during Init.
        /// </summary>
        public string SessionId { get; private set; } = Guid.NewGuid().ToString();

        public SessionHelperService(ILicenseManagerHelper licenseManagerHelper)
        {
            _licenseManagerHelper = licenseManagerHelper;
        }

        public async Task Init(int clientId, LicenseIssueType type = LicenseIssueType.ClientDesktop, string hardwareId = "")
        {
            if (IsAlreadyInit || _isInit)
            {
                return;
            }

            _isInit = true;

            var folderPath = Directory.GetCurrentDirectory();

            try
            {
                SessionHelper.CreateLicenseSessionFile(folderPath);

                _sessionModel = SessionHelper.ReadLicenseSessionFile(folderPath);
                
				// With a stored session a fresh GUID is drawn; without one, hardwareId is used
				// when it is not blank, else a GUID; for a stored session the fresh id survives
				// only if the checkouts move.
				SessionId = _sessionModel == null ? string.IsNullOrWhiteSpace(hardwareId) ? Guid.NewGuid().ToString() : hardwareId : Guid.NewGuid().ToString();

                if(_sessionModel == null)
                {
                    _sessionModel = new LicenseSessionModel(SessionId, clientId, type);
                }

                // A client id of 0 or less keeps the stored value; the issue type is always
                // overwritten.
                _sessionModel.ClientId = clientId > 0 ? clientId : _sessionModel.ClientId;
                _sessionModel.Type = type;

                // Get active checkout by SessionId
                List<long> checkouts = await _licenseManagerHelper.GetActiveCheckoutsBySessionId(_sessionModel.SessionId);

                // Checkouts still bound to the stored id are reassigned to the new SessionId, and
                // the stored model adopts that id only on success.
                if(checkouts.Count > 0)
                {
                    var changed = await ChangeCheckoutSession(checkouts);

                    // if changed session checkout
                    if (changed)
                    {
                        _sessionModel.SessionId = SessionId;
                        return;
                    }
                }

                // No move happened, so the stored id stays in effect; an empty checkout list, for
                // example, keeps the previous session id.
                SessionId = _sessionModel.SessionId;
            }
            finally
            {
                // Runs on every path, exceptions included, so IsAlreadyInit becomes true even
                // after a failure and later Init calls return at once.
                SessionHelper.SaveLicenseSession(folderPath, _sessionModel);
                IsAlreadyInit = true;
                _isInit = false;
            }
        }

        public async Task<bool> ChangeCheckoutSession(IEnumerable<long> checkouts)
        {
            // Once Init has completed this returns false, so it acts only during Init's own call.
            if (IsAlreadyInit || _sessionModel == null)
            {
                return false;
            }

            var requestModel = new ChangeCheckoutsSessionIdModel
            {
                SessionId = this.SessionId,
                FiscalNumbers = checkouts,
                ClientId = this._sessionModel.ClientId,
            };

            return await _licenseManagerHelper.ChangeCheckoutsSessionId(requestModel);
        }

        public async Task<bool> ChangeCheckoutStatus(ChangeCheckoutStatusModel checkout)
        {
            // Fills the caller's model in place; before Init the issue value becomes an empty
            // string and the type ClientDesktop.
            checkout.DeviceIdentifier = this.SessionId;
            checkout.LicenseIssueValue = this._sessionModel?.ClientId.ToString() ?? "";
            checkout.LicenseIssueType = this._sessionModel?.Type ?? LicenseIssueType.ClientDesktop;

            var response = await this._licenseManagerHelper.ChangeCheckoutStatus(checkout);

            // Success means only that a non-null response came back.
            return response != null;
        }
    }
}
