namespace EvlaLinConfigurator.GUI.ViewModels.Common
{
    /// <summary>
    /// Asks the user for one existing file, over the active window.
    /// </summary>
    public class OpenFileDialog
    {
        private string _DefaultExt;
        private string _Filter;

        /// <param name="DefaultExt">extension added to a name typed without one</param>
        /// <param name="Filter">file type filter, "Description|*.ext|..."</param>
        public OpenFileDialog(string DefaultExt, string Filter)
        {
            _DefaultExt = DefaultExt;
            _Filter = Filter;
        }

        /// <summary>
        /// Shows the dialog; the chosen path, or null when the user cancels.
        /// </summary>
        public string Open()
        {
            Microsoft.Win32.OpenFileDialog Dialog = new Microsoft.Win32.OpenFileDialog();
            Dialog.DefaultExt = _DefaultExt;
            Dialog.Filter = _Filter;
            Dialog.CheckFileExists = true;
            Dialog.Multiselect = false;
            if (Dialog.ShowDialog() == true)
            {
                return Dialog.FileName;
            }
            return null;
        }
    }
}
