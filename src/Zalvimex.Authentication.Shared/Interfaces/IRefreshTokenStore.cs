/*
 * Contract for keeping one refresh token, which can be loaded, saved (null allowed) or cleared.
 */
namespace Zalvimex.Authentication.Shared.Interfaces;

public interface IRefreshTokenStore
{
    string? Load();
    void Save(string? refreshToken);
    void Clear();
}
