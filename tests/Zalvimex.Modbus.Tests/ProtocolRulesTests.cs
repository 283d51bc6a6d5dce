/*
 * Checks how ModbusRtu retries a one-register read over a pseudo-terminal whose other end a
 * background thread answers with a scripted frame. The thread counts each request it reads and
 * builds the reply for the case. It appends the Modbus CRC low byte first, except in the bad-crc
 * case, where two zero bytes go out instead. The test opens the protocol on the pty path and
 * reads. It then stops and joins the thread before checking the exception, the result, the request
 * count and the data.
 */
using Device;
using Microsoft.Extensions.Logging.Abstractions;
using Zalvimex.Modbus.AtProtocol;
using Zalvimex.Modbus.Helpers;
using Zalvimex.Modbus.Serial;

namespace Zalvimex.Modbus.Tests;

/// <summary>Modbus RTU rules of ModbusRtu over the system serial link, against scripted replies on a pseudo-terminal.</summary>
public class ProtocolRulesTests
{
    /// <summary>Replies to a one-register read: good, bad checksum, none, or an exception code.</summary>
    [Theory]
    [InlineData("good", true, 1)]
    [InlineData("bad crc", false, 3)]
    [InlineData("silent", false, 3)]
    [InlineData("busy", false, 3)]
    [InlineData("illegal address", null, 1)]
    public void ReadRetriesUntilAGoodReplyAndStopsAtAnUnsupportedAddress(string reply, bool? expected, int expectedRequests)
    {
        using var pty = new Pty();
        var requests = 0;
        var stop = false;
        var responder = new Thread(() =>
        {
            while (!stop)
            {
                // A 50 ms read that returns nothing is not a request, so the stop flag is
                // rechecked without counting.
                if (pty.Read(50).Length == 0) continue;
                requests++;
                byte[] frame = reply switch
                {
                    "good" => [0xFF, 0x03, 0x02, 0x34, 0x12],
                    "bad crc" => [0xFF, 0x03, 0x02, 0x34, 0x12, 0x00, 0x00],
                    "busy" => [0xFF, 0x83, 0x06],
                    "illegal address" => [0xFF, 0x83, 0x02],
                    _ => []
                };
                if (frame.Length == 0) continue;
                var crc = ModbusHelpers.CalculCRC(frame);
                // Example: the good frame FF 03 02 34 12 goes out followed by its CRC's low byte,
                // then its high byte.
                pty.Write(reply == "bad crc" ? frame : [.. frame, (byte)crc, (byte)(crc >> 8)]);
            }
        });
        responder.Start();
        using var protocol = new ModbusRtu(NullLogger<ModbusRtu>.Instance, new SystemSerialLinkFactory());
        Assert.True(protocol.ConnectProtocol(pty.Path));

        bool? result = null;
        byte[] data = [];
        // Any exception from the read is recorded rather than thrown, so the thread is still
        // stopped and joined below.
        var error = Record.Exception(() => result = protocol.ReadNMots(1, 0x4000, out data));
        stop = true;
        responder.Join();

        Assert.Equal(expected == null ? "IllegalDataAddress" : null, error?.GetType().Name);
        Assert.Equal(expected, result);
        // Three requests for each failing reply means the read was tried three times. An illegal
        // address ends it after the first reply.
        Assert.Equal(expectedRequests, requests);
        // The register arrives as 34 12 and comes back in that byte order.
        if (result == true) Assert.Equal([0x34, 0x12], data);
    }
}
