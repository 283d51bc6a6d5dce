/*
 * Acts as a Modbus RTU master over a serial link that the factory creates. ReadNMots, WriteNMots
 * and WriteBit each build a request frame in the shared _txBuffer, append the CRC low byte first,
 * and send it, waiting for CTS first when RTS is enabled. Each then reads the reply into
 * _rxBuffer, validates it with ModbusHelpers.CheckResponse, and retries up to _maxRetryCount
 * times. Because both buffers are reused by every call, each request overwrites the last one's
 * frame and reply. SendCommand sends a caller-built frame the same way, and every write and read
 * raises an event carrying the port name and the bytes.
 */
using Microsoft.Extensions.Logging;
using Zalvimex.Modbus.AtExceptions;
using Zalvimex.Modbus.Constants;
using Zalvimex.Modbus.Helpers;
using Zalvimex.Modbus.Shared.Helpers;
using Zalvimex.Modbus.Shared.Interfaces.AtProtocol;
using Zalvimex.Modbus.Shared.Interfaces.Serial;
using Zalvimex.Modbus.Shared.Models.Events;
using System;
using System.Linq;
using System.Timers;

namespace Zalvimex.Modbus.AtProtocol
{
    public class ModbusRtu : IModbusAtProtocol, IDisposable
    {
        #region Fields

        private readonly ILogger<ModbusRtu> _logger;
        private readonly ISerialLink _serialPort;
        /// <summary>
        /// Set only by ConnectProtocol, DisconnectProtocol and Dispose; IsConnected also checks the
        /// port itself.
        /// </summary>
        private bool _connected = false;
        /// <summary>
        /// Bounds only the wait for CTS before sending, in milliseconds; serial read timeouts are
        /// set separately through SetReadTimeout.
        /// </summary>
        private int _timeout { get; set; } = 3000;
        /// <summary>
        /// Changed by SetMaxRetryCount, EnableRTS (to 5), DisableRTS and RestoreMaxRetryCount, so
        /// whichever of these runs last decides the attempt count.
        /// </summary>
        private int _maxRetryCount = ModbusConstants.MaxRetryCount;
        /// <summary>
        /// Shared by ReadNMots, WriteNMots and WriteBit; SendCommand uses the caller's frame and
        /// its own reply array instead.
        /// </summary>
        private byte[] _txBuffer = new byte[ModbusConstants.MODBUS_BUFFER_SIZE];
        private byte[] _rxBuffer = new byte[ModbusConstants.MODBUS_BUFFER_SIZE];

        #endregion Fields

        #region Events
        public event EventHandler<ModbusRtuMessageEventArgs> OnModbusMessageSent = null;
        public event EventHandler<ModbusRtuMessageEventArgs> OnModbusMessageReceived = null;
        #endregion Events

        #region Constructor
        /// <summary>
        /// The link is created here but not opened; ConnectProtocol must succeed before any
        /// transfer.
        /// </summary>
        public ModbusRtu(ILogger<ModbusRtu> logger, ISerialLinkFactory serialLinkFactory)
        {
            _logger = logger;
            _serialPort = serialLinkFactory.Create();
        }
        #endregion Constructor

        #region Methods (PUBLIC) methods

        public void SetMaxRetryCount(int maxRetryCount)
        {
            _maxRetryCount = maxRetryCount;
        }

        public void RestoreMaxRetryCount()
        {
            _maxRetryCount = ModbusConstants.MaxRetryCount;
        }

        /// <summary>
        /// Reports the whole array with count, so listeners must look only at the first count
        /// bytes.
        /// </summary>
        public void ModbusMessageSent(byte[] txBuffer, int count)
        {
            // Get the current date and time
            OnModbusMessageSent?.Invoke(this, new ModbusRtuMessageEventArgs(GetSocketDeviceID(), DateTime.UtcNow, ModbusRtuMessageEventArgs.MessageTypes.Write, txBuffer, count));
        }

