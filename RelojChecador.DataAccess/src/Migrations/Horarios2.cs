namespace RelojChecador.DataAccess.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class Horarios2 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Horarios2));
        
        string IMigrationMetadata.Id
        {
            get { return "201809082159175_Horarios2"; }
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
            CreateTable(
                "dbo.HorarioTipo",
                c => new
                    {
                        HorarioTipoId = c.Int(nullable: false, identity: true),
                        Nombre = c.String(),
                    })
                .PrimaryKey(t => t.HorarioTipoId);
            
            // Nullable, so rows already in Horario need no HorarioTipo for the foreign key.
            AddColumn("dbo.Horario", "HorarioTipoId", c => c.Int());
            CreateIndex("dbo.Horario", "HorarioTipoId");
            AddForeignKey("dbo.Horario", "HorarioTipoId", "dbo.HorarioTipo", "HorarioTipoId", cascadeDelete: true);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.Horario", "HorarioTipoId", "dbo.HorarioTipo");
            DropIndex("dbo.Horario", new[] { "HorarioTipoId" });
            DropColumn("dbo.Horario", "HorarioTipoId");
            DropTable("dbo.HorarioTipo");
        }
    }
}
