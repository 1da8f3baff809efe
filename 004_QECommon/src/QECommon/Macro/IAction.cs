/*
 * One macro step, run asynchronously against a MacroActionContext; the token can cancel it.
 */
using System.Threading;
using System.Threading.Tasks;

namespace QECommon.Macro
{
    interface IAction
    {
        Task ExecuteAsync(MacroActionContext context, CancellationToken ct);
    }
}
