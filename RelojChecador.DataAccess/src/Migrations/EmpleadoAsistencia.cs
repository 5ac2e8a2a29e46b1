/*
 * Widens the primary key of dbo.EmpleadoAsistencia to include ClienteId, so one
 * EmpleadoAsistenciaId and AppId pair can repeat across clients. Down restores the two-column key.
 */
namespace RelojChecador.DataAccess.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class EmpleadoAsistencia : DbMigration
    {
        public override void Up()
        {
            // A table holds one primary key, so the old one goes first.
            DropPrimaryKey("dbo.EmpleadoAsistencia");
            AddPrimaryKey("dbo.EmpleadoAsistencia", new[] { "EmpleadoAsistenciaId", "AppId", "ClienteId" });
        }
        
        public override void Down()
        {
            DropPrimaryKey("dbo.EmpleadoAsistencia");
            AddPrimaryKey("dbo.EmpleadoAsistencia", new[] { "EmpleadoAsistenciaId", "AppId" });
        }
    }
}
