/*
 * Reads the caller's identity from a claims principal: the user id comes from the NameIdentifier
 * claim and the username from the preferred_username claim. Each throws InvalidOperationException
 * when its claim is absent or empty.
 */
using System.Security.Claims;

namespace Zalvimex.Authentication.Shared.Helpers;

public static class UserHelpers
{
    public static string ExtractUserId(ClaimsPrincipal user)
    {
        string? userId = user.FindFirst(ClaimTypes.NameIdentifier)?.Value;

        if (string.IsNullOrEmpty(userId))
        {
            throw new InvalidOperationException("Cannot check proper access rights!");
        }

        return userId;
    }

    public static string ExtractUsername(ClaimsPrincipal user)
    {
        // The claim type is compared by exact, case-sensitive string equality, and only the first
        // matching claim is used.
        string? username = user.Claims.FirstOrDefault(c => c.Type == "preferred_username")?.Value;

        if (string.IsNullOrEmpty(username))
        {
            throw new InvalidOperationException("Cannot check proper access rights!");
        }

        return username;
    }
}
