/*
 * Names the numeric result codes the signing library reports. EU_ERROR_NONE is zero, general
 * failures take small values, and higher values fall in named blocks: key media 17–24, PKI formats
 * and signatures 33–37, certificate storage and CRLs 49–55, time stamps 65–68, OCSP 81–85, and
 * LDAP at 97.
 */
namespace AltaLia.EuSignCpWrapper.Entities.Enums
{
    public enum ErrorCode
    {
        EU_ERROR_NONE = 0,
        /// <summary>
        /// The two highest 16-bit values mark unknown and unsupported results, far above every
        /// specific code.
        /// </summary>
        EU_ERROR_UNKNOWN = 65535,
        EU_ERROR_NOT_SUPPORTED = 65534,
        EU_ERROR_NOT_INITIALIZED = 1,
        EU_ERROR_BAD_PARAMETER = 2,
        EU_ERROR_LIBRARY_LOAD = 3,
        EU_ERROR_READ_SETTINGS = 4,
        EU_ERROR_TRANSMIT_REQUEST = 5,
        EU_ERROR_MEMORY_ALLOCATION = 6,
        /// <summary>
        /// Values 7 and 21 carry a WARNING prefix rather than ERROR, so a non-zero code is not by
        /// its name always a failure.
        /// </summary>
        EU_WARNING_END_OF_ENUM = 7,
        EU_ERROR_PROXY_NOT_AUTHORIZED = 8,
        EU_ERROR_NO_GUI_DIALOGS = 9,
        EU_ERROR_DOWNLOAD_FILE = 10,
        EU_ERROR_WRITE_SETTINGS = 11,
        EU_ERROR_CANCELED_BY_GUI = 12,
        EU_ERROR_OFFLINE_MODE = 13,
        EU_ERROR_KEY_MEDIAS_FAILED = 17,
        EU_ERROR_KEY_MEDIAS_ACCESS_FAILED = 18,
        EU_ERROR_KEY_MEDIAS_READ_FAILED = 19,
        EU_ERROR_KEY_MEDIAS_WRITE_FAILED = 20,
        EU_WARNING_KEY_MEDIAS_READ_ONLY = 21,
        EU_ERROR_KEY_MEDIAS_DELETE = 22,
        EU_ERROR_KEY_MEDIAS_CLEAR = 23,
        EU_ERROR_BAD_PRIVATE_KEY = 24,
        EU_ERROR_PKI_FORMATS_FAILED = 33,
        EU_ERROR_CSP_FAILED = 34,
        EU_ERROR_BAD_SIGNATURE = 35,
        EU_ERROR_AUTH_FAILED = 36,
        EU_ERROR_NOT_RECEIVER = 37,
        EU_ERROR_STORAGE_FAILED = 49,
        EU_ERROR_BAD_CERT = 50,
        EU_ERROR_CERT_NOT_FOUND = 51,
        EU_ERROR_INVALID_CERT_TIME = 52,
        EU_ERROR_CERT_IN_CRL = 53,
        EU_ERROR_BAD_CRL = 54,
        EU_ERROR_NO_VALID_CRLS = 55,
        EU_ERROR_GET_TIME_STAMP = 65,
        EU_ERROR_BAD_TSP_RESPONSE = 66,
        EU_ERROR_TSP_SERVER_CERT_NOT_FOUND = 67,
        EU_ERROR_TSP_SERVER_CERT_INVALID = 68,
        EU_ERROR_GET_OCSP_STATUS = 81,
        EU_ERROR_BAD_OCSP_RESPONSE = 82,
        EU_ERROR_CERT_BAD_BY_OCSP = 83,
        EU_ERROR_OCSP_SERVER_CERT_NOT_FOUND = 84,
        EU_ERROR_OCSP_SERVER_CERT_INVALID = 85,
        EU_ERROR_LDAP_ERROR = 97
    }
}
