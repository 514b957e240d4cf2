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
                            Severity = c.Int(nullable: false),
                            Acked = c.Boolean(nullable: false),
                            AckComment = c.String(maxLength: 4000),
                            Config = c.Int(nullable: false),
                            TimeCame = c.String(maxLength: 4000),
                            TimeCleared = c.String(maxLength: 4000),
                            Type = c.Int(nullable: false),
                            Closed = c.Boolean(nullable: false),
                            ExtAlarmID = c.String(maxLength: 4000),
                            ExtAlarmGroup = c.String(maxLength: 4000),
                            Constraint = c.String(maxLength: 4000),
                            ShelveTime = c.String(maxLength: 4000),
                            Active = c.Boolean(nullable: false),
                            Name = c.String(maxLength: 4000),
                            ParentId = c.Guid(nullable: false),
                            CreateTimeDate = c.DateTime(nullable: false),
                            UpdateTimeDate = c.DateTime(nullable: false),
                            Account = c.Int(nullable: false),
                        })
                .PrimaryKey(t => t.Id)
                .Index(t => t.ParentId);
            
            CreateTable(
                    "dbo.CommonCertificateEntities",
                    c => new
                        {
                            Id = c.Guid(nullable: false),
                            IsSigned = c.Boolean(nullable: false),
                            IsEditable = c.Boolean(nullable: false),
                            IsStatic = c.Boolean(nullable: false),
                            Environment = c.Int(nullable: false),
                            SignTimeDate = c.DateTime(nullable: false),
                            CreateTimeDate = c.DateTime(nullable: false),
                            Account = c.Int(nullable: false),
                        })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                    "dbo.HealthAlarmEntities",
                    c => new
                        {
                            Id = c.Guid(nullable: false),
                            HealthAlarmType = c.String(maxLength: 4000),
                            NotificationPolicyId = c.Guid(nullable: false),
                            ParentId = c.Guid(nullable: false),
                            HealthAlarmState = c.Int(nullable: false),
                            IsEnabled = c.Boolean(nullable: false),
                            CreateTimeDate = c.DateTime(nullable: false),
                            UpdateTimeDate = c.DateTime(nullable: false),
                            Account = c.Int(nullable: false),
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
                            CreateTimeDate = c.DateTime(nullable: false),
                            UpdateTimeDate = c.DateTime(nullable: false),
                            Account = c.Int(nullable: false),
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
                            FullName = c.String(nullable: false, maxLength: 4000),
                            VarType = c.Int(nullable: false),
                            AccessRights = c.Int(nullable: false),
                            Type = c.Int(nullable: false),
                            ItemId = c.Guid(nullable: false),
                            TypeName = c.String(maxLength: 4000),
                            QualityDescription = c.String(maxLength: 4000),
                            Timestamp = c.Time(nullable: false, precision: 7),
                            Value = c.Double(nullable: false),
                            QualityState = c.Int(nullable: false),
                            ParentId = c.Guid(nullable: false),
                            CreateTimeDate = c.DateTime(nullable: false),
                            UpdateTimeDate = c.DateTime(nullable: false),
                            Account = c.Int(nullable: false),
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
                            CreateTimeDate = c.DateTime(nullable: false),
                            UpdateTimeDate = c.DateTime(nullable: false),
                            Account = c.Int(nullable: false),
                        })
                .PrimaryKey(t => t.Id)
                .Index(t => t.ItemId)
                .Index(t => t.LabelId);
            
            CreateTable(
                    "dbo.ModuleInformationEntities",
                    c => new
                        {
                            Id = c.Guid(nullable: false),
                            Author = c.String(maxLength: 20),
                            Description = c.String(maxLength: 100),
                            Language = c.String(maxLength: 50),
                            Requires = c.String(maxLength: 15),
                            Version = c.String(maxLength: 100),
                            Title = c.String(maxLength: 512),
                            CreateTimeDate = c.DateTime(nullable: false),
                            UpdateTimeDate = c.DateTime(nullable: false),
                            Account = c.Int(nullable: false),
                        })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                    "dbo.ServiceInformationEntities",
                    c => new
                        {
                            Id = c.Guid(nullable: false),
                            ParentId = c.Guid(nullable: false),
                            Name = c.String(maxLength: 100),
                            Url = c.String(maxLength: 500),
                            CreateTimeDate = c.DateTime(nullable: false),
                            UpdateTimeDate = c.DateTime(nullable: false),
                            Account = c.Int(nullable: false),
                        })
                .PrimaryKey(t => t.Id)
                .Index(t => t.ParentId);
            
            CreateTable(
                    "dbo.SourceEntities",
                    c => new
                        {
                            Id = c.Guid(nullable: false),
                            ServerType = c.String(maxLength: 4000),
                            ModuleId = c.String(maxLength: 4000),
                            Name = c.String(nullable: false, maxLength: 4000),
                            Watchdog = c.Int(nullable: false),
                            WatchdogUid = c.String(maxLength: 4000),
                            PlcType = c.String(maxLength: 4000),
                            PlcPassword = c.String(maxLength: 4000),
                            Timeout = c.Int(nullable: false),
                            SpecificAuthUser = c.String(maxLength: 4000),
                            SecurityNone = c.Boolean(nullable: false),
                            SecuritySign = c.Boolean(nullable: false),
                            SecuritySignAndEncrypt = c.Boolean(nullable: false),
                            CustomItemEnumerationType = c.String(maxLength: 4000),
                            IntervalMs = c.Int(nullable: false),
                            AuthAnonymous = c.Boolean(nullable: false),
                            AuthSpecific = c.Boolean(nullable: false),
                            UseSpecificCookie = c.Boolean(nullable: false),
                            UseCustomItemEnumeration = c.Boolean(nullable: false),
                            AutoReconnect = c.Boolean(nullable: false),
                            State = c.Boolean(nullable: false),
                            CreateTimeDate = c.DateTime(nullable: false),
                            UpdateTimeDate = c.DateTime(nullable: false),
                            Account = c.Int(nullable: false),
                        })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                    "dbo.WatchdogEntities",
                    c => new
                        {
                            Id = c.Guid(nullable: false),
                            Name = c.String(nullable: false, maxLength: 4000),
                            ParentId = c.Guid(nullable: false),
                            SourceId = c.String(maxLength: 4000),
                            AlarmType = c.Int(nullable: false),
                            NotificationPolicyId = c.Guid(nullable: false),
                            ItemId = c.String(maxLength: 4000),
                            TriggerValue = c.String(maxLength: 4000),
                            Message = c.String(maxLength: 4000),
                            Priority = c.Int(nullable: false),
                            CreateTimeDate = c.DateTime(nullable: false),
                            UpdateTimeDate = c.DateTime(nullable: false),
                            Account = c.Int(nullable: false),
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
                            CreateTimeDate = c.DateTime(nullable: false),
                            UpdateTimeDate = c.DateTime(nullable: false),
                            Account = c.Int(nullable: false),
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
