namespace ToolboxInstaller
{
    /// <summary>
    /// Puts components into a Visual Studio Toolbox tab and takes them out again.
    /// </summary>
    public class VSToolboxConfigure
    {
        /// <summary>
        /// The values of the recently opened projects' registry key, as Initialize found them.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, object> projectMruValues =
            new System.Collections.Generic.Dictionary<string, object>();

        /// <summary>
        /// Remembers the values of a registry key under HKEY_CURRENT_USER.
        /// </summary>
        /// <param name="registryKey">Visual Studio's list of recently opened projects.</param>
        public void Initialize(string registryKey)
        {
            projectMruValues.Clear();
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryKey))
            {
                if (key == null)
                {
                    return;
                }

                foreach (var name in key.GetValueNames())
                {
                    projectMruValues[name] = key.GetValue(name);
                }
            }
        }

        /// <summary>
        /// Puts the registry key back as Initialize found it, so the temporary project stays out of the user's list.
        /// </summary>
        /// <param name="registryKey">Visual Studio's list of recently opened projects.</param>
        public void Uninitialize(string registryKey)
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryKey, true))
            {
                if (key == null)
                {
                    return;
                }

                foreach (var name in key.GetValueNames())
                {
                    if (!projectMruValues.ContainsKey(name))
                    {
                        key.DeleteValue(name);
                    }
                }

                foreach (var value in projectMruValues)
                {
                    key.SetValue(value.Key, value.Value);
                }
            }
        }

        /// <summary>
        /// Adds the components of each DLL to the Toolbox tab, which is added where it is missing.
        /// </summary>
        public void InstallComponents(string tabName, string[] dllFileList, EnvDTE.DTE dte)
        {
            InTemporaryProject(dte, toolBox =>
            {
                var tab = FindTab(toolBox, tabName) ?? toolBox.ToolBoxTabs.Add(tabName);
                tab.Activate();
                foreach (var dllFile in dllFileList)
                {
                    tab.ToolBoxItems.Add(System.IO.Path.GetFileNameWithoutExtension(dllFile), dllFile,
                        EnvDTE.vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
                }
            });
        }

        /// <summary>
        /// Deletes the Toolbox tab with its components, where there is one.
        /// </summary>
        public void UninstallComponents(string tabName, string[] dllFileList, EnvDTE.DTE dte)
        {
            InTemporaryProject(dte, toolBox =>
            {
                var tab = FindTab(toolBox, tabName);
                if (tab != null)
                {
                    tab.Delete();
                }
            });
        }

        /// <summary>
        /// Opens a Windows Forms project in a temporary folder with its form's designer, as Visual Studio
        /// lists .NET components in its Toolbox only while a designer is open, and works on the Toolbox.
        /// Then closes the project without saving and deletes the folder.
        /// </summary>
        private static void InTemporaryProject(EnvDTE.DTE dte, System.Action<EnvDTE.ToolBox> work)
        {
            var projectFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N"));
            try
            {
                var template = ((EnvDTE80.Solution2)dte.Solution).GetProjectTemplate("WindowsApplication.zip", "CSharp");
                dte.Solution.AddFromTemplate(template, projectFolder, "ToolboxInstallerProject", true);
                dte.Solution.Item(1).ProjectItems.Item("Form1.cs").Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
                work((EnvDTE.ToolBox)dte.Windows.Item(EnvDTE.Constants.vsWindowKindToolbox).Object);
            }
            finally
            {
                dte.Solution.Close(false);
                if (System.IO.Directory.Exists(projectFolder))
                {
                    System.IO.Directory.Delete(projectFolder, true);
                }
            }
        }

        /// <returns>The Toolbox tab named tabName, or null.</returns>
        private static EnvDTE.ToolBoxTab FindTab(EnvDTE.ToolBox toolBox, string tabName)
        {
            foreach (EnvDTE.ToolBoxTab tab in toolBox.ToolBoxTabs)
            {
                if (tab.Name == tabName)
                {
                    return tab;
                }
            }

            return null;
        }
    }
}
