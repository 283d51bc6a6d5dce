// Stand-in for an acquisition device, run by hand or by a run script:
//   dotnet stubs/Device/bin/Debug/net10.0/Device.dll --serial <SN> [--type <n>] [--sw <version>]
//     [--boot <version>] [--db <version,...>] [--vid <hex>] [--pid <hex>] [--jobs <files...>]
//     [--graphs <files...>] [--ports <folder>] [--state <file>]
// It opens a pseudo-terminal, announces it in the simulated-port folder ($ZALVIMEX_SIMULATED_PORTS
// unless --ports names one) and answers Modbus RTU until Ctrl+C or SIGTERM. Every change it is sent
// is printed and, with --state, written to that file as JSON. The device type follows the serial
// number's first four characters (DS01, DS02, 0512, 1012, DCRE, DCTR, DMBU); use 15 characters.
// Job names must fit 17 characters; graph names follow {job}_{yyyyMMddHHmmss}_{workflow}_{serial}.csv.
using System.Runtime.InteropServices;
using Device;

using var simulator = new Simulator(SimulatorOptions.Parse(args));
using var stop = new ManualResetEventSlim();
using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); });
using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
simulator.Start();
stop.Wait();
