namespace Zalvimex.Modbus.Shared.Models.Enums.JobFileManagement
{
    /// <summary>
    /// Members are numbered 0 to 3 in declaration order; reordering changes any stored or sent
    /// value.
    /// </summary>
    public enum FileManagementAction
    {
        DELETE,
        CREATE,
        TO_SOB,
        TO_CCV
    }
}
