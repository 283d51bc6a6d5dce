/*
 * Sets the protocol's read timeout when constructed and calls RestoreReadTimeout on Dispose, so a
 * using block scopes the longer timeout to the calls inside it even if they throw.
 */
using System;
using Zalvimex.Modbus.Shared.Interfaces.AtProtocol;

namespace Zalvimex.Modbus.AtInterfaces.Helpers;

public class OnCommandReadTimeout:IDisposable
{
  private readonly IModbusAtProtocol _protocol;

  public OnCommandReadTimeout(IModbusAtProtocol protocol, int timeOut)
  {
    _protocol = protocol;
    _protocol.SetReadTimeout(timeOut);
  }

  public void Dispose()
  {
    _protocol.RestoreReadTimeout();
  }
}
