/*
 * Holds a device's push registration. Newtonsoft.Json serializes it under the camel-case names
 * given in the JsonProperty attributes.
 */
using Newtonsoft.Json;

namespace CaltaRo.Models;

public class DeviceInstallation
{
    [JsonProperty("installationId")]
    public string InstallationId { get; set; }

    [JsonProperty("platform")]
    public string Platform { get; set; }

    [JsonProperty("pushChannel")]
    public string PushChannel { get; set; }

    /// <summary>
    /// Starts as an empty list, so it is written as [] unless it is set to null.
    /// </summary>
    [JsonProperty("tags")]
    public List<string> Tags { get; set; } = new();
}
