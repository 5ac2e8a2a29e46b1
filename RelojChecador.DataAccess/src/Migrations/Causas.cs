/*
 * Makes the IsDeleted column of dbo.EmpleadoBajaTipo a nullable boolean on upgrade, and turns it
 * back into a required boolean on downgrade.
 */
namespace RelojChecador.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Causas : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.EmpleadoBajaTipo", "IsDeleted", c => c.Boolean());
        }
        
        public override void Down()
        {
            AlterColumn("dbo.EmpleadoBajaTipo", "IsDeleted", c => c.Boolean(nullable: false));
        }
    }
}
