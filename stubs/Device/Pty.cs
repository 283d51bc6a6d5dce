// Stand-in device's pseudo-terminal (libc posix_openpt/grantpt/unlockpt/ptsname): the master side
// is the device's end of the serial line, the slave path is the port the program opens.
using System.Runtime.InteropServices;

namespace Device;

public sealed class Pty : IDisposable
{
    private const int O_RDWR = 2, O_NOCTTY = 0x100;
    private const short POLLIN = 1;

    [StructLayout(LayoutKind.Sequential)]
    private struct PollFd { public int Fd; public short Events; public short Revents; }

    [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
    [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
    [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
    [DllImport("libc")] private static extern IntPtr ptsname(int fd);
    [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
    [DllImport("libc")] private static extern int close(int fd);
    [DllImport("libc", SetLastError = true)] private static extern nint read(int fd, byte[] buffer, nint count);
    [DllImport("libc", SetLastError = true)] private static extern nint write(int fd, byte[] buffer, nint count);
    [DllImport("libc", SetLastError = true)] private static extern int poll(ref PollFd fds, nuint count, int timeoutMs);
    [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
    [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
    [DllImport("libc")] private static extern int tcsetattr(int fd, int when, byte[] termios);
    [DllImport("libc")] private static extern int cfsetspeed(byte[] termios, uint speed);
    private const uint B38400 = 15;

    private readonly int _master;
    private readonly int _slaveKeeper;

    public string Path { get; }

    public Pty()
    {
        _master = posix_openpt(O_RDWR | O_NOCTTY);
        if (_master < 0 || grantpt(_master) != 0 || unlockpt(_master) != 0)
            throw new IOException($"Cannot open a pseudo-terminal (errno {Marshal.GetLastWin32Error()})");
        Path = Marshal.PtrToStringAnsi(ptsname(_master))!;
        // Raw line, and a slave end kept open so the master reads nothing but what the program sends.
        var termios = new byte[256];
        tcgetattr(_master, termios);
        cfmakeraw(termios);
        tcsetattr(_master, 0, termios);
        _slaveKeeper = open(Path, O_RDWR | O_NOCTTY);
    }

    /// <summary>Waits up to timeoutMs for bytes; returns what arrived (empty when none).</summary>
    public byte[] Read(int timeoutMs)
    {
        var pollFd = new PollFd { Fd = _master, Events = POLLIN };
        if (poll(ref pollFd, 1, timeoutMs) <= 0)
        {
            ResetSpeed();
            return [];
        }
        var buffer = new byte[512];
        var count = read(_master, buffer, buffer.Length);
        return count > 0 ? buffer[..(int)count] : [];
    }

    /// <summary>
    /// A pseudo-terminal keeps no parity, so System.IO.Ports, which refuses to open a port whose line
    /// its settings leave unchanged, could open it only once: while idle the line gets its default
    /// speed back, so each open changes it again.
    /// </summary>
    private void ResetSpeed()
    {
        var termios = new byte[256];
        if (tcgetattr(_slaveKeeper, termios) != 0) return;
        cfsetspeed(termios, B38400);
        tcsetattr(_slaveKeeper, 0, termios);
    }

    public void Write(byte[] data) => write(_master, data, data.Length);

    public void Dispose()
    {
        close(_slaveKeeper);
        close(_master);
    }
}
