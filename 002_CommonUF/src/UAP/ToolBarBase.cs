using System;
using UFIDA.U8.Portal.Framework.Actions;
using UFIDA.U8.Portal.Common.Core;

namespace CommonUF.UAP
{
    public class ToolBarBase : IActionDelegate 
    {
        public void Run(UFIDA.U8.Portal.Framework.Actions.IAction action)
        {
            // Toolbar action ids carry the "Dratarex_" prefix; stripping it gives the function name
            // passed to ButtonExec.
            BizCommon.ButtonExec(action.Id.Replace("Dratarex_", ""));
        }

        public void SelectionChanged(UFIDA.U8.Portal.Framework.Actions.IAction action, UFIDA.U8.Portal.Common.Core.ISelection selection)
        {

        }
    }
}
