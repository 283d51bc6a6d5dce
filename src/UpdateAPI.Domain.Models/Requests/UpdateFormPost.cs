/*
 * Posts an update archive as a form, with its device type, key and hash. Every field is required,
 * so a post without an archive file fails validation.
 */
using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;

namespace UpdateAPI.Domain.Models.Requests
{
    public class UpdateFormPost
    {
        [Required]
        public string DeviceType { get; set; }

        [Required]
        public string Key { get; set; }

        [Required]
        public string Hash { get; set; }

        [Required]
        public IFormFile Archive { get; set; }
    }
}
