/*
 * Names where a batch came from, written to JSON as the member name.
 */
using System.Text.Json.Serialization;

namespace LogAPI.Domain.Models.Dtos
{
    [JsonConverter(typeof(JsonStringEnumConverter<LogSource>))]
    public enum LogSource
    {
        ZalvimexLW = 0,
        Embedded = 1
    }
}
