/*
 * Moves the database schema forward for schedules, employee login and configuration, and can move
 * it back. Up adds the HorarioDetalle and TipoRepeticion tables, new nullable columns, indexes and
 * foreign keys, then drops the old Horario columns. Down undoes these steps, removing dependencies
 * before the objects they rely on. Entity Framework runs both methods through DbMigration, pairing
 * this class with the metadata half that supplies the migration Id and target model.
 */
namespace RelojChecador.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class LoguearUsuario : DbMigration
    {
        public override void Up()
        {
            // Each detail row links a Horario to a Cliente. Both keys are nullable, but deleting a
            // Cliente cascades to its detail rows while deleting a Horario does not. SQL Server
            // sets the rowversion Timestamp on every write. Guid has no default, so inserts must
            // supply it.
            CreateTable(
                "dbo.HorarioDetalle",
                c => new
                    {
                        HorarioDetalleId = c.Int(nullable: false, identity: true),
                        HorarioId = c.Int(),
                        ClienteId = c.Int(),
                        FechaModificacion = c.DateTime(),
                        FechaCreacion = c.DateTime(),
                        Timestamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        Guid = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.HorarioDetalleId)
                .ForeignKey("dbo.Cliente", t => t.ClienteId, cascadeDelete: true)
                .ForeignKey("dbo.Horario", t => t.HorarioId)
                .Index(t => t.HorarioId)
                .Index(t => t.ClienteId);
            
            // This table must exist before the Horario foreign key added further down, which
            // points to it.
            CreateTable(
                "dbo.TipoRepeticion",
                c => new
                    {
                        TipoRepeticionId = c.Int(nullable: false, identity: true),
                        Descripcion = c.String(),
                    })
                .PrimaryKey(t => t.TipoRepeticionId);
            
            // Every added column is nullable, so existing rows simply receive NULL and no default
            // value is needed.
            AddColumn("dbo.Configuracion", "TiempoUltimaEntrada", c => c.Int());
            AddColumn("dbo.Configuracion", "FrecuenciaActualizacionSucursales", c => c.Int());
            AddColumn("dbo.Configuracion", "HorasDuracionMaximaTurno", c => c.Int());
            AddColumn("dbo.Configuracion", "LoguearConCodigoEan", c => c.Boolean());
            AddColumn("dbo.Configuracion", "SucursalId", c => c.Int());
            AddColumn("dbo.Empleado", "Usuario", c => c.String());
            AddColumn("dbo.Empleado", "Contrasenia", c => c.String());
            AddColumn("dbo.Horario", "EsActivo", c => c.Boolean());
            AddColumn("dbo.Horario", "FechaVigenciaInicio", c => c.DateTime());
            AddColumn("dbo.Horario", "FechaVigenciaFin", c => c.DateTime());
            AddColumn("dbo.Horario", "TipoRepeticionId", c => c.Int());
            // Changes the column from Single to Int, so fractional minutes can no longer be
            // stored. Down turns it back into Single but cannot restore any fraction lost here.
            AlterColumn("dbo.Configuracion", "MinutosParaRetardo", c => c.Int());
            // Each index is created before the foreign key that uses the same column.
            CreateIndex("dbo.Configuracion", "SucursalId");
            CreateIndex("dbo.Horario", "TipoRepeticionId");
            AddForeignKey("dbo.Configuracion", "SucursalId", "dbo.Sucursal", "SucursalId");
            AddForeignKey("dbo.Horario", "TipoRepeticionId", "dbo.TipoRepeticion", "TipoRepeticionId");
            // The old Horario columns are removed together with their data. Down re-adds them only
            // as empty nullable columns.
            DropColumn("dbo.Horario", "HoraEntrada");
            DropColumn("dbo.Horario", "HoraSalida");
            DropColumn("dbo.Horario", "NumeroMinimoHoras");
            DropColumn("dbo.Horario", "NumeroMaximoHoras");
            DropColumn("dbo.Horario", "EsEliminado");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Horario", "EsEliminado", c => c.Boolean());
            AddColumn("dbo.Horario", "NumeroMaximoHoras", c => c.Double());
            AddColumn("dbo.Horario", "NumeroMinimoHoras", c => c.Double());
            AddColumn("dbo.Horario", "HoraSalida", c => c.DateTime());
            AddColumn("dbo.Horario", "HoraEntrada", c => c.DateTime());
            // Foreign keys are dropped first, then indexes, then columns, so nothing still depends
            // on what is removed. TipoRepeticion can only be dropped after the Horario key that
            // points to it is gone.
            DropForeignKey("dbo.HorarioDetalle", "HorarioId", "dbo.Horario");
            DropForeignKey("dbo.Horario", "TipoRepeticionId", "dbo.TipoRepeticion");
            DropForeignKey("dbo.HorarioDetalle", "ClienteId", "dbo.Cliente");
            DropForeignKey("dbo.Configuracion", "SucursalId", "dbo.Sucursal");
            DropIndex("dbo.Horario", new[] { "TipoRepeticionId" });
            DropIndex("dbo.HorarioDetalle", new[] { "ClienteId" });
            DropIndex("dbo.HorarioDetalle", new[] { "HorarioId" });
            DropIndex("dbo.Configuracion", new[] { "SucursalId" });
            AlterColumn("dbo.Configuracion", "MinutosParaRetardo", c => c.Single());
            DropColumn("dbo.Horario", "TipoRepeticionId");
            DropColumn("dbo.Horario", "FechaVigenciaFin");
            DropColumn("dbo.Horario", "FechaVigenciaInicio");
            DropColumn("dbo.Horario", "EsActivo");
            DropColumn("dbo.Empleado", "Contrasenia");
            DropColumn("dbo.Empleado", "Usuario");
            DropColumn("dbo.Configuracion", "SucursalId");
            DropColumn("dbo.Configuracion", "LoguearConCodigoEan");
            DropColumn("dbo.Configuracion", "HorasDuracionMaximaTurno");
            DropColumn("dbo.Configuracion", "FrecuenciaActualizacionSucursales");
            DropColumn("dbo.Configuracion", "TiempoUltimaEntrada");
            // Dropping these tables discards all HorarioDetalle and TipoRepeticion rows.
            DropTable("dbo.TipoRepeticion");
            DropTable("dbo.HorarioDetalle");
        }
    }
}
