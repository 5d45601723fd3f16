// Glue standing in for a System.Data.SQLite.EF6 build that matches System.Data.SQLite 2.x, which
// can't be had here. It registers the SQLite provider for Entity Framework 6 in code (App.config
// can't on .NET 10) and closes two gaps of the 1.0.x provider on 2.x: its manifest's constructor
// calls SQLiteConnection.ParseConnectionString(string, bool, bool), which 2.x no longer has, and its
// INSERT calls last_rows_affected(), a function of the old native library only.
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;

namespace FeedBack.Stubs
{
    /// <summary>
    /// Named by &lt;entityFramework codeConfigurationType="FeedBack.Stubs.SQLiteConfiguration, FeedBack.Stubs"&gt;
    /// in the host's config.
    /// </summary>
    public class SQLiteConfiguration : DbConfiguration
    {
        public SQLiteConfiguration()
        {
            var services = new SQLiteServices();
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", services);
            SetProviderServices("System.Data.SQLite.EF6", services);
            AddInterceptor(new ChangesInterceptor());
        }
    }

    /// <summary>
    /// The provider's services, but for a manifest built without its token, whose options are the
    /// provider's defaults.
    /// </summary>
    class SQLiteServices : DbProviderServices
    {
        static readonly DbProviderServices inner = (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices));

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest manifest, DbCommandTree commandTree)
        {
            return inner.CreateCommandDefinition(manifest, commandTree);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return inner.GetProviderManifestToken(connection);
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
            var type = typeof(SQLiteProviderFactory).Assembly.GetType("System.Data.SQLite.EF6.SQLiteProviderManifest");
            var manifest = RuntimeHelpers.GetUninitializedObject(type);
            var xml = type.GetMethod("GetProviderManifest", flags).Invoke(null, null);
            typeof(DbXmlEnabledProviderManifest).GetConstructor(flags, new[] { typeof(XmlReader) }).Invoke(manifest, new[] { xml });
            type.GetMethod("SetFromOptions", flags).Invoke(manifest, new object[] { null });
            return (DbProviderManifest)manifest;
        }
    }

    /// <summary>
    /// SQLite's built-in changes() gives what last_rows_affected() gave.
    /// </summary>
    class ChangesInterceptor : DbCommandInterceptor
    {
        public override void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            command.CommandText = command.CommandText.Replace("last_rows_affected()", "changes()");
        }
    }
}
