namespace TELTATRA.Source.Opc.DataAccess.EF.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;

    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class AddValueMatchAlarm : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            // Each item with alarm details but no value-match condition (Type 1, Value_Match) gets
            // an enabled one that alarms on a value other than 0 (Operator 1, NotEqual).
            Sql(@"INSERT INTO AlarmDetailsEntities
                      (Type, Id, EnableAlarm, AlarmConditionValue, Operator, EnableAckSync, EnableValueSubstitution,
                       AckSyncReadAckedValue, AckSyncWriteAckedValue, ParentId, CreatedDate, LastModifiedDate, Version,
                       ActiveDescription, InactiveDescription, AckSyncReadItemId, AckSyncWriteItemId, ValueSubstitutionItemId, Severity)
                  SELECT 1, randomblob(16), 1, '0', 1, 0, 0,
                         '1', '1', ParentId, datetime('now', 'localtime'), datetime('now', 'localtime'), 1,
                         '', '', '', '', '', 500
                  FROM AlarmDetailsEntities
                  GROUP BY ParentId
                  HAVING SUM(Type = 1) = 0");
        }

        public override void Down()
        {
            Sql("DELETE FROM AlarmDetailsEntities WHERE Type = 1");
        }

        string IMigrationMetadata.Id
        {
            get { return "202209081958192_AddValueMatchAlarm"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        private readonly global::System.Resources.ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(AddValueMatchAlarm));
    }
}
