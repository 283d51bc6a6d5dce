/*
 * Registers the Modbus layer in the dependency-injection container through an extension method on
 * IServiceCollection. SerialPortsDiscoverService is a singleton, while the other services,
 * devices, protocol and interfaces are transient, so every resolution builds a new instance.
 * IAtDeviceRecognitionService and IAtInterface each get several implementations: resolving an
 * IEnumerable yields them all in registration order, and a single resolve yields the last one. A
 * factory delegate picks a concrete device type from a serial number.
 */
using Microsoft.Extensions.DependencyInjection;
using Zalvimex.Common.Shared.Helpers;
using Zalvimex.Modbus.AtDevices;
using Zalvimex.Modbus.AtInterfaces;
using Zalvimex.Modbus.AtProtocol;
using Zalvimex.Modbus.Services;
using Zalvimex.Modbus.Shared.Interfaces;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Interfaces.AtProtocol;
using Zalvimex.Modbus.Shared.Models;
using IDevicesDiscoverService = Zalvimex.Modbus.Shared.Interfaces.IDevicesDiscoverService;

namespace Zalvimex.Modbus.Helpers;

public static class StartupHelpers
{
    /// <summary>
    /// Each call appends entries, so calling it twice would double every IEnumerable result.
    /// </summary>
    public static void RegisterModbusServices(this IServiceCollection services)
    {
        // One shared instance is kept per root provider for its whole lifetime.
        services.AddSingleton<IDevicesDiscoverService, SerialPortsDiscoverService>();

        // This is the device recognition services
        services.AddTransient<IAtDeviceRecognitionService, StandardAtDeviceRecognitionService>();
        // A single GetService call for this interface returns TrolleyAtDeviceRecognitionService,
        // because it is registered last.
        services.AddTransient<IAtDeviceRecognitionService, Bc0512AtDeviceRecognitionService>();
        services.AddTransient<IAtDeviceRecognitionService, TrolleyAtDeviceRecognitionService>();

        // Add all acquisition devices
        services.AddTransient<DefaultAtDevice>();
        // The device types are registered as themselves so that the resolver below can fetch them
        // with GetRequiredService, which throws if a type is missing.
        services.AddTransient<Ds02AtDevice>();
        services.AddTransient<Ds01AtDevice>();
        services.AddTransient<DcreAtDevice>();
        services.AddTransient<DctrAtDevice>();
        services.AddTransient<Bc512AtDevice>();
        services.AddTransient<Bc1012AtDevice>();
        services.AddTransient<DmobAtDevice>();

        // Add factory resolver to determine wich AtDevice should be used
        services.AddTransient<AtDeviceServiceResolver>(serviceProvider => new AtDeviceServiceResolver(serialNumber =>
        {
            // Based on the serial number request wich device to use
            if (DevicesHelpers.IsDSONEDevice(serialNumber)) return serviceProvider.GetRequiredService<Ds01AtDevice>();
            // The checks run from top to bottom and the first match wins, so reordering them
            // changes the result for any serial number that two checks accept.
            if (DevicesHelpers.IsDSTWODevice(serialNumber)) return serviceProvider.GetRequiredService<Ds02AtDevice>();
            if (DevicesHelpers.IsBC512Device(serialNumber)) return serviceProvider.GetRequiredService<Bc512AtDevice>();
            if (DevicesHelpers.IsBC1012Device(serialNumber)) return serviceProvider.GetRequiredService<Bc1012AtDevice>();
            if (DevicesHelpers.IsDCBSRemoteDevice(serialNumber)) return serviceProvider.GetRequiredService<DcreAtDevice>();
            if (DevicesHelpers.IsDCBSTrolleyDevice(serialNumber)) return serviceProvider.GetRequiredService<DctrAtDevice>();
            if (DevicesHelpers.IsDMOBTrolleyDevice(serialNumber)) return serviceProvider.GetRequiredService<DmobAtDevice>();
            // Fallback used when no check matches the serial number.
            return serviceProvider.GetRequiredService<DefaultAtDevice>();
        }));

        // Add IAtProtocol
        services.AddTransient<IModbusAtProtocol, ModbusRtu>();

        // Add IAtInterfaces
        services.AddTransient<IAtInterface, DatabaseAtInterface>();
        // All of these are returned together when IEnumerable<IAtInterface> is resolved.
        services.AddTransient<IAtInterface, DateAtInterface>();
        services.AddTransient<IAtInterface, ExtendedIdentificationAtInterface>();
        services.AddTransient<IAtInterface, FileSystemAtInterface>();
        services.AddTransient<IAtInterface, IdentificationAtInterface>();
        services.AddTransient<IAtInterface, JobFileManagementAtInterface>();
        services.AddTransient<IAtInterface, JobHashAtInterface>();
        services.AddTransient<IAtInterface, ZalvimexModeAtInterface>();
        services.AddTransient<IAtInterface, StandardAtInterface>();
        services.AddTransient<IAtInterface, UpdateAtInterface>();
        services.AddTransient<IAtInterface, VersionAtInterface>();
        services.AddTransient<IAtInterface, DeviceValidityAtInterface>();
        services.AddTransient<IAtInterface, UpdateAvailableAtInterface>();
        services.AddTransient<IAtInterface, GraphAtInterface>();

        // Add Standard AtInterface
        services.AddTransient<IStandardAtInterface, StandardAtInterface>();
        // This is a separate transient registration, so resolving it and IAtInterface gives
        // distinct IdentificationAtInterface instances.
        services.AddTransient<IIdentificationAtInterface, IdentificationAtInterface>();
    }
}
