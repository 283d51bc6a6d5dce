// Stand-in for the cloud's two SignalR hubs (IDevicesHub at /hubs/devices, IZalvimexHub at
// /hubs/zalvimex). A desktop joins the group of its signed-in user; what it reports is kept per user
// in <data>/hubs/<user>.json and relayed to the user's admin group (web clients). The operator (the
// web application) sends any receiver method to a user's desktops:
//   POST /operator/devices/<IDevicesReceiver method>?user=<name>    body: JSON array of the arguments
//   POST /operator/zalvimex/<IZalvimexReceiver method>?user=<name>  e.g. OnEjectDevice [{"serialNumber":"..."}]
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;
using WebSocketAPI.Common.Interfaces.Hubs;
using WebSocketAPI.Common.Interfaces.Receivers;
using WebSocketAPI.Common.Models.DTOs;
using WebSocketAPI.Common.Models.DTOs.Zalvimex;
using WebSocketAPI.Common.Models.Enums;

namespace Server;

/// <summary>What one user's desktop reported over the hubs.</summary>
public sealed class UserHubState
{
    public int DevicesConnections { get; set; }
    public int ZalvimexConnections { get; set; }
    public Dictionary<string, DeviceState> Devices { get; set; } = [];
    /// <summary>Every task report, in order (Name, Percent, Success and Error as sent).</summary>
    public List<TaskReport> Tasks { get; set; } = [];
    /// <summary>The program version the desktop reported as available, or null when up to date.</summary>
    public string? ZalvimexUpdateAvailable { get; set; }
    public DateTime? ZalvimexUpdateReported { get; set; }
}

public sealed class DeviceState
{
    public DeviceConnectionModes ConnectionMode { get; set; }
    public DateTime Connected { get; set; }
    public DeviceTaskDTO? Task { get; set; }
    public List<DeviceUpdateDTO> Updates { get; set; } = [];
}

public sealed record TaskReport(string? SerialNumber, string Event, DeviceTaskDTO Task, DateTime Time);

public sealed class HubStates(ServerState state)
{
    private readonly ConcurrentDictionary<string, UserHubState> _users = new();

    public void Change(string user, Action<UserHubState> change)
    {
        var userState = _users.GetOrAdd(user, _ => new UserHubState());
        lock (userState)
        {
            change(userState);
            state.Store.Write(Path.Combine("hubs", Path.GetFileName(user) + ".json"), userState);
        }
    }

    public Dictionary<string, UserHubState> Snapshot() => new(_users);
}

public static class Hubs
{
    public static string AdminGroup(string user) => "admin:" + user;

    public static void Map(WebApplication app)
    {
        app.MapHub<DevicesHub>("/hubs/devices");
        app.MapHub<ZalvimexHub>("/hubs/zalvimex");

        var defaultUser = app.Services.GetRequiredService<ServerState>().User;
        app.MapPost("/operator/devices/{method}", (string method, string? user, JsonElement arguments, IHubContext<DevicesHub, IDevicesReceiver> hub) =>
            Send(hub.Clients.Group(user ?? defaultUser), typeof(IDevicesReceiver), method, arguments));
        app.MapPost("/operator/zalvimex/{method}", (string method, string? user, JsonElement arguments, IHubContext<ZalvimexHub, IZalvimexReceiver> hub) =>
            Send(hub.Clients.Group(user ?? defaultUser), typeof(IZalvimexReceiver), method, arguments));
    }

    /// <summary>Sends a receiver method with its arguments read as the method's parameter types.</summary>
    private static async Task<IResult> Send(object clients, Type receiver, string method, JsonElement arguments)
    {
        var target = receiver.GetMethod(method) ?? typeof(IHubReceiver).GetMethod(method);
        if (target == null)
            return Results.NotFound(new { Error = $"{receiver.Name} has no method {method}" });
        var parameters = target.GetParameters();
        if (arguments.ValueKind != JsonValueKind.Array || arguments.GetArrayLength() != parameters.Length)
            return Results.BadRequest(new { Error = $"{method} takes a JSON array of {parameters.Length} arguments" });
        var values = arguments.EnumerateArray().Zip(parameters, (a, p) => a.Deserialize(p.ParameterType, JsonSerializerOptions.Web)).ToArray();
        await (Task)target.Invoke(clients, values)!;
        return Results.Json(new { Sent = method, Arguments = values });
    }
}

public sealed class DevicesHub(HubStates states) : Hub<IDevicesReceiver>, IDevicesHub
{
    private string User => Context.User!.Identity!.Name!;
    private IDevicesReceiver Admins => Clients.Group(Hubs.AdminGroup(User));

    public override Task OnConnectedAsync()
    {
        states.Change(User, s => s.DevicesConnections++);
        return base.OnConnectedAsync();
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        states.Change(User, s => s.DevicesConnections--);
        return base.OnDisconnectedAsync(exception);
    }

    public async Task JoinGroup()
    {
        await Groups.AddToGroupAsync(Context.ConnectionId, User);
        await Admins.OnJoinGroup(User);
    }

    public async Task LeaveGroup()
    {
        await Groups.RemoveFromGroupAsync(Context.ConnectionId, User);
        await Admins.OnLeaveGroup(User);
    }

    public async Task JoinGroupAdmin(string userId)
    {
        await Groups.AddToGroupAsync(Context.ConnectionId, Hubs.AdminGroup(userId));
        await Clients.Group(userId).OnJoinGroupAdmin(userId);
    }

    public async Task LeaveGroupAdmin(string userId)
    {
        await Groups.RemoveFromGroupAsync(Context.ConnectionId, Hubs.AdminGroup(userId));
        await Clients.Group(userId).OnLeaveGroupAdmin(userId);
    }

