/*
 * Removes the identity property from dbo.EmpleadoHorario.SucursalId on upgrade and restores it on
 * downgrade. The column stays a required foreign key to dbo.Sucursal.
 */
namespace RelojChecador.DataAccess.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Horarios : DbMigration
    {
        public override void Up()
        {
            // The foreign key and index are dropped before the alter and rebuilt after it, because
            // they depend on the column being changed.
            DropForeignKey("dbo.EmpleadoHorario", "SucursalId", "dbo.Sucursal");
            DropIndex("dbo.EmpleadoHorario", new[] { "SucursalId" });
            AlterColumn("dbo.EmpleadoHorario", "SucursalId", c => c.Int(nullable: false));
            CreateIndex("dbo.EmpleadoHorario", "SucursalId");
            AddForeignKey("dbo.EmpleadoHorario", "SucursalId", "dbo.Sucursal", "SucursalId");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.EmpleadoHorario", "SucursalId", "dbo.Sucursal");
            DropIndex("dbo.EmpleadoHorario", new[] { "SucursalId" });
            // Down follows the same order, differing only in adding identity back.
            AlterColumn("dbo.EmpleadoHorario", "SucursalId", c => c.Int(nullable: false, identity: true));
            CreateIndex("dbo.EmpleadoHorario", "SucursalId");
            AddForeignKey("dbo.EmpleadoHorario", "SucursalId", "dbo.Sucursal", "SucursalId");
        }
    }
}
