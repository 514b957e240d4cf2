// Stands in for the product's SQL Server database: the store types of the SQLite file, which are
// System.Data.SQLite.EF6's plus a "time" type for TimeSpan properties (SQL Server's time).
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.SQLite.EF6;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace EntityFramework.SQLite
{
    /// <summary>
    /// What EF6 sees as the SQLite store: the provider's own manifest (<see cref="Inner"/>, which its SQL generator
    /// requires) with a "time" store type added, holding a TimeSpan as ticks.
    /// </summary>
    internal sealed class SqliteProviderManifest : DbXmlEnabledProviderManifest
    {
        /// <summary>The store type of TimeSpan columns.</summary>
        public const string TimeType = "time";

        private static readonly Assembly Provider = typeof(SQLiteProviderFactory).Assembly;

        /// <param name="token">Connection options the provider's manifest reads (BinaryGUID, DateTimeFormat, ...).</param>
        public SqliteProviderManifest(string token) : base(ManifestXml(withTime: true))
        {
            // The provider's manifest constructor calls a parser that System.Data.SQLite 2.0.4 no longer has,
            // so it is built here from the same pieces: the manifest XML, then the options.
            var type = Provider.GetType("System.Data.SQLite.EF6.SQLiteProviderManifest", true);
            Inner = (DbProviderManifest)FormatterServices.GetUninitializedObject(type);
            typeof(DbXmlEnabledProviderManifest)
                .GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(XmlReader) }, null)
                .Invoke(Inner, new object[] { ManifestXml(withTime: false) });
            var options = new SortedList<string, string>(StringComparer.OrdinalIgnoreCase);
            var parsed = new DbConnectionStringBuilder { ConnectionString = token };
            foreach (string key in parsed.Keys)
                options[key] = parsed[key].ToString();
            type.GetMethod("SetFromOptions", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Inner, new object[] { options });
        }

        /// <summary>The provider's own manifest, for its SQL generator.</summary>
        public DbProviderManifest Inner { get; }

        public override TypeUsage GetEdmType(TypeUsage storeType) =>
            storeType.EdmType.Name == TimeType
                ? TypeUsage.CreateTimeTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.Time), null)
                : Inner.GetEdmType(storeType);

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            if (edmType.EdmType is PrimitiveType primitive && primitive.PrimitiveTypeKind == PrimitiveTypeKind.Time)
                return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType[TimeType]);
            var store = Inner.GetStoreType(edmType);
            return TypeUsage.Create(StoreTypeNameToStorePrimitiveType[store.EdmType.Name], store.Facets);
        }

        protected override XmlReader GetDbInformation(string informationType) => Inner.GetInformation(informationType);

        private static XmlReader ManifestXml(bool withTime)
        {
            XDocument xml;
            using (var stream = Provider.GetManifestResourceStream("System.Data.SQLite.SQLiteProviderServices.ProviderManifest.xml"))
                xml = XDocument.Load(stream);
            if (withTime)
            {
                var ns = xml.Root.Name.Namespace;
                xml.Root.Element(ns + "Types").Add(new XElement(ns + "Type",
                    new XAttribute("Name", TimeType), new XAttribute("PrimitiveTypeKind", "Time"),
                    new XElement(ns + "FacetDescriptions", new XElement(ns + "Precision",
                        new XAttribute("Minimum", 0), new XAttribute("Maximum", 7), new XAttribute("DefaultValue", 7), new XAttribute("Constant", false)))));
            }
            return xml.CreateReader();
        }
    }
}