    public Task GetConnectedDevices(string userId) => Clients.Group(userId).OnGetConnectedDevices();
    public Task UpdateDevice(string userId, DeviceDTO device) => Clients.Group(userId).OnUpdateDevice(device);
    public Task SpecificUpdateDevice(string userId, DeviceDTO device, DeviceUpdateDTO update) => Clients.Group(userId).OnSpecificUpdateDevice(device, update);
    public Task ChangeSerialNumber(string userId, DeviceDTO device, string newSerialNumber) => Clients.Group(userId).OnChangeSerialNumber(device, newSerialNumber);
    public Task SendRawModbusCommand(string userId, DeviceDTO device, ModbusCommandDTO modbusCommand) => Clients.Group(userId).OnRawModbusCommandReceived(device, modbusCommand);
    public Task RestartInBootMode(string userId, DeviceDTO device, BootModeDTO bootMode) => Clients.Group(userId).OnRestartInBootMode(device, bootMode);
    public Task RestartInApplicationMode(string userId, DeviceDTO device, ApplicationModeDTO applicationMode) => Clients.Group(userId).OnRestartInApplicationMode(device, applicationMode);

    public Task DeviceUpdatesAvailable(DeviceDTO device, List<DeviceUpdateDTO> updates)
    {
        states.Change(User, s => Device(s, device).Updates = updates);
        return Admins.OnDeviceUpdatesAvailable(device, updates);
    }

    public Task DeviceConnected(DeviceDTO device, DeviceConnectionModes connectionMode)
    {
        states.Change(User, s =>
        {
            var state = Device(s, device);
            state.ConnectionMode = connectionMode;
            state.Connected = DateTime.UtcNow;
        });
        return Admins.OnDeviceConnected(User, device, connectionMode);
    }

    public Task DeviceDisconnected(DeviceDTO device)
    {
        states.Change(User, s => s.Devices.Remove(device.SerialNumber ?? ""));
        return Admins.OnDeviceDisconnected(device);
    }

    public Task DeviceTaskStared(DeviceDTO device, DeviceTaskDTO task)
    {
        Report(device, "Started", task);
        return Admins.OnDeviceTaskStarted(device, task);
    }

    public Task DeviceTaskProgressChanged(DeviceDTO device, DeviceTaskDTO task)
    {
        Report(device, "ProgressChanged", task);
        return Admins.OnDeviceTaskProgressChanged(device, task);
    }

    public Task DeviceTaskCompleted(DeviceDTO device, DeviceTaskDTO task)
    {
        Report(device, "Completed", task);
        return Admins.OnDeviceTaskCompleted(device, task);
    }

    private void Report(DeviceDTO device, string taskEvent, DeviceTaskDTO task) => states.Change(User, s =>
    {
        Device(s, device).Task = task;
        s.Tasks.Add(new TaskReport(device.SerialNumber, taskEvent, task, DateTime.UtcNow));
    });

    private static DeviceState Device(UserHubState state, DeviceDTO device)
    {
        var key = device.SerialNumber ?? "";
        if (!state.Devices.TryGetValue(key, out var deviceState))
            state.Devices[key] = deviceState = new DeviceState();
        return deviceState;
    }
}

public sealed class ZalvimexHub(HubStates states) : Hub<IZalvimexReceiver>, IZalvimexHub
{
    private string User => Context.User!.Identity!.Name!;

    public override Task OnConnectedAsync()
    {
        states.Change(User, s => s.ZalvimexConnections++);
        return base.OnConnectedAsync();
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        states.Change(User, s => s.ZalvimexConnections--);
        return base.OnDisconnectedAsync(exception);
    }

    public async Task JoinGroup()
    {
        await Groups.AddToGroupAsync(Context.ConnectionId, User);
        await Clients.Group(Hubs.AdminGroup(User)).OnJoinGroup(User);
    }

    public async Task LeaveGroup()
    {
        await Groups.RemoveFromGroupAsync(Context.ConnectionId, User);
        await Clients.Group(Hubs.AdminGroup(User)).OnLeaveGroup(User);
    }

    public async Task JoinGroupAdmin(string userId)
    {
        await Groups.AddToGroupAsync(Context.ConnectionId, Hubs.AdminGroup(userId));
        await Clients.Group(userId).OnJoinGroupAdmin(userId);
    }

    public async Task LeaveGroupAdmin(string userId)
    {
        await Groups.RemoveFromGroupAsync(Context.ConnectionId, Hubs.AdminGroup(userId));
        await Clients.Group(userId).OnLeaveGroupAdmin(userId);
    }

    public Task ZalvimexUpdateAvailable(ZalvimexUpdateDTO update)
    {
        states.Change(User, s => (s.ZalvimexUpdateAvailable, s.ZalvimexUpdateReported) = (update.Version, DateTime.UtcNow));
        return Clients.Group(Hubs.AdminGroup(User)).OnZalvimexUpdateAvailable(update);
    }

    public Task ZalvimexNoUpdateAvailable()
    {
        states.Change(User, s => (s.ZalvimexUpdateAvailable, s.ZalvimexUpdateReported) = (null, DateTime.UtcNow));
        return Clients.Group(Hubs.AdminGroup(User)).OnZalvimexNoUpdateAvailable();
    }

    public Task UpdateZalvimex(string userId) => Clients.Group(userId).OnUpdateZalvimex();
    public Task EjectDevice(string userId, DeviceDTO device) => Clients.Group(userId).OnEjectDevice(device);
}
