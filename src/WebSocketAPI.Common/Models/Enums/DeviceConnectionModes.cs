/*
 * How a device is connected; sent with DeviceConnected notifications.
 */
using Tapper;

namespace WebSocketAPI.Common.Models.Enums;

[TranspilationSource]
public enum DeviceConnectionModes
{
    Zalvimex,
    Wifi
}
