/*
 * Builds the first version of the database schema out of Entity Framework 6 migration operations.
 * Up creates fifteen tables with their primary keys, foreign keys and indexes, and Down removes
 * all of them again. Most tables link to dbo.Cliente through a Guid ClienteId column. Attendance,
 * schedule-assignment and incident rows also link to dbo.Empleado, which in turn points at lookup
 * tables for positions, states, municipalities and countries. The migrator calls Up when the
 * database moves to this migration and Down when it is rolled back below it, using the id and
 * model snapshot from the other half of this partial class.
 */
namespace RelojChecador.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Initial : DbMigration
    {
        /// <summary>
        /// Each CreateTable call records operations for the migrator rather than running SQL on the
        /// spot, and the chained PrimaryKey, ForeignKey and Index calls attach to the table just
        /// declared. A column built without a nullable argument, such as c.String() or
        /// c.DateTime(), becomes a nullable column, and a string without maxLength becomes
        /// nvarchar(max) on SQL Server.
        /// </summary>
        public override void Up()
        {
            // Stands alone, with no foreign keys in either direction. The identity key lets the
            // database number rows itself. AccountGUID is required while ApplicationGUID may be
            // null.
            CreateTable(
                "dbo._CurrentAccountInfo",
                c => new
                    {
                        _CurrentAccountInfoId = c.Int(nullable: false, identity: true),
                        UserName = c.String(),
                        AccountGUID = c.Guid(nullable: false),
                        ApplicationGUID = c.Guid(),
                        CreateDate = c.DateTime(),
                        ModifyDate = c.DateTime(),
                        Name = c.String(),
                    })
                .PrimaryKey(t => t._CurrentAccountInfoId);
            
            // The key is a Guid with neither identity nor a default value, so code inserting a
            // Cliente must supply it. Deleting a Cliente cascades to its attendance,
            // schedule-assignment, incident and Horario rows. It is refused while Empleado,
            // Puesto, Sucursal or EmpleadoBajaTipo rows still point at it, because those foreign
            // keys are declared without cascade.
            CreateTable(
                "dbo.Cliente",
                c => new
                    {
                        ClienteId = c.Guid(nullable: false),
                        Nombre = c.String(),
                        RazonSocial = c.String(),
                        RFC = c.String(),
                        ClaveServicio = c.String(),
                        Activo = c.Boolean(nullable: false),
                        Bloqueado = c.Boolean(nullable: false),
                        Nominas = c.String(),
                        Plazas = c.String(),
                        ClaveTipoAplica = c.Int(nullable: false),
                        CreateDate = c.DateTime(),
                        CreateUser = c.Int(nullable: false),
                        ModifyUser = c.Int(nullable: false),
                        EliminarTablasCalculo = c.Int(nullable: false),
                        Demo = c.Int(nullable: false),
                        ModifyDate = c.DateTime(),
                        Celular = c.String(),
                        CorreoElectronico = c.String(),
                        ContactoUser = c.String(),
                        ContactoPassword = c.String(),
                        AccountGUID = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.ClienteId);
            
            // The key is the pair (EmpleadoAsistenciaId, AccountGUID), so finding one row by key
            // takes both values. All four foreign keys cascade: deleting a Cliente, Empleado,
            // movement type or Sucursal also deletes the attendance rows that use it.
            // AppCreateTimestamp is a rowversion column that SQL Server fills and changes on every
            // insert and update, so the application never writes it.
            CreateTable(
                "dbo.EmpleadoAsistencia",
                c => new
                    {
                        EmpleadoAsistenciaId = c.Int(nullable: false, identity: true),
                        ClienteId = c.Guid(nullable: false),
                        EmpleadoId = c.Int(nullable: false),
                        EmpleadoMovimientoTipoId = c.Int(nullable: false),
                        SucursalId = c.Int(nullable: false),
                        Fecha = c.DateTime(nullable: false),
                        HoraEvento = c.Int(nullable: false),
                        AppCreateTimestamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        AccountGUID = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => new { t.EmpleadoAsistenciaId, t.AccountGUID })
                .ForeignKey("dbo.Cliente", t => t.ClienteId, cascadeDelete: true)
                .ForeignKey("dbo.Empleado", t => t.EmpleadoId, cascadeDelete: true)
                .ForeignKey("dbo.EmpleadoMovimientoTipo", t => t.EmpleadoMovimientoTipoId, cascadeDelete: true)
                .ForeignKey("dbo.Sucursal", t => t.SucursalId, cascadeDelete: true)
                .Index(t => t.SucursalId)
                .Index(t => t.EmpleadoId)
                .Index(t => t.EmpleadoMovimientoTipoId)
                .Index(t => t.ClienteId);
            
            // None of these foreign keys cascade, so a Cliente, Estado, Municipio or Puesto that
            // some employee references cannot be deleted. Municipio is referenced twice, once
            // through MunicipioId and once through LugarNacimientoId, and all the lookup columns
            // are nullable, so an employee may have none of them. Sexo, EstadoCivil, Rfc and IMSS
            // are fixed-length nchar columns, so a shorter value comes back padded with trailing
            // spaces: for example, a 12-character Rfc is read back as 13 characters. Values longer
            // than a maxLength are rejected by SQL Server on write. The int Sucursal column has no
            // foreign key, unlike the SucursalId columns in other tables.
            CreateTable(
                "dbo.Empleado",
                c => new
                    {
                        EmpleadoId = c.Int(nullable: false, identity: true),
                        ClienteId = c.Guid(nullable: false),
                        NumEmpleado = c.Double(),
                        NumTarjeta = c.Double(),
                        Nombre = c.String(maxLength: 255),
                        Paterno = c.String(maxLength: 255),
                        Materno = c.String(maxLength: 255),
                        PuestoId = c.Int(),
                        Ingreso = c.DateTime(),
                        ReIngreso = c.Int(nullable: false),
                        AntigRem = c.DateTime(),
                        AntigGlob = c.DateTime(),
                        MesesAntig = c.Int(),
                        DiasAntig = c.Int(),
                        Baja = c.DateTime(),
                        MotivoBaja = c.String(maxLength: 255),
                        FechaNacimiento = c.DateTime(),
                        EstadoNacimientoId = c.Int(),
                        LugarNacimientoId = c.Int(),
                        Sexo = c.String(maxLength: 1, fixedLength: true),
                        EstadoCivil = c.String(maxLength: 1, fixedLength: true),
                        Rfc = c.String(maxLength: 13, fixedLength: true),
                        Curp = c.String(),
                        Domicilio1 = c.String(maxLength: 255),
                        Domicilio2 = c.String(maxLength: 255),
                        Colonia = c.String(maxLength: 255),
                        MunicipioId = c.Int(),
                        CP = c.String(maxLength: 255),
                        Telefono1 = c.String(maxLength: 255),
                        Telefono2 = c.String(maxLength: 255),
                        IMSS = c.String(maxLength: 16, fixedLength: true),
                        Fonacot = c.String(maxLength: 255),
                        CentroCosto1 = c.String(maxLength: 255),
                        CentroCosto2 = c.String(maxLength: 255),
                        Sueldo = c.Int(nullable: false),
                        FechaAntigSindical = c.DateTime(),
                        IngresoPrimerEmpleo = c.DateTime(),
                        VacacionesAntigedad = c.DateTime(),
                        HorariosRotan = c.Boolean(nullable: false),
                        AplicaSetenta = c.Boolean(nullable: false),
                        Sindicalizado = c.Boolean(nullable: false),
                        EsOficial = c.Boolean(nullable: false),
                        EsEventual = c.Boolean(nullable: false),
                        Sucursal = c.Int(nullable: false),
                        CreateDate = c.DateTime(),
                        CreateUser = c.Int(nullable: false),
                        ModifyUser = c.Int(nullable: false),
                        Activo = c.Boolean(nullable: false),
                        ModifyDate = c.DateTime(),
                        AppCreateTimestamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        AccountGUID = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.EmpleadoId)
                .ForeignKey("dbo.Cliente", t => t.ClienteId)
                .ForeignKey("dbo.Estado", t => t.EstadoNacimientoId)
                .ForeignKey("dbo.Municipio", t => t.LugarNacimientoId)
                .ForeignKey("dbo.Municipio", t => t.MunicipioId)
                .ForeignKey("dbo.Puesto", t => t.PuestoId)
                .Index(t => t.ClienteId)
                .Index(t => t.MunicipioId)
                .Index(t => t.EstadoNacimientoId)
                .Index(t => t.LugarNacimientoId)
                .Index(t => t.PuestoId);
            
            // PaisId is required and its foreign key has no cascade, so a Pais that still has
            // states cannot be deleted.
            CreateTable(
                "dbo.Estado",
                c => new
                    {
                        EstadoId = c.Int(nullable: false, identity: true),
                        Nombre = c.String(),
                        PaisId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.EstadoId)
                .ForeignKey("dbo.Pais", t => t.PaisId)
                .Index(t => t.PaisId);
            
            // Sits at the top of the chain Pais to Estado to Municipio and has no foreign keys of
            // its own.
            CreateTable(
                "dbo.Pais",
                c => new
                    {
                        PaisId = c.Int(nullable: false, identity: true),
                        Nombre = c.String(),
                    })
                .PrimaryKey(t => t.PaisId);
            
            // EstadoId is required, so every municipality belongs to exactly one state. Empleado
            // references this table in two separate columns.
            CreateTable(
                "dbo.Municipio",
                c => new
                    {
                        MunicipioId = c.Int(nullable: false, identity: true),
                        Nombre = c.String(),
                        EstadoId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.MunicipioId)
                .ForeignKey("dbo.Estado", t => t.EstadoId)
                .Index(t => t.EstadoId);
            
            // Holds positions per client. ClienteId is required and has no cascade, so a client's
            // positions must be removed before the client can be deleted.
            CreateTable(
                "dbo.Puesto",
                c => new
                    {
                        PuestoId = c.Int(nullable: false, identity: true),
                        Nombre = c.String(),
                        AppCreateTimestamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        ClienteId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.PuestoId)
                .ForeignKey("dbo.Cliente", t => t.ClienteId)
                .Index(t => t.ClienteId);
            
            // A lookup table with no client column. Deleting a type cascades to every attendance
            // row that uses it.
            CreateTable(
                "dbo.EmpleadoMovimientoTipo",
                c => new
                    {
                        EmpleadoMovimientoTipoId = c.Int(nullable: false, identity: true),
                        Nombre = c.String(),
                    })
                .PrimaryKey(t => t.EmpleadoMovimientoTipoId);
            
            // Holds branches per client. Deleting a branch cascades to its attendance and
            // schedule-assignment rows. A Cliente that still has branches cannot be deleted,
            // because this foreign key has no cascade.
            CreateTable(
                "dbo.Sucursal",
                c => new
                    {
                        SucursalId = c.Int(nullable: false, identity: true),
                        Nombre = c.String(),
                        Activo = c.Boolean(nullable: false),
                        AppCreateTimestamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        ClienteId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.SucursalId)
                .ForeignKey("dbo.Cliente", t => t.ClienteId)
                .Index(t => t.ClienteId);
            
            // ClienteId is a nullable Guid, so a row may belong to no client. The foreign key is
            // checked only when a value is present. No table in this migration references
            // EmpleadoBajaTipo.
            CreateTable(
                "dbo.EmpleadoBajaTipo",
                c => new
                    {
                        EmpleadoBajaTipoId = c.Int(nullable: false, identity: true),
                        Nombre = c.String(),
                        Recontratable = c.Boolean(nullable: false),
                        ClienteId = c.Guid(),
                    })
                .PrimaryKey(t => t.EmpleadoBajaTipoId)
                .ForeignKey("dbo.Cliente", t => t.ClienteId)
                .Index(t => t.ClienteId);
            
            // Assigns an employee to a branch and a HorarioId for the range FechaInicio to
            // FechaFin, and both dates are required. HorarioId gets neither a foreign key nor an
            // index here, so the database does not check it against Horario, whose key also
            // includes AccountGUID. Unlike the attendance and incident tables, the key is the
            // identity column alone.
            CreateTable(
                "dbo.EmpleadoHorario",
                c => new
                    {
                        EmpleadoHorarioId = c.Int(nullable: false, identity: true),
                        EmpleadoId = c.Int(nullable: false),
                        SucursalId = c.Int(nullable: false),
                        HorarioId = c.Int(nullable: false),
                        FechaInicio = c.DateTime(nullable: false),
                        FechaFin = c.DateTime(nullable: false),
                        AppCreateTimestamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        ClienteId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.EmpleadoHorarioId)
                .ForeignKey("dbo.Cliente", t => t.ClienteId, cascadeDelete: true)
                .ForeignKey("dbo.Empleado", t => t.EmpleadoId, cascadeDelete: true)
                .ForeignKey("dbo.Sucursal", t => t.SucursalId, cascadeDelete: true)
                .Index(t => t.SucursalId)
                .Index(t => t.EmpleadoId)
                .Index(t => t.ClienteId);
            
            // Like attendance, the key is the pair (EmpleadoIncidenciaId, AccountGUID). Deleting a
            // Cliente or Empleado cascades to these rows. The foreign key to the incident type has
            // no cascade, so a type still in use cannot be deleted.
            CreateTable(
                "dbo.EmpleadoIncidencia",
                c => new
                    {
                        EmpleadoIncidenciaId = c.Int(nullable: false, identity: true),
                        ClienteId = c.Guid(nullable: false),
                        EmpleadoId = c.Int(nullable: false),
                        FechaIncidencia = c.DateTime(nullable: false),
                        EmpleadoIncidenciaTipoId = c.Int(nullable: false),
                        Cuantia = c.Int(nullable: false),
                        AppCreateTimestamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        AccountGUID = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => new { t.EmpleadoIncidenciaId, t.AccountGUID })
                .ForeignKey("dbo.Cliente", t => t.ClienteId, cascadeDelete: true)
                .ForeignKey("dbo.Empleado", t => t.EmpleadoId, cascadeDelete: true)
                .ForeignKey("dbo.EmpleadoIncidenciaTipo", t => t.EmpleadoIncidenciaTipoId)
                .Index(t => t.EmpleadoId)
                .Index(t => t.EmpleadoIncidenciaTipoId)
                .Index(t => t.ClienteId);
            
            // A lookup table with no client column, referenced only by EmpleadoIncidencia.
            CreateTable(
                "dbo.EmpleadoIncidenciaTipo",
                c => new
                    {
                        EmpleadoIncidenciaTipoId = c.Int(nullable: false, identity: true),
                        Nombre = c.String(),
                    })
                .PrimaryKey(t => t.EmpleadoIncidenciaTipoId);
            
            // The key is the pair (HorarioId, AccountGUID). Shift entry and exit are stored as
            // full DateTime values and are required, while HorasCalculo and TwoDaysByWeek are
            // nullable doubles. Deleting the owning Cliente cascades to its schedules.
            CreateTable(
                "dbo.Horario",
                c => new
                    {
                        HorarioId = c.Int(nullable: false, identity: true),
                        ClienteId = c.Guid(nullable: false),
                        Nombre = c.String(),
                        IdentificadorUnico = c.String(),
                        HoraEntradaTurno = c.DateTime(nullable: false),
                        HoraSalidaTurno = c.DateTime(nullable: false),
                        HorasCalculo = c.Double(),
                        TwoDaysByWeek = c.Double(),
                        CheckSunday = c.Boolean(nullable: false),
                        AppCreateTimestamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        AccountGUID = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => new { t.HorarioId, t.AccountGUID })
                .ForeignKey("dbo.Cliente", t => t.ClienteId, cascadeDelete: true)
                .Index(t => t.ClienteId);
            
        }
        
        /// <summary>
        /// The order matters. Foreign keys go first, because SQL Server refuses to drop a table
        /// that a foreign key still references. Indexes and then tables follow. Each call names the
        /// dependent table, the column and the principal table exactly as Up declared them.
        /// </summary>
        public override void Down()
        {
            // EF derives each constraint name from the dependent table, principal table and
            // column, the same way it named them in Up, so changing any of these three arguments
            // would miss the constraint Up created.
            DropForeignKey("dbo.Horario", "ClienteId", "dbo.Cliente");
            DropForeignKey("dbo.EmpleadoIncidencia", "EmpleadoIncidenciaTipoId", "dbo.EmpleadoIncidenciaTipo");
            DropForeignKey("dbo.EmpleadoIncidencia", "EmpleadoId", "dbo.Empleado");
            DropForeignKey("dbo.EmpleadoIncidencia", "ClienteId", "dbo.Cliente");
            DropForeignKey("dbo.EmpleadoHorario", "SucursalId", "dbo.Sucursal");
            DropForeignKey("dbo.EmpleadoHorario", "EmpleadoId", "dbo.Empleado");
            DropForeignKey("dbo.EmpleadoHorario", "ClienteId", "dbo.Cliente");
            DropForeignKey("dbo.EmpleadoBajaTipo", "ClienteId", "dbo.Cliente");
            DropForeignKey("dbo.EmpleadoAsistencia", "SucursalId", "dbo.Sucursal");
            // Sucursal's own link to Cliente is dropped in between the attendance links. This
            // works because the order among foreign-key drops does not matter; only that all of
            // them come before the tables.
            DropForeignKey("dbo.Sucursal", "ClienteId", "dbo.Cliente");
            DropForeignKey("dbo.EmpleadoAsistencia", "EmpleadoMovimientoTipoId", "dbo.EmpleadoMovimientoTipo");
            DropForeignKey("dbo.Empleado", "PuestoId", "dbo.Puesto");
            DropForeignKey("dbo.Puesto", "ClienteId", "dbo.Cliente");
            DropForeignKey("dbo.Empleado", "MunicipioId", "dbo.Municipio");
            DropForeignKey("dbo.Empleado", "LugarNacimientoId", "dbo.Municipio");
            DropForeignKey("dbo.Municipio", "EstadoId", "dbo.Estado");
            DropForeignKey("dbo.Empleado", "EstadoNacimientoId", "dbo.Estado");
            DropForeignKey("dbo.Estado", "PaisId", "dbo.Pais");
            DropForeignKey("dbo.Empleado", "ClienteId", "dbo.Cliente");
            DropForeignKey("dbo.EmpleadoAsistencia", "EmpleadoId", "dbo.Empleado");
            DropForeignKey("dbo.EmpleadoAsistencia", "ClienteId", "dbo.Cliente");
            // Index names come from the column list, the same way as in Up, so each array must
            // match the columns given to Index there.
            DropIndex("dbo.Horario", new[] { "ClienteId" });
            DropIndex("dbo.EmpleadoIncidencia", new[] { "ClienteId" });
            DropIndex("dbo.EmpleadoIncidencia", new[] { "EmpleadoIncidenciaTipoId" });
            DropIndex("dbo.EmpleadoIncidencia", new[] { "EmpleadoId" });
            DropIndex("dbo.EmpleadoHorario", new[] { "ClienteId" });
            DropIndex("dbo.EmpleadoHorario", new[] { "EmpleadoId" });
            DropIndex("dbo.EmpleadoHorario", new[] { "SucursalId" });
            DropIndex("dbo.EmpleadoBajaTipo", new[] { "ClienteId" });
            DropIndex("dbo.Sucursal", new[] { "ClienteId" });
            DropIndex("dbo.Puesto", new[] { "ClienteId" });
            DropIndex("dbo.Municipio", new[] { "EstadoId" });
            DropIndex("dbo.Estado", new[] { "PaisId" });
            // Empleado has five single-column indexes, one per foreign-key column, and each is
            // dropped separately.
            DropIndex("dbo.Empleado", new[] { "ClienteId" });
            DropIndex("dbo.Empleado", new[] { "MunicipioId" });
            DropIndex("dbo.Empleado", new[] { "EstadoNacimientoId" });
            DropIndex("dbo.Empleado", new[] { "LugarNacimientoId" });
            DropIndex("dbo.Empleado", new[] { "PuestoId" });
            DropIndex("dbo.EmpleadoAsistencia", new[] { "ClienteId" });
            DropIndex("dbo.EmpleadoAsistencia", new[] { "EmpleadoMovimientoTipoId" });
            DropIndex("dbo.EmpleadoAsistencia", new[] { "EmpleadoId" });
            DropIndex("dbo.EmpleadoAsistencia", new[] { "SucursalId" });
            // By this point every foreign key is gone, so the tables can be dropped in any order
            // without a constraint error.
            DropTable("dbo.Horario");
            DropTable("dbo.EmpleadoIncidenciaTipo");
            DropTable("dbo.EmpleadoIncidencia");
            DropTable("dbo.EmpleadoHorario");
            DropTable("dbo.EmpleadoBajaTipo");
            DropTable("dbo.Sucursal");
            DropTable("dbo.EmpleadoMovimientoTipo");
            DropTable("dbo.Puesto");
            DropTable("dbo.Municipio");
            DropTable("dbo.Pais");
            DropTable("dbo.Estado");
            // Dropping Empleado also discards its rowversion and fixed-length columns. Rows that
            // cascaded from it are already gone, because their tables were dropped above.
            DropTable("dbo.Empleado");
            DropTable("dbo.EmpleadoAsistencia");
            DropTable("dbo.Cliente");
            // _CurrentAccountInfo never took part in any foreign key, so dropping it last or first
            // makes no difference.
            DropTable("dbo._CurrentAccountInfo");
        }
    }
}
