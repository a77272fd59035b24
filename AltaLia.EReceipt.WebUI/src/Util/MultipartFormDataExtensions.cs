using AltaLia.EReceipt.SharedModels.Certificates.Create;

namespace AltaLia.EReceipt.WebUI.Util
{
    public static class MultipartFormDataExtensions
    {
        /// <summary>
        /// Form the API binds with [FromForm]: each byte-array property becomes a file part named after
        /// the property, every other property its text.
        /// </summary>
        public static MultipartFormDataContent ToMultipartFormDataContent(this CertificateCreateSendModel model)
        {
            var content = new MultipartFormDataContent();
            foreach (var property in model.GetType().GetProperties())
            {
                var value = property.GetValue(model);
                if (property.PropertyType == typeof(byte[]))
                {
                    if (value != null)
                        content.Add(new ByteArrayContent((byte[])value), property.Name, property.Name);
                }
                else if (value != null)
                    content.Add(new StringContent(value.ToString()!), property.Name);
            }
            return content;
        }
    }
}
