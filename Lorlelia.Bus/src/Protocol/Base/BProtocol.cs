/*
 * Shared base for serial bus protocols. It holds the checksum calculator and logger, and provides
 * a polling read that fills a buffer until a requested byte count arrives. The generic subclass
 * seals the untyped Execute: a request of the wrong type raises RequestException, and any other
 * request goes to the typed Execute that concrete protocols implement.
 */
namespace Lorlelia.Bus.Protocol.Base
{
    using System;
    using System.IO.Ports;
    using System.Threading;
    using Microsoft.Extensions.Logging;
    using Lorlelia.Bus.Protocol;
    using Lorlelia.Bus.Protocol.CRC;
    using Lorlelia.Bus.Protocol.Exceptions;
    using Lorlelia.Bus.Protocol.Models;
    using Lorlelia.Bus.TL;
    using TimeoutException = Lorlelia.Bus.Protocol.Exceptions.TimeoutException;

    abstract class BProtocol : IProtocol, IDisposable
    {
        protected const int PAUSE_AFTER_RESPONSE = 50;
        protected const int END_PACKET_TIMEOUT = 5;
        protected const int TIMEOUT = 10;

        protected ILogger _logger;
        protected ILoggerFactory _loggerFactory;
        public ILoggerFactory LoggerFactory
        {
            get => _loggerFactory;
            set
            {
                // Setting the factory also recreates the logger for the runtime type. A null
                // factory leaves _logger null, which the ?. logging calls tolerate.
                _logger = (_loggerFactory = value)?.CreateLogger(GetType());
            }
        }

        public string Name => GetType().Name;

        public abstract Response Execute(IPort port, Request request, int timeout_ms);

        protected ICRC _CRC;

        public BProtocol(ICRC crc)
        {
            _CRC = crc;
        }

        protected int ReadBytesFromPort(IPort port, byte[] target, int offset, int len, int timeout_ms)
        {
            // Every read starts with this fixed pause, before any timeout counting begins.
            Thread.Sleep(PAUSE_AFTER_RESPONSE);

            if (target.Length - offset - len < 0)
                throw new Lorlelia.Bus.Protocol.Exceptions.ProtocolException("Buffer is small");
            
            port.CheckOpen();

            var readedTimeout = 0;
            var readed = 0;

            do
            {
                var d = port.Read(target, offset + readed, len - readed);

                // The elapsed counter adds only the 10 ms sleeps, not time spent inside Read, and
                // a timeout of zero or less waits indefinitely. With 100 ms and no data, the check
                // fails on the 12th pass, when the counter reaches 110.
                if ((readedTimeout > timeout_ms) && (timeout_ms > 0)) throw new TimeoutException("Timeout");
                Thread.Sleep(TIMEOUT);
                readedTimeout += TIMEOUT;

                if (d > 0) readed += d;

            } while (readed < len);

            // Returns the requested count, because the loop exits only once that many bytes are in
            // place.
            return len;
        }

        protected Lorlelia.Bus.Protocol.Exceptions.ProtocolException LogException(string msg) => LogException(new Lorlelia.Bus.Protocol.Exceptions.ProtocolException(msg));
        /// <summary>
        /// Returns the exception so that callers can write throw LogException(...).
        /// </summary>
        protected T LogException<T>(T e) where T : Exception
        {
            _logger?.LogError(e.Message);
            return e;
        }

        public void Dispose()
        {
        }
    }

    abstract class BProtocol<TRequest, TResponce> : BProtocol where TRequest : Request where TResponce : Response
    {
        public BProtocol(ICRC crc) : base(crc) { }
        public sealed override Response Execute(IPort port, Request request, int timeout_ms)
        {
            if (request is TRequest trequest)
            {
                return Execute(port, trequest, timeout_ms);
            }
            else
            {
                throw new Lorlelia.Bus.Protocol.Exceptions.RequestException($"request is not {typeof(TRequest).Name}");
            }
        }

        public abstract TResponce Execute(IPort port, TRequest request, int timeout_ms);
    }
}
