/*
 * Shows one password prompt window for a controller and reports the result through a callback that
 * takes a cancel flag and the entered password. Open creates the window once. While that window
 * stays open, later calls only refresh the model, serial number and callback. OK reports false
 * with the password. Cancel, or the user closing the window, reports true with null.
 */
using System;
using System.Windows;

using ZenteVel.GUI;
using EvlaLinConfigurator.GUI.Manager;


namespace EvlaLinConfigurator.GUI.ViewModels
{
    public class PasswordView : ViewBase
    {
        private Window              _Window;
        private Command             _CmdOk;
        private Command             _CmdCancel;
        private Action<bool,string> _Callback;
        /// <summary>
        /// Stays true until Close runs, so any close not started by Close is reported as the user
        /// cancelling.
        /// </summary>
        private bool                _UserClosed = true;

        private string _Password;
        public string Password { get => _Password; set => _Password = value; }

        private bool _PasswordError;
        public bool  PasswordError { 
            get => _PasswordError; 
            set { 
                if (value != _PasswordError)
                {
                    _PasswordError = value;
                    NotifyPropertyChanged(nameof(PasswordError)); 
                }
            }
        }


        private string _ControllerModel;
        public string ControllerModel { get => _ControllerModel; set => _ControllerModel = value; }

        private string _ControllerSerialNumber;
        public string ControllerSerialNumber { get => _ControllerSerialNumber; set => _ControllerSerialNumber = value; }


        public Command CmdOk { get => _CmdOk; }
        public Command CmdCancel { get => _CmdCancel; }

        public PasswordView()
        {
            _CmdOk     = new Command(COk, true);
            _CmdCancel = new Command(CCancel, true);
        }

        public void Open(string ControllerModel, string SerialNumber, Action<bool, string> Callback)
        {
            // A second request while the window is open reuses it, clearing the error flag and
            // enabling both commands again.
            if (_Window != null)
            {
                // Update parameters
                Update(ControllerModel, SerialNumber, Callback);
                return;
            }

            // Prepare parameters
            _Callback = Callback;
            _ControllerModel = ControllerModel;
            _ControllerSerialNumber = SerialNumber;
            // Set back to true because an earlier Close left it false.
            _UserClosed = true;

            _Window = new Window();

            _Window.Closed += _Win_Closed;
            _Window.DataContext = this;
            _Window.Style = Application.Current.TryFindResource("PasswordWindowStyle") as Style;
            // The content is this view model itself, so the looked-up style decides how the prompt
            // is drawn.
            _Window.Content = _Window.DataContext;
            _Window.Owner   = GuiMng.GetMainWindow();
            _Window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _Window.Show();
        }

        public void Close()
        {
            // Cleared before closing, so _Win_Closed, which runs during Window.Close, skips the
            // cancel callback.
            _UserClosed = false;
            if (_Window != null)
            {
                _Window.Close();
                _Window = null;
            }
        }

        private void Update(string ControllerModel, string SerialNumber, Action<bool, string> Callback)
        {
            _Callback = Callback;
            _ControllerModel = ControllerModel;
            _ControllerSerialNumber = SerialNumber;

            PasswordError = false;

            NotifyPropertyChanged(nameof(ControllerModel));
            NotifyPropertyChanged(nameof(ControllerSerialNumber));

            _CmdOk.CanExecute = true;
            _CmdCancel.CanExecute = true;
        }

        #region Private Events
        private void _Win_Closed(object sender, EventArgs e)
        {
            if (_UserClosed)
            {
                _Window = null;
                // Reports a cancel with no password, and the window reference has already been
                // dropped, so the next Open builds a new window.
                _Callback(true, null);
            }
        }

        private void COk()
        {
            // Both commands stay disabled until a later Open reaches Update, so OK cannot send the
            // password twice in the meantime.
            _CmdOk.CanExecute = false;
            _CmdCancel.CanExecute = false;

            _Callback(false, _Password);
        }

        private void CCancel()
        {
            _Callback(true,null);
        }
        #endregion
    }
}
