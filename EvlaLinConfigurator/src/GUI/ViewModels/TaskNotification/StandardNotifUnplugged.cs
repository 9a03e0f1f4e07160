/*
 * Gives a progress notification two commands that report back through one registered callback:
 * close passes false and cancel passes true.
 */
using System;

using ZenteVel.GUI;
using ZenteVel.GUI.TaskProgress;


namespace EvlaLinConfigurator.GUI.ViewModels.TaskNotification
{
    public class StandardNotifUnplugged : ViewBase, IProgressUserPromptGui
    {
        Command _CClose;
        Command _CCancel;

        public Command CClose { get => _CClose; }
        public Command CCancel { get => _CCancel; }

        Action<bool> _CloseCallback;

        public StandardNotifUnplugged()
        {
            _CClose  = new Command(CmdClose, true);
            _CCancel = new Command(CmdCancel, true);
        }


        private void CmdClose()
        {
            if (_CloseCallback != null)
            {
                _CloseCallback(false);
            }
        }

        private void CmdCancel()
        {
            if (_CloseCallback != null)
            {
                _CloseCallback(true);
            }
        }

        /// <summary>
        /// Only one callback is kept, and a later registration replaces it. Before any
        /// registration, both commands do nothing.
        /// </summary>
        public void RegisterCloseCallback(Action<bool> Callback)
        {
            _CloseCallback = Callback;
        }
    }
}
