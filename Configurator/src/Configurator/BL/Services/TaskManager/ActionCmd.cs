/*
 * Wraps an async delegate as a task item with an id; the repeat count and interval go to the base
 * class, and Run awaits the delegate.
 */
using System;
using System.Threading.Tasks;
using TaskManager;
using TaskManager.Interfaces;

namespace Configurator.BL.Services.TaskManager {
    internal class ActionCmd: BTaskItem, ITaskItem {
        private Func<Task> _cmd;
        public ActionCmd(string id, Func<Task> cmd, int repeat = 1, int interval = -1) : base(repeat, interval) {
            Id = id;
            _cmd = cmd;
        }

        public override async Task Run() {
            await _cmd();
        }
    }
}
