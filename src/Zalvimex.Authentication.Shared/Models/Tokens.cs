/*
 * Token set passed to login handlers, where the access and refresh tokens must be set on creation
 * and the ID token defaults to empty.
 */
namespace Zalvimex.Authentication.Shared.Models;

public class Tokens
{
    public required string AccessToken { get; set; }
    public required string RefreshToken { get; set; }
    public string IdToken { get; set; } = string.Empty;
}
