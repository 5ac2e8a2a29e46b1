/*
 * Adds a client-owned configuration table and group table, and lets each employee optionally
 * belong to a group; Down reverses it. Grupo must exist before Empleado can reference it, so its
 * table is created before the new column's foreign key.
 */
namespace RelojChecador.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Grupos : DbMigration
    {
        public override void Up()
        {
            // Configuracion and Grupo rows are deleted with their client through cascade delete.
            CreateTable(
                "dbo.Configuracion",
                c => new
                    {
                        ConfiguracionId = c.Int(nullable: false, identity: true),
                        TiempoDescanso = c.Single(),
                        ClienteId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.ConfiguracionId)
                .ForeignKey("dbo.Cliente", t => t.ClienteId, cascadeDelete: true)
                .Index(t => t.ClienteId);
            
            CreateTable(
                "dbo.Grupo",
                c => new
                    {
                        GrupoId = c.Int(nullable: false, identity: true),
                        Nombre = c.String(),
                        Eliminado = c.Boolean(),
                        ClienteId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.GrupoId)
                .ForeignKey("dbo.Cliente", t => t.ClienteId, cascadeDelete: true)
                .Index(t => t.ClienteId);
            
            // The column is nullable, so existing employee rows need no group when the migration
            // runs.
            AddColumn("dbo.Empleado", "GrupoId", c => c.Int());
            CreateIndex("dbo.Empleado", "GrupoId");
            AddForeignKey("dbo.Empleado", "GrupoId", "dbo.Grupo", "GrupoId");
        }
        
        public override void Down()
        {
            // Foreign keys are dropped before the indexes, column and tables they depend on,
            // reversing the order used in Up.
            DropForeignKey("dbo.Empleado", "GrupoId", "dbo.Grupo");
            DropForeignKey("dbo.Grupo", "ClienteId", "dbo.Cliente");
            DropForeignKey("dbo.Configuracion", "ClienteId", "dbo.Cliente");
            DropIndex("dbo.Grupo", new[] { "ClienteId" });
            DropIndex("dbo.Empleado", new[] { "GrupoId" });
            DropIndex("dbo.Configuracion", new[] { "ClienteId" });
            DropColumn("dbo.Empleado", "GrupoId");
            DropTable("dbo.Grupo");
            DropTable("dbo.Configuracion");
        }
    }
}
