/*
 * Builds a plain-text diagnostic report for a crash, a hang or a user-requested support report,
 * shows it in a modal window, and can mail it with the application's log files attached.
 * ShowCrash, ShowHang or ShowReport first records the report type and its details. Each then calls
 * Show, which generates the report text before opening the dialog. The dialog binds to the trigger
 * properties here, and writing true to one of them views, sends or cancels. ViewReportButton and
 * SendReport read the stored report text, and SendReport and Cancel close the window that Show
 * stored.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Management;
using System.Net.Mail;
using ZenteVel.GUI;
using ZenteVel.Logging;
using ZenteVel.Tasks;

namespace EvlaLinConfigurator.GUI.Manager
{
    /// <summary>
    /// Serves as both the view model and the content of the report window, so the window's bindings
    /// resolve directly against these properties.
    /// </summary>
    public class ErrorReporting : ViewBase
    {

        /// <summary>
        /// Picks the title message and the mail subject prefix, and decides whether the hang time
        /// appears in the report.
        /// </summary>
        private ErrorReportType _ReportType;

        /// <summary>
        /// Set only by ShowCrash; GenerateReport adds the exception details whenever this is
        /// non-null.
        /// </summary>
        private Exception _Except;

        private string _UserComments;

        /// <summary>
        /// Copied into the report as given; it is written only for hang reports.
        /// </summary>
        private int _HangTime;

        /// <summary>
        /// The report dialog created by Show; SendReport and Cancel close it.
        /// </summary>
        private Window _Win;

        /// <summary>
        /// Defaults to true, so log files are attached unless the user clears the option.
        /// </summary>
        private bool _SendLogs = true;

        /// <summary>
        /// Filled by GenerateReport with system and exception details; SendReport appends the
        /// user's comments before mailing it.
        /// </summary>
        private string _ErrorReport;

        private Command _CmdViewLogs;

        public ErrorReporting()
        {
            _CmdViewLogs = new Command(CmdViewLogs, true);
        }

        /// <summary>
        /// Acts as a trigger: writing true opens a separate modal viewer showing the report text,
        /// and reading always yields false.
        /// </summary>
        public bool ViewReportButton
        {
            get
            {
                return false;
            }
            set
            {
                // Because ShowDialog blocks, the viewer must be closed before control returns
                // here.
                if ((value))
                {
                    new ReportViewer().Show(_ErrorReport);
                }
            }
        }

        public bool SendLogs
        {
            get
            {
                return _SendLogs;
            }
            set
            {
                if ((value != _SendLogs))
                {
                    _SendLogs = value;
                }
            }
        }

        public string UserComments
        {
            get
            {
                return _UserComments;
            }
            set
            {
                _UserComments = value;
            }
        }

        /// <summary>
        /// Setting this to true appends the user's comments, mails the report and closes the
        /// window. A failure to send is reported to the user in a message box.
        /// </summary>
        public bool SendReport
        {
            get
            {
                return false;
            }
            set
            {
                if ((value))
                {
                    try
                    {
                        // The comments are added each time a send is triggered, and they are the
                        // last section of the body.
                        _ErrorReport = (_ErrorReport + ("User Comments: \n\n"));
                        _ErrorReport = (_ErrorReport + (_UserComments));

                        SmtpClient _Send = new SmtpClient();
                        // The timeout is in milliseconds, so a send that takes longer than 15
                        // seconds fails and reaches the outer catch.
                        _Send.Timeout = 15000;

                        string _Subject;

                        if ((_ReportType == ErrorReportType.Crash))
                        {
                            _Subject = "Pririlio Crash Report - ";
                            
                        }
                        else if ((_ReportType == ErrorReportType.Hang))
                        {
                            _Subject = "Pririlio Hang Report - ";
                        }
                        else
                        {
                            _Subject = "Pririlio User Report - ";
                        }

                        // Example: a crash report gets its crash prefix followed by the current
                        // UTC time, formatted by the current culture.
                        _Subject = (_Subject + (DateTime.UtcNow.ToString()));

                        MailMessage _Message = new MailMessage("reports.sender@example.com", "reports.inbox@example.com");
                        _Message.Body = _ErrorReport;
                        _Message.BodyEncoding = Encoding.UTF8;
                        _Message.Subject = _Subject;
                        _Message.SubjectEncoding = Encoding.UTF8;

                        // Attachment problems, such as a missing logs folder, are caught here so
                        // the report is still mailed without logs.
                        try
                        {
                            if ((_SendLogs))
                            {
                                string[] _LogFiles = Directory.GetFiles(Log.LogsFolder, "*.log");

                                if (!((_LogFiles.Length == 0)))
                                {
                                    foreach (string _LogFile in _LogFiles)
                                    {
                                        // Opened with ReadWrite sharing, which lets the file be
                                        // read while the logger may still hold it open for
                                        // writing.
                                        FileStream _File = new FileStream(_LogFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);

                                        _Message.Attachments.Add(new Attachment(_File, Path.GetFileName(_LogFile), "text/plain"));
                                    }
                                }
                            }
                        }
                        catch (Exception _Ex)
                        {
                        }

                        _Send.Send(_Message);

                    }
                    catch (Exception _Ex)
                    {
                        // Any failure while building or sending the message ends up here, and the
                        // exception text is shown to the user.
                        MessageBox.Show(_Win, "The report could not be sent.\n\n" + _Ex.Message, "Pririlio Report", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    finally
                    {
                        // Runs after either a successful send or the error box, so the dialog
                        // closes in both cases.
                        _Win.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Trigger property: writing true closes the report window without sending; reading always
        /// yields false.
        /// </summary>
        public bool Cancel
        {
            get
            {
                return false;
            }
            set
            {
                if ((value))
                {
                    _Win.Close();
                }
            }
        }

        public Command CViewLogs
        {
            get
            {
                return _CmdViewLogs;
            }
        }

        /// <summary>
        /// Support reports fall through to the last branch, because only Crash and Hang have their
        /// own messages.
        /// </summary>
        public string TitleMessage
        {
            get
            {
                if ((_ReportType == ErrorReportType.Crash))
                {
                    return "EvlaLin Configuration Software has encontered a problem and needs to close.  Any data you were working on may be lost.";
                }
                else if ((_ReportType == ErrorReportType.Hang))
                {
                    return "EvlaLin Configuration Software is unresponsive.";
                }
                else
                {
                    return "User submitted report.";
                }
            }
        }

        /// <summary>
        /// Read-only modal window that shows the generated report text, styled by the
        /// ReportViewWinStyle resource.
        /// </summary>
        public class ReportViewer : ViewBase
        {

            private Window _Win;

            private string _Report;

            public string ReportText
            {
                get
                {
                    return _Report;
                }
            }

            /// <summary>
            /// Stores the text before creating the window, so the ReportText binding already has a
            /// value when ShowDialog renders it.
            /// </summary>
            internal void Show(string Report)
            {
                _Report = Report;

                _Win = new Window();

                // If the resource is missing, TryFindResource returns null and the window keeps
                // its default style.
                _Win.Style = (System.Windows.Style)Application.Current.TryFindResource("ReportViewWinStyle");
                _Win.DataContext = this;
                _Win.Content = this;

                _Win.ShowDialog();
            }
        }

        public void ShowReport()
        {
            // The Support type adds no hang time, and no exception unless an earlier ShowCrash on
            // this instance set one.
            _ReportType = ErrorReportType.Support;
            Show();
        }

        public void ShowHang(int HangTime)
        {
            _ReportType = ErrorReportType.Hang;
            _HangTime = HangTime;

            Show();
        }

        internal void ShowCrash(Exception Except)
        {
            _ReportType = ErrorReportType.Crash;
            _Except = Except;

            Show();
        }

        /// <summary>
        /// The report is generated before the window exists, so the bound controls see complete
        /// text. ShowDialog blocks until SendReport, Cancel or the user closes the window.
        /// </summary>
        private void Show()
        {
            GenerateReport();

            _Win = new Window();

            _Win.Style = (System.Windows.Style)Application.Current.TryFindResource("ErrReportWinStyle");
            _Win.DataContext = this;
            _Win.Content = this;

            _Win.ShowDialog();
        }

        /// <summary>
        /// Rebuilds the report from the start. It adds the assembly version, the operating system
        /// name and version, 64-bit flags and processor count, then the hang time and exception
        /// details when they apply.
        /// </summary>
        private void GenerateReport()
        {
            Version _Version = Assembly.GetExecutingAssembly().GetName().Version;

            _ErrorReport = "EvlaLin Version: " + _Version.ToString() + "\n\n";

            string _Os = "Unknown";

            // Queries WMI for the operating system caption. Any failure, or an empty result,
            // leaves the name as "Unknown".
            try
            {
                object _OsName = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem")
                    .Get().Cast<ManagementObject>().Select(x => x.GetPropertyValue("Caption")).FirstOrDefault();

                if (_OsName is not null)
                {
                    _Os = _OsName.ToString();
                }
            }
            catch
            {
            }

            _ErrorReport += "OS Name: " + _Os + "\n";
            try
            {
                _ErrorReport += ("OS Version: " + Environment.OSVersion?.ToString() + "\n");
            }
            catch
            {
            }

            _ErrorReport += ("Is OS 64bit?: " + (Environment.Is64BitOperatingSystem ? "True" : "False") + "\n");
            _ErrorReport += ("Is process 64bit?: " + (Environment.Is64BitProcess ? "True" : "False") + "\n");
            _ErrorReport += ("Processor Count: " + Environment.ProcessorCount + "\n\n");

            if (_ReportType == ErrorReportType.Hang)
            {
                _ErrorReport += ("Hang Time: " + _HangTime + "\n\n");
            }

            if (!(_Except is null))
            {
                _ErrorReport += ("Exception Message: \n\n");
                _ErrorReport += (_Except.Message + "\n\n\n");

                _ErrorReport += ("Inner Exception: \n\n");
                var _InnerEx = _Except.InnerException;
                // Concatenating the inner exception uses its ToString output, which includes its
                // own stack trace; a null inner exception contributes an empty string.
                _ErrorReport += (_InnerEx + "\n\n\n");

                _ErrorReport += "Stack Trace: \n\n";
                _ErrorReport += (_Except.StackTrace + "\n\n\n");

                _ErrorReport += "Target Site: \n\n";
                _ErrorReport += (_Except.TargetSite + "\n\n\n");
            }

        }

        /// <summary>
        /// Opens the logs folder through the shell; any exception from the launch is ignored.
        /// </summary>
        private void CmdViewLogs()
        {
            try
            {
                System.Diagnostics.Process.Start(Log.LogsFolder);
            }
            catch (Exception _Ex)
            {
            }
        }
    }
}
