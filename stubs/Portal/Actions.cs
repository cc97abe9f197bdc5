// Stand-in for the ERP portal's toolbar action types (UFIDA.U8.Portal.Framework.Actions, UFIDA.U8.Portal.Common.Core):
// the portal hands an action (by Id) to the plug-in's IActionDelegate.
namespace UFIDA.U8.Portal.Framework.Actions
{
    public interface IAction
    {
        string Id { get; }
    }

    public interface IActionDelegate
    {
        void Run(IAction action);

        void SelectionChanged(IAction action, UFIDA.U8.Portal.Common.Core.ISelection selection);
    }
}

namespace UFIDA.U8.Portal.Common.Core
{
    public interface ISelection
    {
    }
}
