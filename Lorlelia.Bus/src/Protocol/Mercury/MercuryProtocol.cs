/*
 * Sends a Mercury request over a port and reads a reply whose length the request supplies,
 * checking its CRC before wrapping it in a MercuryResponse. Broadcast requests read no reply and
 * return null. A retrying overload repeats the exchange up to ntry times, swallowing timeout, CRC
 * and protocol errors, and returns null when every attempt fails. MercuryFunctions holds
 * per-function length rules keyed by array index.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace Lorlelia.Bus.Protocol.Mercury
{
    using Lorlelia.Bus.Helpers;
    using Lorlelia.Bus.Protocol.Base;
    using Lorlelia.Bus.Protocol.CRC;
    using Lorlelia.Bus.Protocol.Exceptions;
    using Lorlelia.Bus.Protocol.Models;
    using Lorlelia.Bus.TL;
    using Microsoft.Extensions.Logging;

    class MercuryFunctions
    {
        /// <summary>
        /// Each entry maps a byte to an expected length, and null entries or null results mean no
        /// length is defined. Entry 5 yields 14 when the byte's high nibble is 6, otherwise 18.
        /// </summary>
        public static readonly Func<byte, int?>[] FunctionLengths = new Func<byte, int?>[]{
            l => 4,
            l => 4,
            l => 4,
            null,
            null,
            l => (l & 0xf0) == 0x60 ? 14 : 18,
            null,
            null,
            l => l < f0x08.Length ? f0x08[l] : null
        };
        /// <summary>
        /// The last FunctionLengths entry reads this table only when invoked, so its later
        /// declaration does not matter; indexes past the end yield null.
        /// </summary>
        private static readonly int?[] f0x08 = new int?[]{
            10,19,7,6,
            5,5,19,9,
            5,5,9,7,
            null,19,null,
            null,null,6,9,
            null,null,null,null,
            5,5,6,5,
            5,null,19,19,
            5,5
        };
    }

    class MercuryProtocol : BProtocol
    {
        private const int BUFFSIZE = 2048;

        public MercuryProtocol() : base(CRC16_UShortTable.Singleton){}

        public override Response Execute(IPort port, Request request, int timeout_ms)
        {
            port.CheckOpen();

            // This is a direct cast, so a request that is not a MercuryRequest throws
            // InvalidCastException here.
            var mercuryRequest = (MercuryRequest)request;
            SendRequest(port, mercuryRequest, timeout_ms);

            return request.IsBroudcast ? null : ReceiveResponse(port, mercuryRequest, timeout_ms);
        }

        private void SendRequest(IPort port, MercuryRequest request, int timeout_ms)
        {
            var buffer = request.Bytes;
            try
            {
                _logger?.LogDebug("Запрос [ "+ buffer.ByteArrayToString() +" ]");
                port.Send(buffer);
                Thread.Sleep(END_PACKET_TIMEOUT);
            }
            catch (Lorlelia.Bus.TL.Exceptions.PortIOException ex)
            {
                throw new Lorlelia.Bus.Protocol.Exceptions.ProtocolException($"Could not send request [{buffer.ByteArrayToString()}] , reason: {ex.Message}");
            }
        }

        private MercuryResponse ReceiveResponse(IPort port, MercuryRequest request, int timeout_ms)
        {
            var len = request.ResponseLen;
            byte[] buffer = new byte[len];

            var read = ReadBytesFromPort(port, buffer, 0, len, timeout_ms);

            if(read != len)
            {
                throw new ProtocolException($"Read len [{read}] != function len [{len}]");
            }

            _logger?.LogDebug("Ответ [ " + buffer.ByteArrayToString(read) + " ]");

            // The checksum is taken to start two bytes before the end of the reply and to cover
            // everything before it.
            if (!_CRC.CheckCRC(buffer, read - 2)) throw LogException<CRCException>(new CRCException("Error in CRC"));

            return new MercuryResponse(buffer, read);
        }

        public MercuryResponse Execute(IPort port, MercuryRequest request, int timeout_ms, int ntry)
        {
            // An ntry of zero or less makes no attempt and returns null.
            for (int i = 0; i < ntry; i++)
            {
                try
                {
                    return Execute(port, request, timeout_ms) as MercuryResponse;
                }
                catch(Lorlelia.Bus.Protocol.Exceptions.TimeoutException){ continue; }
                catch(Lorlelia.Bus.Protocol.Exceptions.CRCException){ continue; }
                catch(Lorlelia.Bus.Protocol.Exceptions.ProtocolException){ continue; }
            }

            return null;
        }
    }
}
