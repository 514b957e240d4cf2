/*
 * Small helpers shared by the modules: XML dumps of data-contract objects for logs, a common
 * folder under the machine-wide application data folder, and the user-interface culture stored in
 * a file there. It also loads whole files into a GenericResult and writes to the event log with a
 * fallback to Logger. The culture helpers and every caller of PathOf share that folder, which is
 * created on demand.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using TELTATRA.BusinessCore.MessageData;

namespace TELTATRA.BusinessCore.Helpers
{
    public static class SerializationHelper
    {
        /// <summary>
        /// The object as data-contract XML, for logs; "null" for null.
        /// </summary>
        public static string SerializeToXml(object value)
        {
            if (value == null)
            {
                return "null";
            }

            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                // The serializer is built for the runtime type, so a derived object is written
                // with its own data members.
                new DataContractSerializer(value.GetType()).WriteObject(writer, value);
            }

            return text.ToString();
        }
    }

    /// <summary>
    /// The folder under ProgramData where the modules keep their shared files.
    /// </summary>
    public static class ProgramDataFolder
    {
        public static string PathOf(string fileName)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TELTATRA");
            // CreateDirectory does nothing when the folder already exists, so every call makes
            // sure of it before use.
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, fileName);
        }
    }

    /// <summary>
    /// The user-interface culture, kept in a file under ProgramData so that every module uses it.
    /// </summary>
    public static class CultureManagerProgramData
    {
        private const string CultureFileName = "Culture.txt";

        public static CultureInfo CultureInfo
        {
            get
            {
                try
                {
                    var file = ProgramDataFolder.PathOf(CultureFileName);
                    // The file is read on every access, surrounding whitespace is trimmed, and a
                    // missing file gives the current UI culture.
                    return File.Exists(file) ? new CultureInfo(File.ReadAllText(file).Trim()) : CultureInfo.CurrentUICulture;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is CultureNotFoundException)
                {
                    // An unreadable file or an unknown culture name also falls back here instead
                    // of throwing.
                    return CultureInfo.CurrentUICulture;
                }
            }
        }

        public static CultureInfo CultureInfoAwaited => CultureInfo;

        public static void SaveCultureToProgramData(string cultureCode)
        {
            // The code is written unchecked; a bad code is caught when the getter reads it back
            // and falls back.
            File.WriteAllText(ProgramDataFolder.PathOf(CultureFileName), cultureCode);
        }
    }

    public static class FileHelper
    {
        public static async Task<GenericResult<byte[]>> LoadFile(string path)
        {
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    var content = new byte[stream.Length];
                    var read = 0;
                    // ReadAsync may return fewer bytes than asked, so reading repeats until the
                    // buffer is full.
                    while (read < content.Length)
                    {
                        read += await stream.ReadAsync(content, read, content.Length - read);
                    }

                    return new GenericResult<byte[]>(content);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with the path and returned as a failed result instead of
                // being thrown.
                Logger.LogException(ex, message: "Unable to load " + path);
                return new GenericResult<byte[]>(ex);
            }
        }
    }

    /// <summary>
    /// Writes to the Windows event log, and to the log where there is none.
    /// </summary>
    public class EventLogWriter
    {
        public static EventLogWriter Singleton { get; } = new EventLogWriter();

        private const string Source = "TELTATRA";

        public void WriteInformationToLog(string message, string details)
        {
            try
            {
                // WriteEntry fails, for example, when the source is not registered or the process
                // lacks the rights. The same text, message and details joined with no separator,
                // then goes to Logger as information.
                EventLog.WriteEntry(Source, message + details, EventLogEntryType.Information);
            }
            catch (Exception)
            {
                Logger.Log(LogType.Info, message + details);
            }
        }
    }
}
