namespace Zalvimex.Modbus.Shared.Models.Enums.JobFileManagement
{
    /// <summary>
    /// Members are numbered from 0 in declaration order; reordering changes any stored or sent
    /// value.
    /// </summary>
    public enum FileManagementAction
    {
        DELETE,
        CREATE,
        TO_SOB,
        TO_CCV,
        DELETE_GRAPH,
        SYNCED
    }
}
