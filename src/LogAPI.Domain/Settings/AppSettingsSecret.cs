/*
 * Settings holder for three string values, each empty until set, for example by configuration
 * binding.
 */
namespace LogAPI.Domain.Settings
{
    public class AppSettingsSecret
    {
        public string ServiceAccountKey { get; set; } = string.Empty;
        public string GoogleProjectID { get; set; } = string.Empty;
        public string BucketName { get; set; } = string.Empty;
    }
}
