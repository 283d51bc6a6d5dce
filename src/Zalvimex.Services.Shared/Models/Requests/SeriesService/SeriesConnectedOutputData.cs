/*
 * Response to a device connection report: a blacklist flag, available device updates, and
 * calibration validity. OwnedDeviceValidityDTO holds the activation, calibration and warning
 * dates, a CalibrationStatus, the days left and ownership flags.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using UpdateAPI.Domain.Models.DTOs;

namespace Zalvimex.Services.Shared.Models.Requests.SeriesService;

public class SeriesConnectedOutputData
{
    /// <summary>
    /// Nullable, so an absent value stays distinct from false.
    /// </summary>
    public bool? IsBlackListed { get; set; }
    public List<DeviceUpdateDTO> DeviceUpdates { get; set; }
    public OwnedDeviceValidityDTO DeviceValidity { get; set; }
}

public enum CalibrationStatus
{
    None,
    Ok,
    Warning,
    Urgent,
    Expired
}

public class OwnedDeviceValidityDTO
{
    public required string SerialNumber { get; set; }
    public DateTime ActivationDate { get; set; }
    public DateTime LastCalibrationDate { get; set; }
    public DateTime SoftWarningDate { get; set; }
    public DateTime UrgentWarningDate { get; set; }
    public DateTime EndOfValidityDate { get; set; }
    public int GroupId { get; set; }

    /// <summary>
    /// Status is written and read as its enum name, for example "Urgent", rather than as a number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public CalibrationStatus Status { get; set; }

    public int DaysBeforeInvalidCalibration { get; set; }
    public bool RequestMadeSinceLastMail { get; set; }
    public bool OwnedDevice { get; set; }
}
