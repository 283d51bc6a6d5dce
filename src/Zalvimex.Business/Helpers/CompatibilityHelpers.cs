/*
 * Chooses the compatibility message for the current thread's language from a response's
 * language-keyed messages, falling back to English and then to a fixed text, and exposes the
 * message link only when it is non-empty.
 */
using Zalvimex.Services.Shared.Models.Requests.Compatibility;

namespace Zalvimex.Business.Helpers;

public class CompatibilityHelpers
{
    public static string GetCompatibilityMessage(CompatibilityResponse response)
    {
        if (response is null)
        {
            return "";
        }

        var cultureInfo = Thread.CurrentThread.CurrentCulture;
        // Keys are compared in upper case, so a culture of fr-FR yields "FR" and matches a key of
        // "fr" or "FR".
        var twoLetterIsoCode = cultureInfo.TwoLetterISOLanguageName.ToUpper();

        var message = response.Message
            ?.FirstOrDefault(kvp => kvp.Key.ToUpper() == twoLetterIsoCode);

        // A null Message map or no matching pair leaves the key null, which sends control to the
        // English lookup.
        if (message?.Key?.ToUpper() == twoLetterIsoCode)
        {
            return message.Value.Value;
        }
        else
        {
            var messageEn = response.Message
                ?.FirstOrDefault(kvp => kvp.Key.ToUpper() == "EN");

            if (messageEn?.Key is null)
            {
                return "Cannot find proper message to render!";
            }
            else
            {
                return messageEn.Value.Value;
            }
        }
    }

    public static string? GetCompatibilityMessageLink(CompatibilityResponse response)
    {
        // Both null and empty links come back as null, so callers test a single case.
        if (response?.MessageLink is null ||
            string.IsNullOrEmpty(response.MessageLink)
            )
        {
            return null;
        }
        else
        {
            return response.MessageLink;
        }
    }
}
