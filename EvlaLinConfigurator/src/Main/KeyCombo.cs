/*
 * Watches key presses on the main window and raises AdvKeyCombo with code 0 while G, E and N are
 * all held, or code 1 while J, S and B are all held. Init must run after the window manager
 * exists: if GuiMng.Get is null, no handler is attached and the event never fires.
 */
using System;
using System.Windows.Input;

namespace EvlaLinConfigurator.Main
{
    internal class KeyCombo
    {
        internal static void Init()
        {
            if (GUI.Manager.GuiMng.Get != null)
            {
                GUI.Manager.GuiMng.Get.KeyDown += MainWindow_KeyDown;
            }
        }

        private static void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the live keyboard state is checked, not which key raised this event.
            // Auto-repeat events are skipped, so holding all three keys raises the event once
            // rather than on every repeat.
            if (!e.IsRepeat && Keyboard.IsKeyDown(Key.G) && Keyboard.IsKeyDown(Key.E) && Keyboard.IsKeyDown(Key.N))
            {
                OnAdvCombo(0);
            }
            else if (!e.IsRepeat && Keyboard.IsKeyDown(Key.J) && Keyboard.IsKeyDown(Key.S) && Keyboard.IsKeyDown(Key.B))
            {
                OnAdvCombo(1);
            }
        }

        internal static event AdvKeyComboEventHandler AdvKeyCombo;
        internal delegate void AdvKeyComboEventHandler(object sender, AdvKeyComboEventArgs e);
        public class AdvKeyComboEventArgs : EventArgs
        {
            private readonly int _Code;
            public int Code
            {
                get
                {
                    return _Code;
                }
            }

            public AdvKeyComboEventArgs(int code)
            {
                _Code = code;
            }
        }
        private static void OnAdvCombo(int code)
        {
            // Subscribers always receive a null sender and only learn which combination was
            // pressed through Code.
            AdvKeyCombo?.Invoke(null, new AdvKeyComboEventArgs(code));
        }
    }
}
