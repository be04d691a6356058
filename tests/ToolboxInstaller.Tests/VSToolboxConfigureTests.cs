namespace ToolboxInstaller.Tests
{
    /// <summary>
    /// VSToolboxConfigure against the Visual Studio stand-in, on a registry key of the tests' own.
    /// </summary>
    public class VSToolboxConfigureTests : System.IDisposable
    {
        private const string ProjectMruKey = @"Software\ToolboxInstaller.Tests\ProjectMRUList";

        private readonly string[] dllFileList = { "/components/a.dll", "/components/b.dll" };

        private readonly VisualStudio.VisualStudioStandIn visualStudio = new VisualStudio.VisualStudioStandIn(ProjectMruKey);

        public VSToolboxConfigureTests()
        {
            // OpenProject shifts this value to File2 and writes the temporary project as File1;
            // Uninitialize must then delete File2 and put File1 back.
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(ProjectMruKey))
            {
                key.SetValue("File1", "/projects/Earlier.csproj");
            }
        }

        public void Dispose()
        {
            // Deleting the parent key removes the tests' whole tree, and passing false raises no
            // error when the key is already gone.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\ToolboxInstaller.Tests", false);
        }

        [Xunit.Fact]
        public void InstallAddsEachDllToTheTabAndLeavesTheRecentProjectsAsTheyWere()
        {
            Install();

            Xunit.Assert.Equal(dllFileList, visualStudio.ToolBoxTabs["My Controls"]);
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ProjectMruKey))
            {
                Xunit.Assert.Equal(new[] { "File1" }, key.GetValueNames());
                Xunit.Assert.Equal("/projects/Earlier.csproj", key.GetValue("File1"));
            }

            // ProjectFolder is set by OpenProject, so this checks that InTemporaryProject deleted
            // the folder it created.
            Xunit.Assert.False(System.IO.Directory.Exists(visualStudio.ProjectFolder));
        }

        [Xunit.Fact]
        public void InstallUsesAnExistingTab()
        {
            visualStudio.ToolBoxTabs.Add("My Controls", new System.Collections.Generic.List<string> { "/components/earlier.dll" });

            Install();

            // The earlier item keeps its place, and the new DLLs follow it in list order.
            Xunit.Assert.Equal(new[] { "/components/earlier.dll", dllFileList[0], dllFileList[1] }, visualStudio.ToolBoxTabs["My Controls"]);
        }

        [Xunit.Fact]
        public void UninstallDeletesTheTab()
        {
            Install();
            // The tab is added after installing, so the assertion shows that Delete removes only
            // the named tab.
            visualStudio.ToolBoxTabs.Add("Other", new System.Collections.Generic.List<string>());

            new VSToolboxConfigure().UninstallComponents("My Controls", dllFileList, visualStudio.Dte);

            Xunit.Assert.Equal(new[] { "Other" }, visualStudio.ToolBoxTabs.Keys);
        }

        [Xunit.Fact]
        public void UninstallWithoutTheTabPassesQuietly()
        {
            new VSToolboxConfigure().UninstallComponents("My Controls", dllFileList, visualStudio.Dte);

            Xunit.Assert.Empty(visualStudio.ToolBoxTabs);
        }

        private void Install()
        {
            var vsToolboxConfigure = new VSToolboxConfigure();
            vsToolboxConfigure.Initialize(ProjectMruKey);
            // The finally block restores the registry even if installing throws.
            try
            {
                vsToolboxConfigure.InstallComponents("My Controls", dllFileList, visualStudio.Dte);
            }
            finally
            {
                vsToolboxConfigure.Uninitialize(ProjectMruKey);
            }
        }
    }
}
