/*
 * Base for checksum calculators whose checksum is _length bytes appended after the covered data,
 * most significant byte first. Negative lengths count back from the array end, so the overloads
 * without a length cover everything except the trailing checksum bytes.
 */
namespace Lorlelia.Bus.Protocol.CRC
{
    public abstract class BCRC : ICRC
    {
        protected byte _length;
        public abstract uint Calculate(byte[] bytes, int start, int len);
        public byte Length => _length;

        /// <summary>
        /// Resolves a negative position relative to border and returns -1 when fewer than delta
        /// bytes would remain after it. With border 10 and delta 2, -2 gives 8 and 9 gives -1.
        /// </summary>
        protected int CheckBorder(int check, int border, int delta)
        {
            if (check < 0)
            {
                check = border + check;
            }

            if (check > border - delta)
            {
                return -1;
            }

            return check;
        }

        public uint Calculate(byte[] bytes, int len) => Calculate(bytes, 0, len);
        public bool AddCRC(byte[] bytes) => AddCRC(bytes, 0, -_length);
        public bool AddCRC(byte[] bytes, int len) => AddCRC(bytes, 0, len);

        public virtual bool AddCRC(byte[] bytes, int start, int len)
        {
            len = CheckBorder(len, bytes.Length, Length);
            // Start is checked against the resolved length, so it must not exceed len.
            start = CheckBorder(start, len, 0);

            if (start < 0 || len < 0)
            {
                return false;
            }

            uint crc = Calculate(bytes, start, len);

            for(int i = 0; i < _length; i++)
            {
                // With _length 2 and crc 0x1234, bytes[len] gets 0x12 and bytes[len+1] gets 0x34.
                bytes[len + i ] = (byte)(crc >> (8*(_length-1 - i)));
            }

            return true;
        }

        public bool CheckCRC(byte[] bytes) => CheckCRC(bytes, 0, -_length);
        public bool CheckCRC(byte[] bytes, int len) => CheckCRC(bytes, 0, len);

        public virtual bool CheckCRC(byte[] bytes, int start, int len)
        {
            len = CheckBorder(len, bytes.Length, Length);
            start = CheckBorder(start, len, 0);

            if (start < 0 || len < 0)
            {
                return false;
            }

            uint readcrc = 0;

            for (int i = 0; i < _length; i++)
            {
                readcrc |= ((uint)bytes[len + i] << (8*(_length-1 - i)));
            }

            return CheckCRC(readcrc, bytes, start, len);
        }

        public bool CheckCRC(uint crc, byte[] bytes) => CheckCRC(crc, bytes, 0, -_length);
        public bool CheckCRC(uint crc, byte[] bytes, int len) => CheckCRC(crc, bytes, 0, len);

        public virtual bool CheckCRC(uint crc, byte[] bytes, int start, int len)
        {
            return crc == Calculate(bytes, start, len);
        }
    }
}
