/*
 * Holds an integer status code together with a text message.
 */
namespace Lorlelia.Bus.Models
{
    public class DeviceFuncResault
    {
        public int Status { get; set; }
        public string Message { get; set; }
    }
}
