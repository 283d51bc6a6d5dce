// Stand-in for System.IO.Ports.SerialPort.GetPortNames as the net10.0 build of
// Zalvimex.Platform.Windows sees it: the port names Windows would list, here the pty paths of the
// simulated devices plugged in the simulated-port folder (see SimulatedPorts.cs).
using Windows;

namespace System.IO.Ports;

public static class SerialPort
{
    public static string[] GetPortNames() => SimulatedPorts.Read().Select(port => port.PortName).ToArray();
}
