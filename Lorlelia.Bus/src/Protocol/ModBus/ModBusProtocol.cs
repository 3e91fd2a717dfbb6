/*
 * Performs one Modbus exchange: it clears the port, sends the request, and reads the reply in
 * stages for non-broadcast requests. The first three bytes confirm the echoed function code. An
 * error reply then takes two more bytes, and a normal reply takes the chunk sizes that
 * ModBusFunctions.ReadLen yields. The assembled frame is CRC-checked and wrapped in a
 * ModbusResponse.
 */
namespace Lorlelia.Bus.Protocol.ModBus
{
    using System.Threading;
    using Microsoft.Extensions.Logging;
    using Lorlelia.Bus.Protocol.Base;
    using Lorlelia.Bus.Protocol.Models;
    using Lorlelia.Bus.Protocol.CRC;
    using Lorlelia.Bus.TL;
    using Lorlelia.Bus.Protocol.Exceptions;
    using Lorlelia.Bus.Helpers;

    internal class ModBusProtocol : BProtocol<ModbusRequest, ModbusResponse>
    {
        private const int BUFFSIZE = 2048;

        public ModBusProtocol() : base(CRC16_UShortTable.Singleton){}

        public override ModbusResponse Execute(IPort port, ModbusRequest request, int timeout_ms)
        {
            port.CheckOpen();
            // Runs before the send, so whatever it clears cannot include this request's reply.
            port.Clear();
            SendRequest(port, request, timeout_ms);

            return request.IsBroudcast ? null : ReceiveResponse(port, request, timeout_ms);
        }

        private void SendRequest(IPort port, ModbusRequest request, int timeout_ms)
        {
            var buffer = request.Bytes;
            try
            {
                _logger?.LogDebug("Запрос [ "+buffer.ByteArrayToString() +" ]");
                port.Send(buffer);
                Thread.Sleep(END_PACKET_TIMEOUT);
            }
            catch (Lorlelia.Bus.TL.Exceptions.PortIOException ex)
            {
                throw new Lorlelia.Bus.Protocol.Exceptions.ProtocolException($"Could not send request [{buffer?.ByteArrayToString()}] , reason: {ex.Message}");
            }

        }

        private ModbusResponse ReceiveResponse(IPort port, ModbusRequest request, int timeout_ms)
        {
            var func = request.Function;

            // An unsupported function fails before anything is read from the port.
            if (!ModBusFunctions.IsSupportedFunction(func))
            {
                throw new ProtocolException($"Not supported function {func}");
            }

            // Fixed 2048-byte buffer; ReadBytesFromPort throws ProtocolException if the chunks
            // would run past it.
            byte[] buffer = new byte[BUFFSIZE];


            int read = ReadBytesFromPort(port, buffer, 0, 3, timeout_ms);

            if (!ModBusFunctions.IsEqualFunc(func, buffer[1]))
            {
                throw new ProtocolException($"Not waited function: waited: {func}, reseve: {buffer[1]}");
            }

            if (ModBusFunctions.IsError(buffer[1]))
            {
                // An error reply is treated as five bytes in total, matching a Modbus exception
                // frame of address, function, code and two CRC bytes.
                read += ReadBytesFromPort(port, buffer, read, 2, timeout_ms);
            }
            else
            {
                // ReadLen receives the buffer filled so far, so later chunk sizes can depend on
                // bytes already received.
                foreach (var depthRead in ModBusFunctions.ReadLen(func, buffer))
                {
                    read += ReadBytesFromPort(port, buffer, read, depthRead, timeout_ms);
                }
            }

            _logger?.LogDebug("Ответ [ "+ buffer.ByteArrayToString(read) +" ]");

            if (!_CRC.CheckCRC(buffer, read - 2)) throw LogException("Error in CRC");


            return new ModbusResponse(buffer, read);
        }

    }
}
