/*
 * Fetches update metadata as JSON from the URLs in the connection model and picks the value for
 * the running OS. Linux fields are used on Linux and the other fields on every other platform.
 * CheckUpdates falls back to ZeroVersion when the version JSON is empty or cannot be parsed.
 * GetHashSum logs and rethrows when the hash is empty or missing. Each call creates and disposes
 * its own HttpClient, and errors from GetStringAsync reach the caller.
 */
namespace Renrevel.ServiceUpdater.Helper
{
    using System;
    using System.Net.Http;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using Entities;
    using Newtonsoft.Json;
    using Serilog;

    public static class HttpHelper
    {
        /// <summary>
        /// Returned whenever no version can be read.
        /// </summary>
        public const string ZeroVersion = "0.0.0.0";

        public static async Task<string> CheckUpdates(HttpConnectionModel connectionModel)
        {
            using var client = new HttpClient();
            var json = await client.GetStringAsync(connectionModel.VersionPathUrl);
            return ParseOrDefault(json);
        }

        public static async Task<string> GetHashSum(HttpConnectionModel connectionModel)
        {
            using var client = new HttpClient();
            var json = await client.GetStringAsync(connectionModel.HashPathUrl);
            return ParseHashSum(json);
        }

        private static string ParseHashSum(string json)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(json))
                {
                    throw new Exception("Error read hash sum");
                }

                var updateVersions = JsonConvert.DeserializeObject<HashSumModel>(json);
                // An empty or whitespace hash for the current platform throws. The catch below
                // logs it and rethrows the exception to the caller.
                return RuntimeInformation.IsOSPlatform(OSPlatform.Linux)
                    ? !string.IsNullOrWhiteSpace(updateVersions?.LinuxHashSum)
                        ? updateVersions.LinuxHashSum
                        : throw new Exception("Error read hash sum")
                    : !string.IsNullOrWhiteSpace(updateVersions?.WindowsHashSum)
                        ? updateVersions.WindowsHashSum
                        : throw new Exception("Error read hash sum");
            }
            catch (Exception e)
            {
                Log.Error("ParseHashSum " + e.Message);
                throw;
            }
        }

        private static string ParseOrDefault(string json)
        {
            try
            {
                if (string.IsNullOrEmpty(json))
                {
                    return ZeroVersion;
                }

                var updateVersions = JsonConvert.DeserializeObject<UpdateVersionModel>(json);
                // A null model or field gives ZeroVersion instead of null, so callers always
                // receive a version string.
                return RuntimeInformation.IsOSPlatform(OSPlatform.Linux)
                    ? updateVersions?.LinuxUpdateTo ?? ZeroVersion
                    : updateVersions?.UpdateTo ?? ZeroVersion;
            }
            catch (Exception e)
            {
                Log.Error("ParseOrDefault " + e.Message);
                return ZeroVersion;
            }
        }
    }
}
