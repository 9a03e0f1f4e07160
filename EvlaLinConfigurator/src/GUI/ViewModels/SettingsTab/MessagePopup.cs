/*
 * Shows a message with up to three buttons and blocks the caller until one is pressed. `Show`
 * builds the view-model, has the caller's `WindowControl` display it, then `Start` pushes a nested
 * dispatcher frame. That frame keeps pumping UI messages until a button command calls `Finish`,
 * which records the result and ends the frame. `WindowControl` is then asked to remove the view
 * and the result is returned. The center button is hidden by default, and the single-button
 * overload also hides the right button.
 */
using System;
using System.Windows;
using System.Windows.Threading;

using ZenteVel.GUI;

using EvlaLinConfigurator.UiCore.ConfigMng;

namespace EvlaLinConfigurator.GUI.ViewModels.SettingsTab
{
    public class MessagePopup
    {
        /// <summary>
        /// These defaults only partly survive: the constructor always overwrites the left and right
        /// texts, while the center text and visibility flags keep these values.
        /// </summary>
        bool _LeftButtonVisibile = true;
        bool _CenterButtonVisibile;
        bool _RightButtonVisibile = true;
        string _LeftButtonText = "Yes";
        string _CenterButtonText = "Retry";
        string _RightButtonText = "No";

        Command _CLeftButton, _CCenterButton, _CRightButton, _CCancel;
        MsgUserAction _CancelButtonAction;

        string _BodyText;

        MsgUserAction _Result;

        /// <summary>
        /// There is one frame per instance, so each popup can be waited on once through `Start`.
        /// </summary>
        DispatcherFrame _Frame = new DispatcherFrame();

        public static MsgUserAction Show(string Message, string LeftButtonText, string RightButtonText, Action<MessagePopup, MsgCreateAction> WindowControl)
        {
            MessagePopup VM = new MessagePopup(Message, LeftButtonText, RightButtonText);
            WindowControl(VM, MsgCreateAction.Show);
            VM.Start();
            WindowControl(VM, MsgCreateAction.Remove);
            return VM.Result;
        }

        public static MsgUserAction Show(string Message, string LeftButtonText, Action<MessagePopup, MsgCreateAction> WindowControl)
        {
            // An empty right text is passed and the right button is then hidden, leaving only the
            // left button.
            MessagePopup VM = new MessagePopup(Message, LeftButtonText, "");
            VM._RightButtonVisibile = false;
            WindowControl(VM, MsgCreateAction.Show);
            VM.Start();
            WindowControl(VM, MsgCreateAction.Remove);
            return VM.Result;
        }

        public MessagePopup(string Message, string LeftButtonText, string RightButtonText)
        {
            _LeftButtonText = LeftButtonText;
            _RightButtonText = RightButtonText;

            _BodyText = Message;

            _CLeftButton = new Command(CmdLeftButton, true);
            _CCenterButton = new Command(CmdCenterButton, true);
            _CRightButton = new Command(CmdRightButton, true);
            _CCancel = new Command(CmdCancel, true);
        }

        void CmdLeftButton()
        {
            Finish(MsgUserAction.LeftButton);
        }

        void CmdCenterButton()
        {
            Finish(MsgUserAction.CenterButton);
        }

        void CmdRightButton()
        {
            Finish(MsgUserAction.RightButton);
        }

        void CmdCancel()
        {
            Finish(MsgUserAction.Cancel);
        }

        void Start()
        {
            // Blocks here while the dispatcher keeps processing input, so the popup's buttons stay
            // usable until `Finish` clears `Continue`.
            Dispatcher.PushFrame(_Frame);
        }

        void Finish(MsgUserAction ButtonResult)
        {
            if (ButtonResult == MsgUserAction.Cancel)
            {
                // Cancel does not report itself; it reports whatever `_CancelButtonAction` holds.
                _Result = _CancelButtonAction;
            }
            else
            {
                _Result = ButtonResult;
            }

            // Ending the frame lets `Start` return, so `Show` can remove the view and return
            // `Result`.
            _Frame.Continue = false;
        }

        public bool IsLeftButtonVisibile { get { return _LeftButtonVisibile; } }
        public bool IsCenterButtonVisibile { get { return _CenterButtonVisibile; } }
        public bool IsRightButtonVisibile { get { return _RightButtonVisibile; } }
        public string LeftButtonText { get { return _LeftButtonText; } }
        public string CenterButtonText { get { return _CenterButtonText; } }
        public string RightButtonText { get { return _RightButtonText; } }
        public Command CLeftButton { get { return _CLeftButton; } }
        public Command CCenterButton { get { return _CCenterButton; } }
        public Command CRightButton { get { return _CRightButton; } }
        public Command CCancel { get { return _CCancel; } }
        public string BodyText {  get { return _BodyText; } }
        public MsgUserAction Result { get { return _Result; } }
    }
}
