using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvlaLinConfigurator.GUI.ViewModels;
using EvlaLinConfigurator.UiCore.Settings.Password;
using ZenteVel.Logging;

namespace EvlaLinConfigurator.Main.Tasks
{
    /// <summary>
    /// Asks the user for a controller's password and checks it against the hash that the
    /// controller holds. One instance serves every device of a job: requests are handled one at
    /// a time, and a password accepted once is tried first for the next controllers, so that it
    /// is typed only once.
    /// </summary>
    public class PasswordAuthenticator
    {
        /// <summary>
        /// The window that asks for the password: PasswordView in the program.
        /// </summary>
        internal interface IPrompt
        {
            /// <summary>
            /// Shows the prompt, or updates it when it is open; Callback gets (cancelled, password).
            /// </summary>
            void Open(string ControllerModel, string SerialNumber, Action<bool, string> Callback);
            void ShowPasswordError();
            void Close();
        }

        private class Request
        {
            public string ControllerModel;
            public string SerialNumber;
            public byte[] Hash;
            public int AttemptsLeft;
            public Action<AuthenticationResult> Done;
        }

        private readonly IPrompt _Prompt;
        private readonly Queue<Request> _Requests = new Queue<Request>();
        private Request _Current;
        private string _AcceptedPassword;

        public PasswordAuthenticator() : this(new ViewPrompt())
        {
        }

        internal PasswordAuthenticator(IPrompt Prompt)
        {
            _Prompt = Prompt;
        }

        /// <summary>
        /// Checks the password of one controller. Done gets Authenticated for a right password,
        /// UserCanceled when the user cancels, and ExceededGuesses after Attempts wrong ones.
        /// </summary>
        /// <param name="StoredHash">the controller's 35-byte password hash (PasswordHash layout)</param>
        public void Authenticate(string ControllerModel, string SerialNumber, byte[] StoredHash, byte Attempts,
            Action<AuthenticationResult> Done)
        {
            _Requests.Enqueue(new Request
            {
                ControllerModel = ControllerModel,
                SerialNumber = SerialNumber,
                Hash = StoredHash,
                AttemptsLeft = Attempts,
                Done = Done
            });
            if (_Current == null)
            {
                Next();
            }
        }

        private void Next()
        {
            if (_Requests.Count == 0)
            {
                return;
            }
            _Current = _Requests.Dequeue();
            if (_AcceptedPassword == null)
            {
                _Prompt.Open(_Current.ControllerModel, _Current.SerialNumber, PasswordEntered);
                return;
            }
            Validate(_AcceptedPassword, Valid =>
            {
                if (Valid)
                {
                    Finish(AuthenticationResult.Authenticated);
                }
                else
                {
                    _Prompt.Open(_Current.ControllerModel, _Current.SerialNumber, PasswordEntered);
                }
            });
        }

        private void PasswordEntered(bool Cancelled, string Password)
        {
            if (Cancelled)
            {
                Log.Logger.LogEvent(LogEventType.Information, 0, "PasswordAuthenticator>PasswordEntered. User canceled.");
                _Prompt.Close();
                Finish(AuthenticationResult.UserCanceled);
                return;
            }
            Validate(Password, Valid =>
            {
                if (Valid)
                {
                    _AcceptedPassword = Password;
                    _Prompt.Close();
                    Finish(AuthenticationResult.Authenticated);
                }
                else if (--_Current.AttemptsLeft <= 0)
                {
                    Log.Logger.LogEvent(LogEventType.Information, 0, "PasswordAuthenticator>PasswordEntered. No attempts left.");
                    _Prompt.Close();
                    Finish(AuthenticationResult.ExceededGuesses);
                }
                else
                {
                    // Open again re-enables the buttons (and clears the error), then the error shows.
                    _Prompt.Open(_Current.ControllerModel, _Current.SerialNumber, PasswordEntered);
                    _Prompt.ShowPasswordError();
                }
            });
        }

        /// <summary>
        /// The key derivation runs on a worker; Checked runs where the worker reports back (the
        /// UI thread in the program).
        /// </summary>
        private void Validate(string Password, Action<bool> Checked)
        {
            new PasswordHash().ValidatePasswordAsnc(Password, _Current.Hash)
                .ContinueWith(Result => Checked(Result.Result), TaskContinuationOptions.ExecuteSynchronously);
        }

        private void Finish(AuthenticationResult Result)
        {
            Request Done = _Current;
            _Current = null;
            Done.Done(Result);
            if (_Current == null)
            {
                Next();
            }
        }

        private class ViewPrompt : IPrompt
        {
            private PasswordView _View;

            public void Open(string ControllerModel, string SerialNumber, Action<bool, string> Callback)
            {
                if (_View == null)
                {
                    _View = new PasswordView();
                }
                _View.Open(ControllerModel, SerialNumber, Callback);
            }

            public void ShowPasswordError()
            {
                _View.PasswordError = true;
            }

            public void Close()
            {
                if (_View != null)
                {
                    _View.Close();
                }
            }
        }
    }
}
