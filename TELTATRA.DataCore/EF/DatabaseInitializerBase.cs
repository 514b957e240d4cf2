using System;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using TELTATRA.BusinessCore.Helpers;

namespace TELTATRA.DataCore.EF
{
    /// <summary>
    /// Brings a module's database to the latest version when its context is first used: creates it
    /// when missing, applies the pending migrations of the configuration, then its Seed.
    /// </summary>
    public abstract class DatabaseInitializerBase<TContext, TConfiguration> : MigrateDatabaseToLatestVersion<TContext, TConfiguration>
        where TContext : DbContext
        where TConfiguration : DbMigrationsConfiguration<TContext>, new()
    {
        private readonly string _moduleFriendlyName;

        /// <param name="moduleFriendlyName">The module's name in the log.</param>
        /// <remarks>
        /// The migrations run on a context of their own (new TContext()), so they reach the database
        /// that the context's constructor connects to.
        /// </remarks>
        protected DatabaseInitializerBase(string moduleFriendlyName)
        {
            _moduleFriendlyName = moduleFriendlyName;
        }

        /// <summary>
        /// Migrates the database of the context, logging the start, the end or the failure, which is
        /// thrown on.
        /// </summary>
        public override void InitializeDatabase(TContext context)
        {
            Logger.Log(LogType.Info, LogCodes.System, $"Migrating the {_moduleFriendlyName} database to the latest version.");
            try
            {
                base.InitializeDatabase(context);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, message: $"The {_moduleFriendlyName} database could not be migrated.");
                throw;
            }

            Logger.Log(LogType.Info, LogCodes.System, $"The {_moduleFriendlyName} database is at the latest version.");
        }
    }
}
