namespace RelojChecador.DataAccess.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class Horarios1 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Horarios1));
        
        string IMigrationMetadata.Id
        {
            get { return "201809082022309_Horarios1"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            AddColumn("dbo.Horario", "Notas", c => c.String());
            AddColumn("dbo.Horario", "EsEliminado", c => c.Boolean());
            AddColumn("dbo.Horario", "EsHorarioFlexible", c => c.Boolean());
            AlterColumn("dbo.Horario", "HoraEntrada", c => c.DateTime());
            AlterColumn("dbo.Horario", "HoraSalida", c => c.DateTime());
            DropColumn("dbo.Horario", "Descripcion");
            DropColumn("dbo.Horario", "IsFlexible");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Horario", "IsFlexible", c => c.Boolean());
            AddColumn("dbo.Horario", "Descripcion", c => c.String());
            AlterColumn("dbo.Horario", "HoraSalida", c => c.DateTime(nullable: false));
            AlterColumn("dbo.Horario", "HoraEntrada", c => c.DateTime(nullable: false));
            DropColumn("dbo.Horario", "EsHorarioFlexible");
            DropColumn("dbo.Horario", "EsEliminado");
            DropColumn("dbo.Horario", "Notas");
        }
    }
}
