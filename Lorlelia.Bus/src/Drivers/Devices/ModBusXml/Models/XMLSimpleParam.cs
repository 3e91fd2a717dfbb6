/*
 * Wraps an XML parameter description as a SimpleParam. It copies the channel's id, PNU, name and
 * writable flag, and keeps the source description.
 */
using Lorlelia.Bus.Drivers.Devices.ModBusXml.Discovery;
using Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;
using Lorlelia.Bus.Drivers.Exceptions;
using Lorlelia.Bus.Drivers.Interfaces;
using Lorlelia.Bus.Models;

namespace Lorlelia.Bus.Drivers.Devices.ModBusXml.Models
{
    internal class XMLSimpleParam : SimpleParam, IParam
    {
      
        public XMLSimpleParam(IXMLParam param)
        {
            // The converter is chosen by channel type. An unknown type throws ParamTypeException
            // with the type and id, and no parameter is created.
            TypeConverter = ECL3ParamTypeFactory.GeTypeConverter(param.Chanel.ChannelType)??
                throw new ParamTypeException("Unknown param type "+param.Chanel.ChannelType +" for parameter "+ param.Chanel.Id);
            Id = param.Chanel.Id;
            XMLParam = param;
            PNU = param.Chanel.Pnu;
            Name = param.Chanel.Name;
            IsWriteble = param.Chanel.Writable;
        }
        public IXMLParam XMLParam { get; set; } 




   
    }
}
