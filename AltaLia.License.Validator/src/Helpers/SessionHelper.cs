/*
 * Establishes a license session id for the process and persists the session as JSON in
 * licenseSession.json in the current directory. Init runs once: it ensures the file exists, reads
 * any saved session, picks a candidate id and asks LicenseManagerHelper for the saved session's
 * active checkouts. If there are any and every status change for them gets a non-null response, it
 * stores the candidate id; otherwise the saved id stays. The loaded session model is shared static
 * state that ChangeCheckoutStatus later reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AltaLia.License.SharedModels;
using AltaLia.License.Validator.Models;
using Newtonsoft.Json;

namespace AltaLia.License.Validator.Helpers
{
    public static class SessionHelper
    {
        private const string SessionFileName = "licenseSession.json";
        private static LicenseSessionModel? _sessionModel;

        public static bool IsAlreadyInit { get; private set; } = false;

        private static bool _isInit = false;

        /// <summary>
        /// Starts as a fresh GUID so a value exists before Init, which then overwrites it.
        /// </summary>
        public static string SessionId { get; private set; } = Guid.NewGuid().ToString();

        public static async Task Init(int clientId, LicenseIssueType type = LicenseIssueType.Email,
            string hardwareId = "")
        {
            // _isInit covers a call arriving while an earlier Init is still awaiting the server.
            // IsAlreadyInit stays true afterwards, even if Init threw, so later calls do nothing.
            if (IsAlreadyInit || _isInit)
            {
                return;
            }

            _isInit = true;

            var folderPath = Directory.GetCurrentDirectory();

            try
            {
                CreateLicenseSessionFile(folderPath);

                _sessionModel = ReadLicenseSessionFile(folderPath);
                var newSessionId = Guid.NewGuid().ToString();

                // Without a saved session, the id is the hardware id if one is given, else a new
                // GUID; with a saved session it is a new GUID that is kept only if the checkout
                // step below succeeds.
                SessionId = _sessionModel == null
                    ? string.IsNullOrWhiteSpace(hardwareId)
                        ? newSessionId
                        : hardwareId
                    : newSessionId;

                if (_sessionModel == null)
                {
                    _sessionModel = new LicenseSessionModel(SessionId, clientId, type);
                }

                // A clientId of 0 or less keeps the saved client id, while the issue type is
                // always overwritten.
                _sessionModel.ClientId = clientId > 0 ? clientId : _sessionModel.ClientId;
                _sessionModel.Type = type;

                var checkouts =
                    await LicenseManagerHelper.GetActiveCheckoutsBySessionId(_sessionModel.SessionId);

                // Example: saved id A, candidate B. If A has no active checkouts or any status
                // change fails, SessionId goes back to A; otherwise the model's id becomes B and
                // is saved.
                if (checkouts.Count <= 0 || !await ChangeCheckoutSession(checkouts))
                {
                    SessionId = _sessionModel.SessionId;
                    return;
                }

                _sessionModel.SessionId = SessionId;
            }
            finally
            {
                // Runs on success, early return and exception alike, so the file holds whatever
                // the model contains at that point; a null model is not written.
                SaveLicenseSession(folderPath, _sessionModel);

                IsAlreadyInit = true;
                _isInit = false;
            }
        }

        public static void CreateLicenseSessionFile(string directory)
        {
            var filePath = Path.Combine(directory, SessionFileName);

            if (!File.Exists(filePath))
            {
                // An empty file makes ReadLicenseSessionFile return null, which Init treats as no
                // saved session.
                File.WriteAllText(filePath, "");
            }
        }

        /// <summary>
        /// Whitespace-only content or any read or parse error yields null instead of throwing.
        /// </summary>
        public static LicenseSessionModel? ReadLicenseSessionFile(string directory)
        {
            var filePath = Path.Combine(directory, SessionFileName);

            try
            {
                using var stream = new StreamReader(filePath);

                var json = stream.ReadToEnd();

                if (!string.IsNullOrWhiteSpace(json))
                {
                    return JsonConvert.DeserializeObject<LicenseSessionModel>(json);
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void SaveLicenseSession(string directory, LicenseSessionModel? sessionModel)
        {
            if (sessionModel == null)
            {
                return;
            }

            var filePath = Path.Combine(directory, SessionFileName);
            var json = JsonConvert.SerializeObject(sessionModel, Newtonsoft.Json.Formatting.Indented);

            // A StreamWriter given only a path overwrites the file rather than appending.
            using var stream = new StreamWriter(filePath);

            stream.Write(json);
        }

        private static async Task<bool> ChangeCheckoutSession(IEnumerable<long> checkouts)
        {
            // Returns false once Init has completed, so this only acts during Init.
            if (IsAlreadyInit || _sessionModel == null)
            {
                return false;
            }

            var preparedCheckoutsList = checkouts.Select((checkout) => new ChangeCheckoutStatusModel
            {
                LicenseIssueValue = _sessionModel.ClientId.ToString(),
                DeviceIdentifier = _sessionModel.SessionId,
                LicenseIssueType = _sessionModel.Type,
                FiscalNumber = checkout,
                IsActive = true
            }).ToList();

            var responses = await Task.WhenAll(preparedCheckoutsList.Select(LicenseManagerHelper.ChangeCheckoutStatus));

            // Success requires a non-null response for every checkout; HTTP errors throw inside
            // LicenseManagerHelper and propagate instead of returning false.
            return responses.All((response) => response != null);
        }

        public static async Task<bool> ChangeCheckoutStatus(ChangeCheckoutStatusModel checkout)
        {
            // Overwrites the caller's DeviceIdentifier, LicenseIssueValue and LicenseIssueType
            // with session values. When no session model is loaded, the fallbacks are an empty
            // issue value and Email.
            checkout.DeviceIdentifier = SessionId;

            checkout.LicenseIssueValue = _sessionModel?.ClientId.ToString() ?? "";
            
            checkout.LicenseIssueType = _sessionModel?.Type ?? LicenseIssueType.Email;

            var result = await LicenseManagerHelper.ChangeCheckoutStatus(checkout) != null;

            return result;
        }
    }
}
