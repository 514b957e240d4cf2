// Stands in for the OPC Foundation UA stack's certificate stores (Opc.Ua): a Directory store is a folder of
// certificate files (.der, .cer, .crt); "%CommonApplicationData%" and other %name% parts of a store path are
// expanded and backslashes become this system's separator.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace Opc.Ua
{
    public static class CertificateStoreType
    {
        public const string Directory = "Directory";
    }

    public interface ICertificateStore : IDisposable
    {
        X509Certificate2Collection Enumerate();
        void Add(X509Certificate2 certificate);
        void Close();
    }

    public class CertificateStoreIdentifier
    {
        public string StoreType { get; set; }
        public string StorePath { get; set; }

        public ICertificateStore OpenStore()
        {
            if (StoreType != CertificateStoreType.Directory)
                throw new NotSupportedException($"Certificate store type '{StoreType}' is not supported.");
            var path = Regex.Replace(StorePath, "%(\\w+)%", m => Enum.TryParse(m.Groups[1].Value, out Environment.SpecialFolder folder)
                ? Environment.GetFolderPath(folder) : Environment.GetEnvironmentVariable(m.Groups[1].Value) ?? m.Value);
            return new DirectoryCertificateStore(path.Replace('\\', Path.DirectorySeparatorChar));
        }
    }

    /// <summary>The certificate files in one folder; a missing folder is an empty store, created on the first Add.</summary>
    internal sealed class DirectoryCertificateStore : ICertificateStore
    {
        private static readonly string[] Extensions = { ".der", ".cer", ".crt" };
        private readonly string _folder;

        public DirectoryCertificateStore(string folder) { _folder = folder; }

        public X509Certificate2Collection Enumerate()
        {
            var certificates = new X509Certificate2Collection();
            if (Directory.Exists(_folder))
                foreach (var file in Directory.GetFiles(_folder).Where(f => Extensions.Contains(Path.GetExtension(f).ToLowerInvariant())))
                    certificates.Add(new X509Certificate2(file));
            return certificates;
        }

        public void Add(X509Certificate2 certificate)
        {
            Directory.CreateDirectory(_folder);
            var name = certificate.GetNameInfo(X509NameType.SimpleName, false);
            name = string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            File.WriteAllBytes(Path.Combine(_folder, $"{name} [{certificate.Thumbprint}].der"), certificate.RawData);
        }

        public void Close() { }

        public void Dispose() => Close();
    }

    /// <summary>Certificates kept in memory, found by thumbprint (case-insensitive).</summary>
    public class CertificateIdentifierCollection : Collection<X509Certificate2>
    {
        public X509Certificate2 FindByThumbprint(string thumbprint) =>
            this.FirstOrDefault(c => string.Equals(c.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase));
    }
}
