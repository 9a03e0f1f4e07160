using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using EvlaLinConfigurator.Library;
using EvlaLinConfigurator.Main.Tasks;
using EvlaLinConfigurator.UiCore.Settings.Password;
using Xunit;

namespace EvlaLinConfigurator.Tests.EvlaLinConfigurator
{
    public class AuthenticationAndFirmwareFileTests
    {
        /// <summary>
        /// Stands for the password window: answers each prompt with the next typed password (null
        /// cancels) and records the error shown.
        /// </summary>
        private class Typist : PasswordAuthenticator.IPrompt
        {
            public readonly Queue<string> Typed = new Queue<string>();
            public int Prompts, Errors;

            public void Open(string ControllerModel, string SerialNumber, Action<bool, string> Callback)
            {
                Prompts++;
                // Queue.Dequeue throws when the queue is empty, so a prompt beyond the queued
                // answers fails the test.
                string Password = Typed.Dequeue();
                // The answer comes back on another thread, as a window's would. The flag is true
                // exactly when the queued entry is null.
                Task.Run(() => Callback(Password == null, Password));
            }

            public void ShowPasswordError() { Errors++; }
            public void Close() { }
        }

        private static AuthenticationResult Authenticate(PasswordAuthenticator Authenticator, byte[] Hash, byte Attempts)
        {
            var Done = new TaskCompletionSource<AuthenticationResult>();
            Authenticator.Authenticate("EvlaLin", "1234", Hash, Attempts, Result => Done.TrySetResult(Result));
            // This keeps a callback that never comes from hanging the test run.
            Assert.True(Done.Task.Wait(60000));
            return Done.Task.Result;
        }

        [Fact]
        public void RightPasswordPassesWrongOnesRunOutCancelStops()
        {
            byte[] Hash = PasswordHash.CreateHash("secret");
            var User = new Typist();
            var Authenticator = new PasswordAuthenticator(User);

            User.Typed.Enqueue("wrong");
            User.Typed.Enqueue("secret");
            Assert.Equal(AuthenticationResult.Authenticated, Authenticate(Authenticator, Hash, 3));
            // Only the wrong entry shows an error, so there is one error across two prompts.
            Assert.Equal(1, User.Errors);
            // The next controller with the same password is not asked again.
            Assert.Equal(AuthenticationResult.Authenticated, Authenticate(Authenticator, Hash, 3));
            // Still two prompts, the same count as after the first call.
            Assert.Equal(2, User.Prompts);

            User.Typed.Enqueue("wrong");
            User.Typed.Enqueue("guess");
            // A fresh authenticator remembers no password, so both wrong guesses count. With 2
            // attempts this ends in ExceededGuesses.
            Assert.Equal(AuthenticationResult.ExceededGuesses, Authenticate(new PasswordAuthenticator(User), Hash, 2));

            User.Typed.Enqueue(null);
            Assert.Equal(AuthenticationResult.UserCanceled, Authenticate(new PasswordAuthenticator(User), Hash, 2));
        }

        [Fact]
        public void OpenDfuRefusesAFileThatIsNotDfu()
        {
            string Path = System.IO.Path.GetTempFileName();
            // 64 zero bytes stand for a file that is not DFU.
            File.WriteAllBytes(Path, new byte[64]);
            Assert.Null(DfuUtil.OpenDfu(Path));
            File.Delete(Path);
        }
    }
}
