namespace TELTATRA.Source.Opc.DataAccess.EF.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;

    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class Initial : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                    "dbo.AlarmDetailsEntities",
                    c => new
                        {
                            Id = c.Guid(nullable: false),
                            Type = c.Int(nullable: false),
                            EnableAlarm = c.Boolean(nullable: false),
                            AlarmConditionValue = c.String(maxLength: 4000),
                            Operator = c.Int(nullable: false),
                            ActiveDescription = c.String(maxLength: 4000),
                            InactiveDescription = c.String(maxLength: 4000),
                            Severity = c.Int(nullable: false),
                            EnableAckSync = c.Boolean(nullable: false),
                            AckSyncReadItemId = c.String(maxLength: 4000),
                            AckSyncWriteItemId = c.String(maxLength: 4000),
                            AckSyncWriteAckedValue = c.String(maxLength: 4000),
                            AckSyncReadAckedValue = c.String(maxLength: 4000),
                            EnableValueSubstitution = c.Boolean(nullable: false),
                            ValueSubstitutionItemId = c.String(maxLength: 4000),
                            ParentId = c.Guid(nullable: false),
                            CreatedDate = c.DateTime(nullable: false),
                            LastModifiedDate = c.DateTime(nullable: false),
                            Version = c.Int(nullable: false),
                        })
                .PrimaryKey(t => t.Id)
                .Index(t => t.ParentId);
            
            CreateTable(
                    "dbo.CommonCertificateEntities",
                    c => new
                        {
                            Id = c.Guid(nullable: false),
                            AcceptAnyCertificate = c.Boolean(nullable: false),
                            AllowSha1SignedCertificates = c.Boolean(nullable: false),
                            AllowUserAcceptCertificate = c.Boolean(nullable: false),
                            MinimumCertificateKeySize = c.Int(nullable: false),
                            CreatedDate = c.DateTime(nullable: false),
                            LastModifiedDate = c.DateTime(nullable: false),
                            Version = c.Int(nullable: false),
                        })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                    "dbo.HealthAlarmEntities",
                    c => new
                        {
                            Id = c.Guid(nullable: false),
                            Description = c.String(maxLength: 4000),
                            NotificationPolicyId = c.Guid(nullable: false),
                            ParentId = c.Guid(nullable: false),
                            Severity = c.Int(nullable: false),
                            IsEnabled = c.Boolean(nullable: false),
                            CreatedDate = c.DateTime(nullable: false),
                            LastModifiedDate = c.DateTime(nullable: false),
                            Version = c.Int(nullable: false),
                        })
                .PrimaryKey(t => t.Id)
                .Index(t => t.NotificationPolicyId)
                .Index(t => t.ParentId);
            
            CreateTable(
                    "dbo.HealthAlarmToLabelEntities",
                    c => new
                        {
                            Id = c.Guid(nullable: false),
                            HealthAlarmId = c.Guid(nullable: false),
                            LabelId = c.Guid(nullable: false),
                            CreatedDate = c.DateTime(nullable: false),
                            LastModifiedDate = c.DateTime(nullable: false),
                            Version = c.Int(nullable: false),
                        })
                .PrimaryKey(t => t.Id)
                .Index(t => t.HealthAlarmId)
                .Index(t => t.LabelId);
            
            CreateTable(
                    "dbo.ItemEntities",
                    c => new
                        {
                            Id = c.Guid(nullable: false),
                            Name = c.String(nullable: false, maxLength: 4000),
                            ItemId = c.String(nullable: false, maxLength: 4000),
                            Type = c.Int(nullable: false),
                            BitPick = c.Int(nullable: false),
                            BitIndex = c.Int(nullable: false),
                            NotificationPolicyId = c.Guid(nullable: false),
                            Description = c.String(maxLength: 4000),
                            Units = c.String(maxLength: 4000),
                            AlarmDelay = c.Time(nullable: false, precision: 7),
                            DeadbandValue = c.Double(nullable: false),
                            DeadbandOption = c.Int(nullable: false),
                            ParentId = c.Guid(nullable: false),
                            CreatedDate = c.DateTime(nullable: false),
                            LastModifiedDate = c.DateTime(nullable: false),
                            Version = c.Int(nullable: false),
                        })
                .PrimaryKey(t => t.Id)
                .Index(t => t.ItemId)
                .Index(t => t.ParentId);
            
            CreateTable(
                    "dbo.ItemToLabelEntities",
                    c => new
                        {
                            Id = c.Guid(nullable: false),
                            ItemId = c.Guid(nullable: false),
                            LabelId = c.Guid(nullable: false),
                            CreatedDate = c.DateTime(nullable: false),
                            LastModifiedDate = c.DateTime(nullable: false),
                            Version = c.Int(nullable: false),
                        })
                .PrimaryKey(t => t.Id)
                .Index(t => t.ItemId)
                .Index(t => t.LabelId);
            
            CreateTable(
                    "dbo.ModuleInformationEntities",
                    c => new
                        {
                            Id = c.Guid(nullable: false),
                            System = c.String(maxLength: 20),
                            SubSystem = c.String(maxLength: 100),
                            Type = c.String(maxLength: 50),
                            ModuleVersion = c.String(maxLength: 15),
                            ModuleGroupType = c.String(maxLength: 100),
                            ModuleFriendlyName = c.String(maxLength: 512),
                            CreatedDate = c.DateTime(nullable: false),
                            LastModifiedDate = c.DateTime(nullable: false),
                            Version = c.Int(nullable: false),
                        })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                    "dbo.ServiceInformationEntities",
                    c => new
                        {
                            Id = c.Guid(nullable: false),
                            ParentId = c.Guid(nullable: false),
                            ContractName = c.String(maxLength: 100),
                            Location = c.String(maxLength: 500),
                            CreatedDate = c.DateTime(nullable: false),
                            LastModifiedDate = c.DateTime(nullable: false),
                            Version = c.Int(nullable: false),
                        })
                .PrimaryKey(t => t.Id)
                .Index(t => t.ParentId);
            
            CreateTable(
                    "dbo.SourceEntities",
                    c => new
                        {
                            Id = c.Guid(nullable: false),
                            Name = c.String(maxLength: 4000),
                            Description = c.String(maxLength: 4000),
                            ServerAddress = c.String(nullable: false, maxLength: 4000),
                            Authentication = c.Int(nullable: false),
                            Username = c.String(maxLength: 4000),
                            Password = c.String(maxLength: 4000),
                            FileName = c.String(maxLength: 4000),
                            EndpointSelectionPolicy = c.Int(nullable: false),
                            Machine = c.String(maxLength: 4000),
                            IsUAServer = c.Boolean(nullable: false),
                            IsLocalServer = c.Boolean(nullable: false),
                            EnableHeartbeat = c.Boolean(nullable: false),
                            HeartbeatItemName = c.String(maxLength: 4000),
                            WriteInterval = c.Int(nullable: false),
                            MessageSecurityPreference = c.Boolean(nullable: false),
                            RejectObsoleteSecurityPolicies = c.Boolean(nullable: false),
                            RequireAuthentication = c.Boolean(nullable: false),
                            RequireConfidentiality = c.Boolean(nullable: false),
                            RequireIntegrity = c.Boolean(nullable: false),
                            OnlyGoodQuality = c.Boolean(nullable: false),
                            CreatedDate = c.DateTime(nullable: false),
                            LastModifiedDate = c.DateTime(nullable: false),
                            Version = c.Int(nullable: false),
                        })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                    "dbo.WatchdogEntities",
                    c => new
                        {
                            Id = c.Guid(nullable: false),
                            Name = c.String(nullable: false, maxLength: 4000),
                            ParentId = c.Guid(nullable: false),
                            ItemId = c.String(maxLength: 4000),
                            Timeout = c.Int(nullable: false),
                            NotificationPolicyId = c.Guid(nullable: false),
                            ActiveDescription = c.String(maxLength: 4000),
                            InactiveDescription = c.String(maxLength: 4000),
                            Description = c.String(maxLength: 4000),
                            Severity = c.Int(nullable: false),
                            CreatedDate = c.DateTime(nullable: false),
                            LastModifiedDate = c.DateTime(nullable: false),
                            Version = c.Int(nullable: false),
                        })
                .PrimaryKey(t => t.Id)
                .Index(t => t.ParentId)
                .Index(t => t.NotificationPolicyId);
            
            CreateTable(
                    "dbo.WatchdogToLabelEntities",
                    c => new
                        {
                            Id = c.Guid(nullable: false),
                            WatchdogId = c.Guid(nullable: false),
                            LabelId = c.Guid(nullable: false),
                            CreatedDate = c.DateTime(nullable: false),
                            LastModifiedDate = c.DateTime(nullable: false),
                            Version = c.Int(nullable: false),
                        })
                .PrimaryKey(t => t.Id)
                .Index(t => t.WatchdogId)
                .Index(t => t.LabelId);
            
        }
        
        public override void Down()
        {
            DropIndex("dbo.WatchdogToLabelEntities", new[] { "LabelId" });
            DropIndex("dbo.WatchdogToLabelEntities", new[] { "WatchdogId" });
            DropIndex("dbo.WatchdogEntities", new[] { "NotificationPolicyId" });
            DropIndex("dbo.WatchdogEntities", new[] { "ParentId" });
            DropIndex("dbo.ServiceInformationEntities", new[] { "ParentId" });
            DropIndex("dbo.ItemToLabelEntities", new[] { "LabelId" });
            DropIndex("dbo.ItemToLabelEntities", new[] { "ItemId" });
            DropIndex("dbo.ItemEntities", new[] { "ParentId" });
            DropIndex("dbo.ItemEntities", new[] { "ItemId" });
            DropIndex("dbo.HealthAlarmToLabelEntities", new[] { "LabelId" });
            DropIndex("dbo.HealthAlarmToLabelEntities", new[] { "HealthAlarmId" });
            DropIndex("dbo.HealthAlarmEntities", new[] { "ParentId" });
            DropIndex("dbo.HealthAlarmEntities", new[] { "NotificationPolicyId" });
            DropIndex("dbo.AlarmDetailsEntities", new[] { "ParentId" });
            DropTable("dbo.WatchdogToLabelEntities");
            DropTable("dbo.WatchdogEntities");
            DropTable("dbo.SourceEntities");
            DropTable("dbo.ServiceInformationEntities");
            DropTable("dbo.ModuleInformationEntities");
            DropTable("dbo.ItemToLabelEntities");
            DropTable("dbo.ItemEntities");
            DropTable("dbo.HealthAlarmToLabelEntities");
            DropTable("dbo.HealthAlarmEntities");
            DropTable("dbo.CommonCertificateEntities");
            DropTable("dbo.AlarmDetailsEntities");
        }
    }
}
