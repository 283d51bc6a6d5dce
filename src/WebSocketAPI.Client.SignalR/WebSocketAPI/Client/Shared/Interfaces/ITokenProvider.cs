namespace WebSocketAPI.Client.Shared.Interfaces
{
    /// <summary>
    /// Supplies the access token sent with each hub connection.
    /// </summary>
    public interface ITokenProvider
    {
        Task<string> GetTokenAsync();
    }
}
