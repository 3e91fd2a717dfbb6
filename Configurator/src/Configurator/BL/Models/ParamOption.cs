/*
 * Per-parameter options for IParamOption; Pnu starts as an empty string, while DefaultValue and
 * Enable start null.
 */
using Configurator.Infrastructure.Models;

namespace Configurator.BL.Models;

public class ParamOption : IParamOption {
    public string Pnu { get; set; } = "";
    public string DefaultValue { get; set; }
    public bool IsImport { get; set; }
    public bool IsIO { get; set; }
    public bool IsMnemo { get; set; }
    public IEnable Enable { get; set; }
}
