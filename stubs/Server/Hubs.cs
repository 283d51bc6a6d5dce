// Stand-in for the cloud's two SignalR hubs (IDevicesHub at /hubs/devices, IZalvimexHub at
// /hubs/zalvimex): the hub methods the desktop calls. A desktop joins the group of its signed-in
// user; what it reports is kept per user in <data>/hubs/<user>.json. The operator (the web
// application) sends any receiver method to a user's desktops:
//   POST /operator/devices/<IDevicesReceiver method>?user=<name>    body: JSON array of the arguments
//   POST /operator/zalvimex/<IZalvimexReceiver method>?user=<name>  e.g. OnEjectDevice [{"serialNumber":"..."}]
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;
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

public sealed class DevicesHub(HubStates states) : Hub<IDevicesReceiver>
{
    private string User => Context.User!.Identity!.Name!;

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
    }

    public async Task LeaveGroup()
    {
        await Groups.RemoveFromGroupAsync(Context.ConnectionId, User);
    }

    public Task DeviceUpdatesAvailable(DeviceDTO device, List<DeviceUpdateDTO> updates)
    {
        states.Change(User, s => Device(s, device).Updates = updates);
        return Task.CompletedTask;
    }

    public Task DeviceConnected(DeviceDTO device, DeviceConnectionModes connectionMode)
    {
        states.Change(User, s =>
        {
            var state = Device(s, device);
            state.ConnectionMode = connectionMode;
            state.Connected = DateTime.UtcNow;
        });
        return Task.CompletedTask;
    }

    public Task DeviceDisconnected(DeviceDTO device)
    {
        states.Change(User, s => s.Devices.Remove(device.SerialNumber ?? ""));
        return Task.CompletedTask;
    }

    public Task DeviceTaskStared(DeviceDTO device, DeviceTaskDTO task)
    {
        Report(device, "Started", task);
        return Task.CompletedTask;
    }

    public Task DeviceTaskProgressChanged(DeviceDTO device, DeviceTaskDTO task)
    {
        Report(device, "ProgressChanged", task);
        return Task.CompletedTask;
    }

    public Task DeviceTaskCompleted(DeviceDTO device, DeviceTaskDTO task)
    {
        Report(device, "Completed", task);
        return Task.CompletedTask;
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

public sealed class ZalvimexHub(HubStates states) : Hub<IZalvimexReceiver>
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
    }

    public async Task LeaveGroup()
    {
        await Groups.RemoveFromGroupAsync(Context.ConnectionId, User);
    }

    public Task ZalvimexUpdateAvailable(ZalvimexUpdateDTO update)
    {
        states.Change(User, s => (s.ZalvimexUpdateAvailable, s.ZalvimexUpdateReported) = (update.Version, DateTime.UtcNow));
        return Task.CompletedTask;
    }

    public Task ZalvimexNoUpdateAvailable()
    {
        states.Change(User, s => (s.ZalvimexUpdateAvailable, s.ZalvimexUpdateReported) = (null, DateTime.UtcNow));
        return Task.CompletedTask;
    }
}
