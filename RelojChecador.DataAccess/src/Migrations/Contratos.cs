/*
 * Adds a dbo.Contrato table owned by a dbo.Cliente and gives dbo.Empleado an optional link to it.
 * Down undoes these steps in reverse dependency order.
 */
namespace RelojChecador.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Contratos : DbMigration
    {
        public override void Up()
        {
            // Each contract needs a ClienteId of up to 50 characters and a DomainIdentifier, while
            // Empleados and IsDeleted may be null.
            CreateTable(
                "dbo.Contrato",
                c => new
                    {
                        ContratoId = c.Int(nullable: false, identity: true),
                        ClienteId = c.String(nullable: false, maxLength: 50),
                        Empleados = c.Int(),
                        IsDeleted = c.Boolean(),
                        DomainIdentifier = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.ContratoId)
                .ForeignKey("dbo.Cliente", t => t.ClienteId)
                .Index(t => t.ClienteId);
            
            // Because the column is nullable, existing employees stay valid with no contract.
            AddColumn("dbo.Empleado", "ContratoId", c => c.Int());
            CreateIndex("dbo.Empleado", "ContratoId");
            AddForeignKey("dbo.Empleado", "ContratoId", "dbo.Contrato", "ContratoId");
        }
        
        public override void Down()
        {
            // Keys and indexes go before the column and table they depend on or reference.
            DropForeignKey("dbo.Empleado", "ContratoId", "dbo.Contrato");
            DropForeignKey("dbo.Contrato", "ClienteId", "dbo.Cliente");
            DropIndex("dbo.Empleado", new[] { "ContratoId" });
            DropIndex("dbo.Contrato", new[] { "ClienteId" });
            DropColumn("dbo.Empleado", "ContratoId");
            DropTable("dbo.Contrato");
        }
    }
}
