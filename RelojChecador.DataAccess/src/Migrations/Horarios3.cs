namespace RelojChecador.DataAccess.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class Horarios3 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Horarios3));
        
        string IMigrationMetadata.Id
        {
            get { return "201809082203159_Horarios3"; }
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
            DropForeignKey("dbo.Horario", "HorarioTipoId", "dbo.HorarioTipo");
            DropIndex("dbo.Horario", new[] { "HorarioTipoId" });
            AlterColumn("dbo.Horario", "HorarioTipoId", c => c.Int());
            CreateIndex("dbo.Horario", "HorarioTipoId");
            AddForeignKey("dbo.Horario", "HorarioTipoId", "dbo.HorarioTipo", "HorarioTipoId");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.Horario", "HorarioTipoId", "dbo.HorarioTipo");
            DropIndex("dbo.Horario", new[] { "HorarioTipoId" });
            AlterColumn("dbo.Horario", "HorarioTipoId", c => c.Int(nullable: false));
            CreateIndex("dbo.Horario", "HorarioTipoId");
            AddForeignKey("dbo.Horario", "HorarioTipoId", "dbo.HorarioTipo", "HorarioTipoId", cascadeDelete: true);
        }
    }
}
