namespace Zalvimex.Business.Shared.Interfaces;

public interface IZalvimexBusiness
{
    /// <summary>
    /// Synchronous, unlike the other business calls, which return tasks.
    /// </summary>
    void UpdateZalvimex();
}
