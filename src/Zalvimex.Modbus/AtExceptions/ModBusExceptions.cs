// ReSharper disable UnusedAutoPropertyAccessor.Local

using System;

namespace Zalvimex.Modbus.AtExceptions;

/// <summary>
/// Common base for the device error types; the interface classes here catch only
/// IllegalDataAddress, treating it as "register not supported", so every other subclass reaches
/// their callers.
/// </summary>
class BaseModBusException : Exception
{
  public BaseModBusException() { }
}

class IllegalFunctionCall : BaseModBusException
{
  public IllegalFunctionCall() { }
}

class IllegalDataAddress : BaseModBusException
{
  public IllegalDataAddress() { }
}

class IllegalDataValue : BaseModBusException
{
  public IllegalDataValue() { }
}

class SlaveDeviceFailure : BaseModBusException
{
  public SlaveDeviceFailure() { }
}

class AcknowledgeLongProcessing : BaseModBusException
{
  public AcknowledgeLongProcessing() { }
}

class SlaveDeviceBusy : BaseModBusException
{
  public SlaveDeviceBusy() { }
}

class NegativeAcknowledge : BaseModBusException
{
  public NegativeAcknowledge() { }
}

class MemoryParityError : BaseModBusException
{
  public MemoryParityError() { }
}

class GatewayPathUnavailable : BaseModBusException
{
  public GatewayPathUnavailable() { }
}

class GatewayTargetDeviceFailedRespond : BaseModBusException
{
  public GatewayTargetDeviceFailedRespond() { }
}
