/*
 * Names three date kinds with the fixed values 0, 1 and 2.
 */
namespace Zalvimex.Modbus.Shared.Models.DTOs.DateAtInterface
{
    public enum ENUM_ITF_DATE
    {
        ITF_SYNCHRO_DATE = 0,
        ITF_LAST_UPDATE_DATE = 1,
        ITF_SUBSCRIPTION_DATE = 2
    }
}
