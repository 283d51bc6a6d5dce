/*
 * Bound from a multipart form: an optional uploaded file and a Hash field.
 */
using Microsoft.AspNetCore.Http;

namespace LogAPI.Domain.Models.Dtos
{   
    public class ZalvimexLogsFormPost
    {
        public IFormFile? LogsArchiveFile { get; set; }
        public string Hash { get; set; } = string.Empty;
    }
}
