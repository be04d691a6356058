using System.Windows.Forms;

namespace ToolboxInstaller
{
    [System.ComponentModel.RunInstaller(true)]
    public class VSToolboxInstaller : System.Configuration.Install.Installer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Install/Commit/Uninstall

        public VSToolboxInstaller()
        {
            InitializeComponent();
        }

        public override void Commit(System.Collections.IDictionary savedState)
        {
            var dte = default(EnvDTE.DTE);

            var errorMessage = string.Empty;
            var version2005 = "0";
            var version2008 = "0";
            var version2010 = "0";
            var vsVersion = "UNDEFINED";
            var vsToolboxConfigure = default(VSToolboxConfigure);
            var retry = false;

            try
            {
                base.Commit(savedState);

                // Get Params
                var tabname = Context.Parameters["ComponentTabName"];
                var dllfilename = Context.Parameters["ComponentLocation"];
                version2005 = Context.Parameters["VS2005"];
                version2008 = Context.Parameters["VS2008"];
                version2010 = Context.Parameters["VS2010"];

                string[] dllFileList = { dllfilename };
                var success = false;
                var result = DialogResult.OK;

                // add loop incase installation fails when exception occurs.
                do
                {
                    System.Threading.Thread.Sleep(5000);
                    while (System.Diagnostics.Process.GetProcessesByName("devenv").Length > 0)
                    {
                        if (MessageBox.Show(
                                "Visual Studio is running. To complete the installation please close Visual Studio and press Retry button.",
                                "Visual Studio is running",
                                MessageBoxButtons.RetryCancel,
                                MessageBoxIcon.Exclamation,
                                MessageBoxDefaultButton.Button1) == DialogResult.Cancel)
                        {
                            return;
                        }
                    }

                    try
                    {
                        if (version2005 == "1")
                        {
                            vsVersion = "2005";
                            dte =
                                (EnvDTE.DTE)System.Activator.CreateInstance(
                                    System.Type.GetTypeFromProgID("VisualStudio.DTE.8.0"), true);
                        }
                        else if (version2008 == "1")
                        {
                            vsVersion = "2008";
                            dte =
                                (EnvDTE.DTE)System.Activator.CreateInstance(
                                    System.Type.GetTypeFromProgID("VisualStudio.DTE.9.0"), true);
                        }
                        else if (version2010 == "1")
                        {
                            vsVersion = "2010";
                            dte =
                                (EnvDTE.DTE)System.Activator.CreateInstance(
                                    System.Type.GetTypeFromProgID("VisualStudio.DTE.10.0"), true);
                        }
                        success = true;
                    }
                    catch (System.MethodAccessException methodAccessException)
                    {
                        success = false;
                        errorMessage = "An error occurred while attempting to create a Visual Studio " + vsVersion +
                                       " COM object. No Permissions." + System.Environment.NewLine +
                                       "Detailed info: " + System.Environment.NewLine +
                                       "Message: " + methodAccessException.Message + System.Environment.NewLine +
                                       "Stack trace: " + methodAccessException.StackTrace + System.Environment.NewLine;
                        result = MessageBox.Show(errorMessage,
                            "Error",
                            MessageBoxButtons.RetryCancel,
                            MessageBoxIcon.Error,
                            MessageBoxDefaultButton.Button1);
                        WriteToEventLog(errorMessage);
                    }
                    catch (System.MemberAccessException memberAccessException)
                    {
                        success = false;
                        errorMessage = "An error occurred while attempting to create a Visual Studio " + vsVersion +
                                       " COM object. Cannot create an instance of an abstract class." +
                                       System.Environment.NewLine +
                                       "Detailed info: " + System.Environment.NewLine +
                                       "Message: " + memberAccessException.Message + System.Environment.NewLine +
                                       "Stack trace: " + memberAccessException.StackTrace + System.Environment.NewLine;
                        result = MessageBox.Show(errorMessage,
                            "Error",
                            MessageBoxButtons.RetryCancel,
                            MessageBoxIcon.Error,
                            MessageBoxDefaultButton.Button1);
                        WriteToEventLog(errorMessage);
                    }
                    catch (System.Runtime.InteropServices.COMException comException)
                    {
                        success = false;
                        errorMessage =
                            "An error occurred while attempting to create a Visual Studio " + vsVersion +
                            " COM object. Class identifier used to obtain the type is invalid, or the identified class is not registered." +
                            System.Environment.NewLine +
                            "Detailed info: " + System.Environment.NewLine +
                            "Message: " + comException.Message + System.Environment.NewLine +
                            "Stack trace: " + comException.StackTrace + System.Environment.NewLine;
                        result = MessageBox.Show(errorMessage,
                            "Error",
                            MessageBoxButtons.RetryCancel,
                            MessageBoxIcon.Error,
                            MessageBoxDefaultButton.Button1);
                        WriteToEventLog(errorMessage);
                    }
                    catch (System.Exception exception)
                    {
                        success = false;
                        errorMessage = "An error occurred while attempting to create a Visual Studio " + vsVersion +
                                       " COM object." + System.Environment.NewLine +
                                       "Detailed info: " + System.Environment.NewLine +
                                       "Message: " + exception.Message + System.Environment.NewLine +
                                       "Stack trace: " + exception.StackTrace + System.Environment.NewLine;
                        result = MessageBox.Show(errorMessage,
                            "Error",
                            MessageBoxButtons.RetryCancel,
                            MessageBoxIcon.Error,
                            MessageBoxDefaultButton.Button1);
                        WriteToEventLog(errorMessage);
                    }
                } while (!success && result == DialogResult.Retry);

                if (!success && result == DialogResult.Cancel)
                {
                    return;
                }

                vsToolboxConfigure = new VSToolboxConfigure();
                if (version2005 == "1")
                {
                    vsToolboxConfigure.Initialize(@"Software\Microsoft\VisualStudio\8.0\ProjectMRUList");
                }
                else if (version2008 == "1")
                {
                    vsToolboxConfigure.Initialize(@"Software\Microsoft\VisualStudio\9.0\ProjectMRUList");
                }
                else if (version2010 == "1")
                {
                    vsToolboxConfigure.Initialize(@"Software\Microsoft\VisualStudio\10.0\ProjectMRUList");
                }

                vsToolboxConfigure.InstallComponents(tabname, dllFileList, dte);
            }
            catch (System.Exception exception)
            {
                errorMessage = "An error occurred while attempting to install the component to a Visual Studio " +
                               vsVersion + " toolbox." + System.Environment.NewLine +
                               "Detailed info: " + System.Environment.NewLine +
                               "Message: " + exception.Message + System.Environment.NewLine +
                               "Stack trace: " + exception.StackTrace + System.Environment.NewLine;
                retry = System.Windows.Forms.MessageBox.Show(errorMessage,
                    "Error",
                    System.Windows.Forms.MessageBoxButtons.RetryCancel,
                    System.Windows.Forms.MessageBoxIcon.Error,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Retry;

                WriteToEventLog(errorMessage);
            }
            finally
            {
                if (dte != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(dte);
                }
                dte = null;

                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();

                if (version2005 == "1" && vsToolboxConfigure != null)
                {
                    vsToolboxConfigure.Uninitialize(@"Software\Microsoft\VisualStudio\8.0\ProjectMRUList");
                }
                else if (version2008 == "1" && vsToolboxConfigure != null)
                {
                    vsToolboxConfigure.Uninitialize(@"Software\Microsoft\VisualStudio\9.0\ProjectMRUList");
                }
                else if (version2010 == "1" && vsToolboxConfigure != null)
                {
                    vsToolboxConfigure.Uninitialize(@"Software\Microsoft\VisualStudio\10.0\ProjectMRUList");
                }
            }

            if (retry)
            {
                Commit(savedState);
            }
        }

        // Called on Uninstallation
        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            base.Uninstall(savedState);
            var settings = ToolboxInstaller.Properties.Settings.Default;

            var tabname = Context.Parameters["ComponentTabName"];
            var version2005 = Context.Parameters["VS2005"];
            var version2008 = Context.Parameters["VS2008"];
            var version2010 = Context.Parameters["VS2010"];
            var dllfilename = Context.Parameters["ComponentLocation"];

            string[] dllFileList = { dllfilename };
            var errorMessage = string.Empty;
            var vsVersion = "UNDEFINED";
            var success = false;
            var result = DialogResult.OK;
            var vsToolboxConfigure = default(VSToolboxConfigure);
            var dte = default(EnvDTE.DTE);
            var retry = false;

            // add loop incase uninstallation/installation fails when exception occurs.
            do
            {
                System.Threading.Thread.Sleep(5000);
                while (System.Diagnostics.Process.GetProcessesByName("devenv").Length > 0)
                {
                    if (MessageBox.Show(
                            "Visual Studio is running. To complete the installation please close Visual Studio and press Retry button.",
                            "Visual Studio is running",
                            MessageBoxButtons.RetryCancel,
                            MessageBoxIcon.Exclamation,
                            MessageBoxDefaultButton.Button1) == DialogResult.Cancel)
                    {
                        return;
                    }
                }

                vsToolboxConfigure = new VSToolboxConfigure();
                dte = null;
                try
                {
                    if (version2005 == "1")
                    {
                        vsVersion = "2005";
                        dte =
                            (EnvDTE.DTE)System.Activator.CreateInstance(
                                System.Type.GetTypeFromProgID("VisualStudio.DTE.8.0"), true);
                    }
                    else if (version2008 == "1")
                    {
                        vsVersion = "2008";
                        dte =
                            (EnvDTE.DTE)System.Activator.CreateInstance(
                                System.Type.GetTypeFromProgID("VisualStudio.DTE.9.0"), true);
                    }
                    else if (version2010 == "1")
                    {
                        vsVersion = "2010";
                        dte =
                            (EnvDTE.DTE)System.Activator.CreateInstance(
                                System.Type.GetTypeFromProgID("VisualStudio.DTE.10.0"), true);
                    }
                    success = true;
                }
                catch (System.MethodAccessException methodAccessException)
                {
                    success = false;
                    errorMessage = "An error occurred while attempting to create a Visual Studio " +
                                   vsVersion + " COM object. No Permissions." + System.Environment.NewLine +
                                   "Detailed info: " + System.Environment.NewLine +
                                   "Message: " + methodAccessException.Message + System.Environment.NewLine +
                                   "Stack trace: " + methodAccessException.StackTrace +
                                   System.Environment.NewLine;
                    result = MessageBox.Show(errorMessage,
                        "Error",
                        MessageBoxButtons.RetryCancel,
                        MessageBoxIcon.Error,
                        MessageBoxDefaultButton.Button1);
                    WriteToEventLog(errorMessage);
                }
                catch (System.MemberAccessException memberAccessException)
                {
                    success = false;
                    errorMessage = "An error occurred while attempting to create a Visual Studio " +
                                   vsVersion +
                                   " COM object. Cannot create an instance of an abstract class." +
                                   System.Environment.NewLine +
                                   "Detailed info: " + System.Environment.NewLine +
                                   "Message: " + memberAccessException.Message + System.Environment.NewLine +
                                   "Stack trace: " + memberAccessException.StackTrace +
                                   System.Environment.NewLine;
                    result = MessageBox.Show(errorMessage,
                        "Error",
                        MessageBoxButtons.RetryCancel,
                        MessageBoxIcon.Error,
                        MessageBoxDefaultButton.Button1);
                    WriteToEventLog(errorMessage);
                }
                catch (System.Runtime.InteropServices.COMException comException)
                {
                    success = false;
                    errorMessage = "An error occurred while attempting to create a Visual Studio " +
                                   vsVersion +
                                   " COM object. Class identifier used to obtain the type is invalid, or the identified class is not registered." +
                                   System.Environment.NewLine +
                                   "Detailed info: " + System.Environment.NewLine +
                                   "Message: " + comException.Message + System.Environment.NewLine +
                                   "Stack trace: " + comException.StackTrace + System.Environment.NewLine;
                    result = MessageBox.Show(errorMessage,
                        "Error",
                        MessageBoxButtons.RetryCancel,
                        MessageBoxIcon.Error,
                        MessageBoxDefaultButton.Button1);
                    WriteToEventLog(errorMessage);
                }
                catch (System.Exception exception)
                {
                    success = false;
                    errorMessage = "An error occurred while attempting to create a Visual Studio " +
                                   vsVersion + " COM object." + System.Environment.NewLine +
                                   "Detailed info: " + System.Environment.NewLine +
                                   "Message: " + exception.Message + System.Environment.NewLine +
                                   "Stack trace: " + exception.StackTrace + System.Environment.NewLine;
                    result = MessageBox.Show(errorMessage,
                        "Error",
                        MessageBoxButtons.RetryCancel,
                        MessageBoxIcon.Error,
                        MessageBoxDefaultButton.Button1);
                    WriteToEventLog(errorMessage);
                }
            } while (!success && result == DialogResult.Retry);

            if (!success && result == DialogResult.Cancel)
            {
                return;
            }
            try
            {
                if (version2005 == "1" && vsToolboxConfigure != null)
                {
                    vsToolboxConfigure.Initialize(@"Software\Microsoft\VisualStudio\8.0\ProjectMRUList");
                }
                else if (version2008 == "1" && vsToolboxConfigure != null)
                {
                    vsToolboxConfigure.Initialize(@"Software\Microsoft\VisualStudio\9.0\ProjectMRUList");
                }
                else if (version2010 == "1" && vsToolboxConfigure != null)
                {
                    vsToolboxConfigure.Initialize(@"Software\Microsoft\VisualStudio\10.0\ProjectMRUList");
                }

                vsToolboxConfigure.UninstallComponents(tabname, dllFileList, dte);
            }
            catch (System.Exception exception)
            {
                errorMessage = "An error occurred while attempting to uninstall the component to a Visual Studio " +
                               vsVersion + " toolbox." + System.Environment.NewLine +
                               "Detailed info: " + System.Environment.NewLine +
                               "Message: " + exception.Message + System.Environment.NewLine +
                               "Stack trace: " + exception.StackTrace + System.Environment.NewLine;
                retry = MessageBox.Show(errorMessage,
                    "Error",
                    MessageBoxButtons.RetryCancel,
                    MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1) == DialogResult.Retry;
                WriteToEventLog(errorMessage);
            }
            finally
            {
                if (dte != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(dte);
                }
                dte = null;

                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();

                if (version2005 == "1" && vsToolboxConfigure != null)
                {
                    vsToolboxConfigure.Uninitialize(@"Software\Microsoft\VisualStudio\8.0\ProjectMRUList");
                }
                else if (version2008 == "1" && vsToolboxConfigure != null)
                {
                    vsToolboxConfigure.Uninitialize(@"Software\Microsoft\VisualStudio\9.0\ProjectMRUList");
                }
                else if (version2010 == "1" && vsToolboxConfigure != null)
                {
                    vsToolboxConfigure.Uninitialize(@"Software\Microsoft\VisualStudio\10.0\ProjectMRUList");
                }
            }

            if (retry)
            {
                Uninstall(savedState);
            }
        }

        #endregion

        #region Log

        private void WriteToEventLog(string message)
        {
            System.Diagnostics.EventLog.WriteEntry("VSToolboxInstaller", message, System.Diagnostics.EventLogEntryType.Error);
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

        }

        #endregion
    }
}
