namespace Zalvimex.Business.Shared.Models
{
    public interface IBackgroundTask
    {
        /// <summary>
        /// Progress of the running task as a whole-number percent.
        /// </summary>
        int Percent { get; set; }
        string? AdditionalData { get; set; }
    }
}
