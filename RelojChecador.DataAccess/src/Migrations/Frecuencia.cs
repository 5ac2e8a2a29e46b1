/*
 * Adds a required integer column FrencuenciaActualizacion to dbo._CurrentAccountInfo, and Down
 * drops it again.
 */
namespace RelojChecador.DataAccess.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Frecuencia : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo._CurrentAccountInfo", "FrencuenciaActualizacion", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo._CurrentAccountInfo", "FrencuenciaActualizacion");
        }
    }
}
