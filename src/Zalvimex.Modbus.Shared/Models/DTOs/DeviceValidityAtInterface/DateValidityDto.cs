using System.Runtime.InteropServices;

namespace Zalvimex.Modbus.Shared.Models.DTOs.DeviceValidityAtInterface
{
    /// <summary>
    /// Représente la structure de stockage de la Date de validité de l'appareil avec les état d’alerte
    /// </summary>
    /// <remarks>
    /// C'est une structure d'échange avec la bibliothèque DETECT2, ne pas changer sans adapter la bibliothèque
    /// </remarks>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct DateValidityDto
    {
        /// <summary>Date de la veille temporaire (Soft Warning)</summary>
        public DateDto SoftWarningDate { get; set; }

        /// <summary>Date de l’alarme (Urgent Warning)</summary>
        public DateDto UrgentWarningDate { get; set; }

        /// <summary>Date d'expiration de la validité metrologique</summary>
        public DateDto EndOfValidityDate { get; set; }
    }
}
