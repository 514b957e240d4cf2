/*
 * Serves the OPC module's WPF client package to the host and keeps its UI language in step. GetZip
 * describes the package by type, file name and the version of the assembly holding this service.
 * GetZipFile loads the package bytes from ClientBin under the application base directory. GetZip
 * and CultureCodeUpdated both apply the culture to the shared core string resources and to the OPC
 * string resources.
 */
using System.Reflection;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.DTOs;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.Resources;

namespace TELTATRA.Source.Opc.AppServer.Services
{
    public class GuiHostService : IGuiHost
    {
        public const string ZipFileName = "TELTATRA.Source.Opc.UI.WPF.zip";
        public ModuleUiComponentDto GetZip()
        {
            var culture = CultureManagerProgramData.CultureInfo;
            global::TELTATRA.BusinessCore.Resources.StringResources.Culture = culture;
            OpcStringResources.Culture = culture;
            // The reported version belongs to the assembly containing this service, not to the
            // zip's contents.
            var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            return new ModuleUiComponentDto
            {
                Type = "TELTATRA.Source.Opc",
                RelativePath = null,
                Version = currentVersion,
                UseGuiService = true,
                FileName = ZipFileName
            };
        }
        public async Task<GenericResult<byte[]>> GetZipFile()
        {
            // Build a valid file path under the app's ClientBin folder
            var appRoot = GetAppRoot();
            // For a base directory of C:\App\, the trimmed root C:\App yields
            // C:\App\ClientBin\TELTATRA.Source.Opc.UI.WPF.zip.
            var zipPath = System.IO.Path.Combine(appRoot, "ClientBin", ZipFileName);
            var result = await FileHelper.LoadFile(zipPath);
            return result;
        }

        public bool CultureCodeUpdated(string cultureCode)
        {
            // The new CultureInfo throws on an unknown code before the culture is saved, so a bad
            // code reaches neither storage nor the live resources.
            var culture = new System.Globalization.CultureInfo(cultureCode);
            CultureManagerProgramData.SaveCultureToProgramData(cultureCode);
            global::TELTATRA.BusinessCore.Resources.StringResources.Culture = culture;
            OpcStringResources.Culture = culture;
            // False is never returned: the method either throws on a bad code or completes the
            // switch.
            return true;
        }

        private static string GetAppRoot()
        {
            return System.AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
        }
    }
}