        /// <summary>
        /// count is the full expected frame length, even when the last read started part way
        /// through the frame.
        /// </summary>
        public void ModbusMessageReceived(byte[] rxBuffer, int count)
        {
            OnModbusMessageReceived?.Invoke(this, new ModbusRtuMessageEventArgs(GetSocketDeviceID(), DateTime.UtcNow, ModbusRtuMessageEventArgs.MessageTypes.Read, rxBuffer, count));
        }

        public string GetSocketDeviceID()
        {
            return _serialPort.PortName;
        }

        public bool IsConnected()
        {
            // Both must hold, so a port closed outside this class reads as disconnected even
            // though _connected is still true.
            return _connected && _serialPort.IsOpen;
        }

        /// <summary>
        /// Any exception while opening is logged and turned into false, and _connected keeps its
        /// previous value.
        /// </summary>
        public bool ConnectProtocol(string socketId)
        {
            try
            {
                _serialPort.Open(socketId);
                _connected = true;
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to open serial port com due to: " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// If Close throws, the error is only logged and _connected stays true.
        /// </summary>
        public void DisconnectProtocol()
        {
            try
            {
                _serialPort.Close();
                _connected = false;
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to close serial port com due to: " + ex.Message);
            }
        }

        public bool IsRTSEnabled()
        {
            return _serialPort.RtsEnable;
        }

        /// <summary>
        /// Enabling RTS also resets the retry count to 5, discarding any earlier SetMaxRetryCount
        /// value; DisableRTS restores the default count.
        /// </summary>
        public void EnableRTS()
        {
            _serialPort.RtsEnable = true;
            _maxRetryCount = 5;
        }

        public void DisableRTS()
        {
            _serialPort.RtsEnable = false;
            _maxRetryCount = ModbusConstants.MaxRetryCount;
        }

        /// <summary>
        /// This timeout governs each serial read inside SPRead; RestoreReadTimeout returns it to
        /// SerialPortConstants.ReadTimeout.
        /// </summary>
        public void SetReadTimeout(int msTimeout)
        {
            _serialPort.ReadTimeout = msTimeout;
            _logger.LogDebug($"Read timeout set to: {msTimeout} ms");
        }

        public void RestoreReadTimeout()
        {
            _serialPort.ReadTimeout = SerialPortConstants.ReadTimeout;
            _logger.LogDebug($"Read timeout reset to: {SerialPortConstants.ReadTimeout} ms");
        }

        #endregion Methods (PUBLIC) methods

        #region Methods (PRIVATE) methods

        /// <summary>
        /// The event fires only after Write returns, so a write that throws is never reported.
        /// </summary>
        private void SPWrite(byte[] txBuffer, int offset, int count)
        {
            _serialPort.Write(txBuffer, offset, count);
            ModbusMessageSent(txBuffer, count);
        }

        /// <summary>
        /// Read may return fewer bytes than asked, so the loop appends at alreadyRead until toRead
        /// bytes are present; any exception from Read leaves the loop and reaches the caller's
        /// retry handling. For example, SPRead(rx, 11, 5) reads bytes 5 to 10 and returns 11.
        /// </summary>
        private int SPRead(byte[] rxBuffer, int toRead, int alreadyRead = 0)
        {
            while (toRead != alreadyRead)
            {
                alreadyRead += _serialPort.Read(rxBuffer, alreadyRead, toRead - alreadyRead);
            }
            ModbusMessageReceived(rxBuffer, toRead);
            return alreadyRead;
        }

        #endregion Methods (PRIVATE) methods

        #region Methods (Protocol) methods

        /// <summary>
        /// Sends an 8-byte read request (station, function, offset high and low, count high and
        /// low, CRC) and expects 5 + 2×count bytes back: station, function, byte count, the data
        /// and a 2-byte CRC. With count 3, the reply is 11 bytes and the data are bytes 3 to 8.
        /// </summary>
        public bool ReadNMots(ushort count, ushort offset, out byte[] destBuffer)
        {
            // On failure the caller receives this empty array.
            destBuffer = new byte[0];

            var nbBytes = Convert.ToUInt16(count * 2);
            _txBuffer[0] = ModbusConstants.STATION;
            _txBuffer[1] = ModbusConstants.MODBUS_READ_N_WORDS;
            _txBuffer[2] = BytesHelpers.GetHighByte(offset);
            _txBuffer[3] = BytesHelpers.GetLowByte(offset);
            _txBuffer[4] = BytesHelpers.GetHighByte(count);
            _txBuffer[5] = BytesHelpers.GetLowByte(count);

            // The CRC covers the first 6 bytes and is stored low byte first.
            var computedCRC = ModbusHelpers.CalculCRC(_txBuffer.Take(6).ToArray());
            _txBuffer[6] = BytesHelpers.GetLowByte(computedCRC);
            _txBuffer[7] = BytesHelpers.GetHighByte(computedCRC);

            short retryIteration = 0;

            var hasSuccess = false;
            // The loop stops at the first valid reply; with a retry count of zero or less, nothing
            // is sent and false is returned.
            while (retryIteration < _maxRetryCount && !hasSuccess)
            {
                // Counted in bytes despite its name.
                int totalRetWords = 5 + nbBytes;
                try
                {
                    _logger.LogDebug("Sending buffer: " + BitConverter.ToString(_txBuffer.Take(8).ToArray()));

                    // Clearing both buffers before each attempt keeps bytes from an earlier reply
                    // from being parsed as this one.
                    _serialPort.DiscardOutBuffer();
                    _serialPort.DiscardInBuffer();

                    // When RTS is on, the frame is written only after CTS is seen; if the timer
                    // fires first, the loop ends without writing and the read below still runs.
                    if (IsRTSEnabled())
                    {
                        bool stopWatching = false;
                        // Its Elapsed handler runs on another thread, and the flag it sets is
                        // polled every 20 ms.
                        using var timer = new System.Timers.Timer(_timeout);
                        timer.Elapsed += (s, e) => { stopWatching = true; };
                        timer.Start();

                        while (!stopWatching)
                        {
                            if (_serialPort.CtsHolding)
                            {
                                SPWrite(_txBuffer, 0, 8);
                                timer.Stop();
                                break;
                            }
                            Thread.Sleep(20);
                            _logger.LogDebug("Waiting for the RTS line to go high.");
                        }
                    }
                    else
                    {
                        SPWrite(_txBuffer, 0, 8);
                    }

                    // Check if it's an exception case i.e. 5 words only
                    var alreadyRead = SPRead(_rxBuffer, ModbusConstants.TRAME_ERROR_LENGTH, 0);
                    // First only the short exception-reply length is read, so that a device error
                    // can be detected before waiting for the full reply; reading then resumes at
                    // that offset.
                    if (alreadyRead == ModbusConstants.TRAME_ERROR_LENGTH)
                    {
                        CheckExceptionCase(_rxBuffer.Take(ModbusConstants.TRAME_ERROR_LENGTH).ToArray());
                    }

                    // Normal case, finish reading the buffer
                    alreadyRead = SPRead(_rxBuffer, totalRetWords, ModbusConstants.TRAME_ERROR_LENGTH);

                    _logger.LogDebug("Response buffer: " + BitConverter.ToString(_rxBuffer.Take(totalRetWords).ToArray()));
                    // Success requires a reply that CheckResponse accepts for the expected length;
                    // a rejected reply leads to another attempt.
                    hasSuccess = ModbusHelpers.CheckResponse(alreadyRead, _rxBuffer.Take(totalRetWords).ToArray(), totalRetWords);
                    if (hasSuccess)
                    {
                        // Skips station, function and byte count, and leaves the CRC out: with
                        // count 2, bytes 3 to 6 are copied.
                        destBuffer = _rxBuffer.Skip(3).Take(nbBytes).ToArray();
                        _logger.LogDebug("Read buffer: " + BitConverter.ToString(destBuffer));
                    }
                }
                catch (IllegalDataAddress)
                {
                    // IllegalDataAddress bypasses the retries and reaches the caller; every other
                    // exception is logged and the request is tried again.
                    throw;
                }
                catch (Exception ex)
                {
                    _logger.LogWarning("Failed to read / write from device due to: " + ex.Message);
                }
                retryIteration++;
            }
            return hasSuccess;
        }


        /// <summary>
        /// Sends 9 + 2×count bytes (station, function, offset, count, byte count, data, CRC) and
        /// expects an 8-byte reply. srcBuffer must hold at least 2×count bytes, and more than 255
        /// data bytes make Convert.ToByte throw; both failures happen before the retry loop starts,
        /// so they reach the caller.
        /// </summary>
        public bool WriteNMots(ushort count, ushort offset, byte[] srcBuffer, bool hasResponse = true)
        {
            var nbBytes = Convert.ToUInt16(count * 2);
            _txBuffer[0] = ModbusConstants.STATION;
            _txBuffer[1] = ModbusConstants.MODBUS_WRITE_N_WORDS;
            _txBuffer[2] = BytesHelpers.GetHighByte(offset);
            _txBuffer[3] = BytesHelpers.GetLowByte(offset);
            _txBuffer[4] = BytesHelpers.GetHighByte(count);
            _txBuffer[5] = BytesHelpers.GetLowByte(count);
            _txBuffer[6] = Convert.ToByte(nbBytes);
            int i = 0;
            for (; i < nbBytes; ++i)
            {
                _txBuffer[7 + i] = srcBuffer[i];
            }
            var computedCRC = ModbusHelpers.CalculCRC(_txBuffer.Take(7 + nbBytes).ToArray());
            // After the copy loop, i equals nbBytes, so with count 2 the CRC goes to bytes 11 and
            // 12 of a 13-byte frame.
            _txBuffer[7 + i++] = BytesHelpers.GetLowByte(computedCRC);
            _txBuffer[7 + i] = BytesHelpers.GetHighByte(computedCRC);

            short retryIteration = 0;

            var hasSuccess = false;
            while (retryIteration < _maxRetryCount && !hasSuccess)
            {
                var totalRetWords = 8;
                try
                {
                    _logger.LogDebug("Sending buffer: " + BitConverter.ToString(_txBuffer.Take(9 + nbBytes).ToArray()));

                    _serialPort.DiscardOutBuffer();
                    _serialPort.DiscardInBuffer();
                    if (IsRTSEnabled())
                    {
                        bool stopWatching = false;
                        using var timer = new System.Timers.Timer(_timeout);
                        timer.Elapsed += (s, e) => { stopWatching = true; };
                        timer.Start();

                        while (!stopWatching)
                        {
                            if (_serialPort.CtsHolding)
                            {
                                SPWrite(_txBuffer, 0, (9 + nbBytes));
                                timer.Stop();
                                break;
                            }
                            Thread.Sleep(20);
                            _logger.LogDebug("Waiting for the RTS line to go high.");
                        }
                    }
                    else
                    {
                        SPWrite(_txBuffer, 0, (9 + nbBytes));
                    }

                    // Without a reply expected, success means only that the write did not throw.
                    if (hasResponse)
                    {
                        int alreadyRead = SPRead(_rxBuffer, totalRetWords, 0);
                        _logger.LogDebug("Response buffer: " + BitConverter.ToString(_rxBuffer.Take(totalRetWords).ToArray()));
                        hasSuccess = ModbusHelpers.CheckResponse(alreadyRead, _rxBuffer.Take(totalRetWords).ToArray(), totalRetWords);
                    }
                    else
                        hasSuccess = true;
                }
                catch (Exception ex)
                {
                    _logger.LogWarning("Failed to read / write from device due to: " + ex.Message);
                }
                retryIteration++;
            }

            return hasSuccess;
        }

        /// <summary>
        /// Sends station, function, offset, the value byte and a zero byte plus CRC, 8 bytes in
        /// all, and expects an 8-byte reply. No exception-reply check is made here, so a device
        /// error only shows as a failed response and is retried.
        /// </summary>
        public bool WriteBit(ushort offset, byte value)
        {
            _txBuffer[0] = ModbusConstants.STATION;
            _txBuffer[1] = ModbusConstants.MODBUS_WRITE_BIT;
            _txBuffer[2] = BytesHelpers.GetHighByte(offset);
            _txBuffer[3] = BytesHelpers.GetLowByte(offset);
            _txBuffer[4] = value;
            _txBuffer[5] = 0;

            var computedCRC = ModbusHelpers.CalculCRC(_txBuffer.Take(6).ToArray());
            _txBuffer[6] = BytesHelpers.GetLowByte(computedCRC);
            _txBuffer[7] = BytesHelpers.GetHighByte(computedCRC);

            short retryIteration = 0;

            var hasSuccess = false;
            while (retryIteration < _maxRetryCount && !hasSuccess)
            {
                var totalRetWords = 8;
                try
                {
                    _logger.LogDebug("Sending buffer: " + BitConverter.ToString(_txBuffer.Take(8).ToArray()));

                    _serialPort.DiscardOutBuffer();
                    _serialPort.DiscardInBuffer();
                    if (IsRTSEnabled())
                    {
                        bool stopWatching = false;
                        using var timer = new System.Timers.Timer(_timeout);
                        timer.Elapsed += (s, e) => { stopWatching = true; };
                        timer.Start();

                        while (!stopWatching)
                        {
                            if (_serialPort.CtsHolding)
                            {
                                SPWrite(_txBuffer, 0, 8);
                                timer.Stop();
                                break;
                            }
                            Thread.Sleep(20);
                            _logger.LogDebug("Waiting for the RTS line to go high.");
                        }
                    }
                    else
                    {
                        SPWrite(_txBuffer, 0, 8);
                    }

                    int alreadyRead = SPRead(_rxBuffer, totalRetWords, 0);
                    _logger.LogDebug("Response buffer: " + BitConverter.ToString(_rxBuffer.Take(totalRetWords).ToArray()));
                    hasSuccess = ModbusHelpers.CheckResponse(alreadyRead, _rxBuffer.Take(totalRetWords).ToArray(), totalRetWords);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning("Failed to read / write from device due to: " + ex.Message);
                }
                retryIteration++;
            }

            return hasSuccess;
        }

        /// <summary>
        /// Tx buffer should contain at least 8 bytes
        /// for the frame to be sent.
        /// For all other parameters, refer to the Modbus documentation.
        /// </summary>
        public bool SendCommand(byte[] txBuffer, out byte[] rxBuffer)
        {
            var hasSuccess = false;
            rxBuffer = new byte[0];

            // The caller supplies the complete frame including its CRC, which is neither checked
            // nor recomputed; only the three known function codes at index 1 are sent, and any
            // other returns false without writing.
            if (txBuffer.Length < 8)
            {
                _logger.LogWarning("Tx buffer size should be at least 8 characters length");
                return false;
            }

            byte function = txBuffer[1];

            if (ModbusConstants.MODBUS_WRITE_N_WORDS != function &&
                ModbusConstants.MODBUS_WRITE_BIT != function &&
                ModbusConstants.MODBUS_READ_N_WORDS != function)
            {
                return hasSuccess;
            }

            //
            // Should be always 8 bytes buffer ....
            //
            int totalRetWords = 8;
            // Bytes 4 and 5 hold the word count big-endian; reversing them lets BitConverter read
            // it on a little-endian host. For example, 00 0A gives 10 words, 20 bytes, and a
            // 25-byte read reply.
            ushort nbBytes = 0;

            // Special case for Read N and Write N Words
            if (ModbusConstants.MODBUS_WRITE_N_WORDS == function ||
                ModbusConstants.MODBUS_READ_N_WORDS == function)
            {
                // hack, get size
                // retrieve byte 4 & 5 because 00 03 21 31 00 05 90 B4
                var _buff = txBuffer.Skip(4).Take(2).ToArray();
                Array.Reverse(_buff, 0, _buff.Length);
                var count = BitConverter.ToUInt16(_buff, 0);

                // convert in byte
                nbBytes = Convert.ToUInt16(count * 2);

                // compute total retval: a read-N reply carries the words, a write-N reply is the
                // fixed 8-byte acknowledgement
                totalRetWords = ModbusConstants.MODBUS_READ_N_WORDS == function ? 5 + nbBytes : 8;
            }

            // The reply array is sized to the expected length before the first attempt, so on
            // failure it keeps whatever bytes the last attempt read.
            Array.Resize(ref rxBuffer, totalRetWords);

            short retryIteration = 0;

            while (retryIteration < _maxRetryCount && !hasSuccess)
            {
                try
                {
                    // A write-N frame is sent as 9 + 2×count bytes taken from bytes 4 and 5; the
                    // byte-count field at index 6 is not consulted.
                    _logger.LogDebug("Sending buffer: " + BitConverter.ToString(txBuffer.Take(ModbusConstants.MODBUS_WRITE_N_WORDS == function ? 9 + nbBytes : 8).ToArray()));

                    _serialPort.DiscardOutBuffer();
                    _serialPort.DiscardInBuffer();
                    if (IsRTSEnabled())
                    {
                        bool stopWatching = false;
                        using var timer = new System.Timers.Timer(_timeout);
                        timer.Elapsed += (s, e) => { stopWatching = true; };
                        timer.Start();

                        while (!stopWatching)
                        {
                            if (_serialPort.CtsHolding)
                            {
                                SPWrite(txBuffer, 0, (ModbusConstants.MODBUS_WRITE_N_WORDS == function ? 9 + nbBytes : 8));
                                timer.Stop();
                                break;
                            }
                            Thread.Sleep(20);
                            _logger.LogDebug("Waiting for the RTS line to go high.");
                        }
                    }
                    else
                    {
                        SPWrite(txBuffer, 0, (ModbusConstants.MODBUS_WRITE_N_WORDS == function ? 9 + nbBytes : 8));
                    }

                    int alreadyRead = SPRead(rxBuffer, totalRetWords, 0);
                    _logger.LogDebug("Response buffer: " + BitConverter.ToString(rxBuffer.Take(totalRetWords).ToArray()));
                    // No exception-reply check is made here; a short reply simply fails validation
                    // or the read, and the next attempt follows.
                    hasSuccess = ModbusHelpers.CheckResponse(alreadyRead, rxBuffer.Take(totalRetWords).ToArray(), totalRetWords);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning("Failed to read / write from device due to: " + ex.Message);
                }
                retryIteration++;
            }
            return hasSuccess;
        }
        #endregion Methods (Protocol) methods

        #region Methods (Utils) methods
        /// <summary>
        /// Looks at the byte at index 2 of _rxBuffer; when it is below 0x80 and the CRC of the
        /// short frame is valid, codes 1 to 8, 0x0A and 0x0B throw their matching exceptions and
        /// any other value throws BaseModBusException. Otherwise the method returns and the full
        /// reply is read.
        /// </summary>
        private void CheckExceptionCase(byte[] rxBuffer)
        {
            var hasValidCRC = ModbusHelpers.CheckCRC(rxBuffer);
            var functionCode = _rxBuffer.Skip(2).Take(1).FirstOrDefault();
            if (functionCode >= 0x80 || !hasValidCRC)
            {
                // Do nothing, since we do not
                // have an error code
            }
            else
            {
                switch (functionCode)
                {
                    case 0x01: throw new IllegalFunctionCall();
                    case 0x02: throw new IllegalDataAddress();
                    case 0x03: throw new IllegalDataValue();
                    case 0x04: throw new SlaveDeviceFailure();
                    case 0x05: throw new AcknowledgeLongProcessing();
                    case 0x06: throw new SlaveDeviceBusy();
                    case 0x07: throw new NegativeAcknowledge();
                    case 0x08: throw new MemoryParityError();
                    case 0x0A: throw new GatewayPathUnavailable();
                    case 0x0B: throw new GatewayTargetDeviceFailedRespond();
                    default: throw new BaseModBusException() { Source = $"Unknwon error {functionCode}" };
                }
            }
        }
        #endregion

        /// <summary>
        /// Disposes the link and clears the flag, so IsConnected reports false afterwards.
        /// </summary>
        public void Dispose()
        {
            _serialPort.Dispose();
            _connected = false;
        }
    }
}
