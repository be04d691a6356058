// Stands in for the EnvDTE.DTE that Visual Studio's COM server gives: it answers only the members
// that ToolboxInstaller.VSToolboxConfigure calls, and holds the Toolbox's tabs and their items in memory.
namespace VisualStudio
{
    /// <summary>
    /// A Visual Studio in memory, reached through Dte.
    /// </summary>
    public class VisualStudioStandIn
    {
        private readonly string projectMruKey;

        private bool designerOpen;

        /// <param name="projectMruKey">The key under HKEY_CURRENT_USER of the recently opened projects.</param>
        public VisualStudioStandIn(string projectMruKey)
        {
            this.projectMruKey = projectMruKey;
            var toolBoxWindow = Member.Of(new Member.Answers { { "Object", args => ToolBox() } });
            Dte = (EnvDTE.DTE)Member.Of(new Member.Answers
            {
                { "Solution", args => Solution() },
                { "Windows", args => Member.Of(new Member.Answers { { "Item", args2 => toolBoxWindow } }) },
            });
        }

        public EnvDTE.DTE Dte { get; }

        /// <summary>
        /// The Toolbox's tabs, each with the DLL paths that were added to it.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> ToolBoxTabs { get; } =
            new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();

        /// <summary>
        /// The folder of the last project that was opened.
        /// </summary>
        public string ProjectFolder { get; private set; }

        /// <summary>
        /// A solution whose project's form opens in a designer; closing it closes the designer.
        /// </summary>
        private object Solution()
        {
            var designer = Member.Of(new Member.Answers { { "Activate", args => designerOpen = true } });
            var form = Member.Of(new Member.Answers { { "Open", args => designer } });
            var projectItems = Member.Of(new Member.Answers { { "Item", args => form } });
            var project = Member.Of(new Member.Answers { { "ProjectItems", args => projectItems } });
            return Member.Of(new Member.Answers
            {
                { "GetProjectTemplate", args => System.IO.Path.Combine((string)args[1], (string)args[0]) },
                { "AddFromTemplate", args => OpenProject((string)args[1], (string)args[2]) },
                { "Item", args => project },
                { "Close", args => designerOpen = false },
            });
        }

        /// <summary>
        /// Writes the project into its folder and puts its path at the top of the recently opened projects.
        /// </summary>
        private object OpenProject(string folder, string name)
        {
            ProjectFolder = folder;
            var path = System.IO.Path.Combine(folder, name + ".csproj");
            System.IO.Directory.CreateDirectory(folder);
            System.IO.File.WriteAllText(path, "<Project />");
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(projectMruKey))
            {
                for (var i = key.GetValueNames().Length; i > 0; i--)
                {
                    key.SetValue("File" + (i + 1), key.GetValue("File" + i));
                }

                key.SetValue("File1", path);
            }

            return null;
        }

        private object ToolBox()
        {
            var toolBoxTabs = Member.Of(new Member.Answers
            {
                { "GetEnumerator", args => System.Linq.Enumerable.Select(ToolBoxTabs.Keys, ToolBoxTab).GetEnumerator() },
                {
                    "Add", args =>
                    {
                        ToolBoxTabs.Add((string)args[0], new System.Collections.Generic.List<string>());
                        return ToolBoxTab((string)args[0]);
                    }
                },
            });
            return Member.Of(new Member.Answers { { "ToolBoxTabs", args => toolBoxTabs } });
        }

        /// <summary>
        /// A tab, whose items are added only while a designer is open.
        /// </summary>
        private object ToolBoxTab(string name)
        {
            var toolBoxItems = Member.Of(new Member.Answers
            {
                {
                    "Add", args =>
                    {
                        if (designerOpen)
                        {
                            ToolBoxTabs[name].Add((string)args[1]);
                        }

                        return null;
                    }
                },
            });
            return Member.Of(new Member.Answers
            {
                { "Name", args => name },
                { "Activate", args => null },
                { "ToolBoxItems", args => toolBoxItems },
                { "Delete", args => ToolBoxTabs.Remove(name) },
            });
        }
    }
}
