/*
 * One subscriber's request: the parameter ids to read and a callback that receives its matching
 * values and the elapsed read time in milliseconds.
 */
using Lorlelia.Bus.Drivers.Interfaces;
using System;
using System.Collections.Generic;

namespace Configurator.BL.Services.TaskManager;
internal class SubscriptionRead {
    public List<string> ReadParams { get; set; }
    public Action<IEnumerable<IParamValue>, long?> Callback { get; set; }
    public string SubName { get; internal set; }
}
