/*
 * Lets dbo.Sucursal.IsDeleted hold null on upgrade, and makes it a required boolean again on
 * downgrade.
 */
namespace RelojChecador.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IsDeleted : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.Sucursal", "IsDeleted", c => c.Boolean());
        }
        
        public override void Down()
        {
            AlterColumn("dbo.Sucursal", "IsDeleted", c => c.Boolean(nullable: false));
        }
    }
}
