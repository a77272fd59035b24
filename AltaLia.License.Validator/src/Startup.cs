/*
 * Registers the license validator in a DI container. It builds a configuration from defaults, lets
 * the caller adjust it and validates it. It then registers that configuration along with the
 * license service, the caller's storage type and a typed HTTP client bound to the server URL.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using AltaLia.HardwareId;
using AltaLia.License.Validator.Enums;
using AltaLia.License.Validator.Interfaces;
using AltaLia.License.Validator.Models;
using AltaLia.License.Validator.Services;

namespace AltaLia.License.Validator
{
    // ReSharper disable once InconsistentNaming
    public static class Startup
    {
        ///<summary>
        /// Init service PROD version   .
        ///</summary>
        /// <param name="services">The services collection.</param >
        /// <param name="configure">Configure license to base.</param>
        public static void AddLicenseValidator<TLicenseStorageService>(this IServiceCollection services,
            Action<LicenseConfigurations> configure = null)
            where TLicenseStorageService : class, ILicenseStorageService
        {
            var config = GetDefaultPrroConfiguration();

	        configure?.Invoke(config);

            ValidateConfiguration(config);

			// The same configuration instance reaches LicenseService through the container and the
			// HTTP client callback through capture.
			services.AddSingleton(config);

            // As a singleton, LicenseService keeps the first storage service and HTTP client it
            // receives for the app's lifetime, even though both are registered as transient.
            services.AddSingleton<ILicenseService, LicenseService>();
            services.AddTransient<ILicenseStorageService, TLicenseStorageService>();

            services.AddHttpClient<ILicenseHttpClient, LicenseHttpClient>(client =>
                {
                    // Runs when a client is created, so a non-absolute ServerUrl that passes the
                    // blank check fails there rather than at registration.
                    client.BaseAddress = new Uri(config.ServerUrl);
                    client.Timeout = TimeSpan.FromSeconds(60);
                });
        }

        private static LicenseConfigurations GetDefaultPrroConfiguration()
        {
            // LicenseIssuedType keeps its enum default unless the callback sets it.
            return new LicenseConfigurations()
            {
                ServerUrl = "http://lm-api.licensing.example/",
                LicenseIdentifierType = LicenseIdentifierType.Default,
                DeviceType = DeviceType.All
            };
        }

		private static void ValidateConfiguration(LicenseConfigurations config)
        {
			if (string.IsNullOrWhiteSpace(config.ServerUrl))
			{
                throw new ArgumentNullException(nameof(LicenseConfigurations.ServerUrl), $"{nameof(LicenseConfigurations.ServerUrl)} must be provided");

            }
        }
    }
    
   
}
