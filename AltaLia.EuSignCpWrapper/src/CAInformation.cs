/*
 * Loads the CA settings and the verification certificate bytes from this assembly's embedded
 * resources once, the first time Instance is read, and keeps them for the rest of the process
 * behind private setters.
 */
using AltaLia.EuSignCpWrapper.Entities.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace AltaLia.EuSignCpWrapper
{
    public class CAInformation
    {
		public List<CASettings> Cas { get; private set; }
		/// <summary>
		/// Remains null when no manifest resource name contains "CACertificates".
		/// </summary>
		public byte[] VerifyCertificates { get; private set; }
        public static CAInformation Instance
        {
            get
            {
                return _instance.Value;
            }
        }

        /// <summary>
        /// Lazy's default thread-safety mode runs the private constructor at most once, even when
        /// several threads read Instance at the same time.
        /// </summary>
        private static readonly Lazy<CAInformation> _instance = new Lazy<CAInformation>(() =>
		{
			return new CAInformation();
		});

        private CAInformation()
        {
            var assembly = Assembly.GetExecutingAssembly();
            // Stays the empty string if no resource name contains "CAs", and that empty string is
            // what gets passed to the deserializer below.
            var casJsonData = string.Empty;
            foreach (var resourceName in assembly.GetManifestResourceNames())
            {
                // Contains is an ordinal, case-sensitive substring test; if several names match
                // the same test, the last one enumerated overwrites the data read earlier.
                if (resourceName.Contains("CAs"))
                {
                    using (var stream = assembly.GetManifestResourceStream(resourceName))
                    using (var reader = new System.IO.StreamReader(stream))
                    {
                       casJsonData = reader.ReadToEnd();
                    }
                }
                else if (resourceName.Contains("CACertificates"))
                {
                    using (var stream = assembly.GetManifestResourceStream(resourceName))
                    using (var memoryStream = new System.IO.MemoryStream())
                    {
                        stream.CopyTo(memoryStream);

                        VerifyCertificates = memoryStream.ToArray();
                    }
                }
            }
            Cas = JsonConvert.DeserializeObject<List<CASettings>>(casJsonData);
        }
    }
}
