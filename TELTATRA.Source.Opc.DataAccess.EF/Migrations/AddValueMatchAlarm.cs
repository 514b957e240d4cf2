namespace TELTATRA.Source.Opc.DataAccess.EF.Migrations
{
    using EF.Entities;
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Linq;
    using TELTATRA.Source.Opc.Business.Enumerations;

    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class AddValueMatchAlarm : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            using var context = new OpcModel();
            var detailsByParent = context.AlarmDetailsEntities
                                         .GroupBy(x => x.ParentId);

            foreach (var group in detailsByParent)
            {
                if (group.Any(x => x.Type == AlarmDetailsType.Value_Match))
                    continue;

                context.AlarmDetailsEntities.Add(new AlarmDetailsEntity()
                {
                    Type                     = AlarmDetailsType.Value_Match,
                    Id                       = Guid.NewGuid(),
                    EnableAlarm              = true,
                    AlarmConditionValue      = "0",
                    Operator                 = ComparisionOperator.NotEqual,
                    EnableAckSync            = false,
                    EnableValueSubstitution  = false,
                    AckSyncReadAckedValue    = "1",
                    AckSyncWriteAckedValue   = "1",
                    ParentId                 = group.Key,
                    CreatedDate              = DateTime.Now,
                    LastModifiedDate         = DateTime.Now,
                    Version                  = 1,
                    ActiveDescription        = string.Empty,
                    InactiveDescription      = string.Empty,
                    AckSyncReadItemId        = string.Empty,
                    AckSyncWriteItemId       = string.Empty,
                    ValueSubstitutionItemId  = string.Empty,
                    Severity                 = 500
                });
            }

            context.SaveChanges();
        }

        public override void Down()
        {
            using var context = new OpcModel();
            var valueMatchConditions = context.AlarmDetailsEntities
                                              .Where(x => x.Type == AlarmDetailsType.Value_Match);

            context.AlarmDetailsEntities.RemoveRange(valueMatchConditions);
            context.SaveChanges();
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
