// Stands in for the product's configuration shell, an outside program: it loads the OPC module's
// screens (TELTATRA.Source.Opc.UI.WPF.dll, from the folder given as the first argument, else from
// beside the shell), finds the workspace the module exports with EditorWorkspaceExport (MEF),
// points the CSLA data portal at the runtime's OpcWcfPortal, shows the workspace in a window and
// navigates to it.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;
using Csla;
using TELTATRA.BusinessCore.DataAccess;
using TELTATRA.PresentationCore.Controls;
using TELTATRA.PresentationCore.Interfaces;

namespace TELTATRA.Stubs.Shell
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var moduleFolder = args.Length > 0 ? Path.GetFullPath(args[0]) : AppDomain.CurrentDomain.BaseDirectory;
            var portalAddress = ConfigurationManager.AppSettings["OpcWcfPortalAddress"];
            DataPortal.ProxyFactory = () => new WcfPagedDataPortalProxy(portalAddress);

            var application = new Application();
            // The workspace is created on the running UI thread, which its background work returns to.
            application.Startup += (sender, e) =>
            {
                var container = new CompositionContainer(new DirectoryCatalog(moduleFolder, "TELTATRA.Source.Opc.UI.WPF.dll"));
                var export = container.GetExports<FrameworkElement, IDictionary<string, object>>().First(x => x.Metadata.ContainsKey("WorkspaceInfoType"));
                var info = (IWorkspaceInfo)Activator.CreateInstance((Type)export.Metadata["WorkspaceInfoType"]);
                var workspace = export.Value;
                application.MainWindow = new Window { Title = info.Title, Content = workspace, Width = 1200, Height = 800 };
                application.MainWindow.Show();
                (workspace as NavigationControlBase)?.OnNavigatedTo();
            };
            application.Run();
        }
    }
}
