/*
 * Writes values into the appSettings.json beside the application binaries. The file is loaded as a
 * dynamic JSON object, and each requested key is set either at the top level or one section deep.
 * The file is rewritten only when at least one value differed.
 */
using Newtonsoft.Json;

namespace AltaLia.EReceipt.WebApi.Utils;

public static class AppSettingsUtils
{
    /// <summary>
    /// Добавляет или изменяет параметр в файле appSettings.json.
    /// </summary>
    /// <param name="keyValuePairs">Словарь параметров и значений</param>
    public static void AddOrUpdateAppSetting(Dictionary<string, object> keyValuePairs)
    {
        var appSettingsFilePath = Path.Combine(AppContext.BaseDirectory, "appSettings.json");

        // A missing file is not created; the call returns with nothing written.
        if (!File.Exists(appSettingsFilePath))
            return;

        var json = File.ReadAllText(appSettingsFilePath);
        dynamic? jsonObj = JsonConvert.DeserializeObject(json);

        var isChanged = false;
        foreach (var (parameterNameFull, value) in keyValuePairs)
        {
            // A key like "Section:Name" addresses Name inside Section. Segments after the second
            // are ignored, so "A:B:C" sets B within A.
            var paramArray = parameterNameFull.Split(":");
            var parameterName = paramArray[0];
            if (paramArray.Length > 1)
            {
                var innerParameterName = paramArray[1];
                if (jsonObj[parameterName][innerParameterName] != value)
                {
                    jsonObj[parameterName][innerParameterName] = value;
                    isChanged = true;
                }
            }
            else
            {
                if (jsonObj[parameterName] != value)
                {
                    jsonObj[parameterName] = value;
                    isChanged = true;
                }
            }
        }

        // Skipping the write when nothing changed leaves the file exactly as it was, including its
        // original formatting.
        if (isChanged)
        {
            var output = JsonConvert.SerializeObject(jsonObj, Formatting.Indented);
            File.WriteAllText(appSettingsFilePath, output);
        }
    }
}
