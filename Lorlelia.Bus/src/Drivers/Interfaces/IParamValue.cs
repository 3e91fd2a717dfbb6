/*
 * A parameter's value held as text and tied to its parameter by id.
 */
namespace Lorlelia.Bus.Drivers.Interfaces;

public interface IParamValue
{
    string Id { get; set; }
    string Value { get; set; }
}
