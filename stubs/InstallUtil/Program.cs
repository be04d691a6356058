// Stands in for the .NET Framework's InstallUtil.exe, as Mono's installutil passes no parameters:
// InstallUtil.exe [/u] /Name=Value ... path/to/ToolboxInstaller.dll
namespace InstallUtil
{
    public static class Program
    {
        /// <summary>
        /// Runs each installer of the assembly marked RunInstaller(true) with the /Name=Value parameters:
        /// Install then Commit, or Uninstall with /u.
        /// </summary>
        public static void Main(string[] args)
        {
            var context = new System.Configuration.Install.InstallContext();
            foreach (var arg in args)
            {
                var parameter = arg.TrimStart('/').Split(new[] { '=' }, 2);
                if (parameter.Length == 2)
                {
                    context.Parameters[parameter[0]] = parameter[1];
                }
            }

            var uninstall = System.Array.IndexOf(args, "/u") >= 0;
            foreach (var type in System.Reflection.Assembly.LoadFrom(args[args.Length - 1]).GetTypes())
            {
                var runInstaller = (System.ComponentModel.RunInstallerAttribute)System.Attribute.GetCustomAttribute(
                    type, typeof(System.ComponentModel.RunInstallerAttribute));
                if (runInstaller == null || !runInstaller.RunInstaller ||
                    !typeof(System.Configuration.Install.Installer).IsAssignableFrom(type))
                {
                    continue;
                }

                var installer = (System.Configuration.Install.Installer)System.Activator.CreateInstance(type);
                installer.Context = context;
                if (uninstall)
                {
                    installer.Uninstall(null);
                }
                else
                {
                    var savedState = new System.Collections.Hashtable();
                    installer.Install(savedState);
                    installer.Commit(savedState);
                }
            }
        }
    }
}
