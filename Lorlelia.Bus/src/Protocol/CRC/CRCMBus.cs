/*
 * One-byte additive checksum shared through a lazily created singleton.
 */
namespace Lorlelia.Bus.Protocol.CRC
{
    public class CRCMBus : BCRC
    {
        static ICRC _singleton;

        public CRCMBus()
        {
            _length = 1;
        }
        public static ICRC Singleton => _singleton ?? (_singleton = new CRCMBus());


        public override uint Calculate(byte[] bytes, int start, int len = -2)
        {
            int sum = 0;

            // Here len is an end index: bytes {1,2,0xFF} over 0..3 sum to 0x102, which is
            // truncated to 0x02.
            for (int i = start; i < len; i++)
            {
                sum += bytes[i];
            }

            return (byte)sum;
        }


    }
}
