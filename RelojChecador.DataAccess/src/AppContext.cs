/*
 * Defines the Entity Framework 6 context that the repositories in this document use to reach the
 * database, each creating one with the parameterless constructor inside a using block. The model
 * setup makes RowVersion a concurrency token on the versioned entities, stops deletes of a Cliente
 * from cascading, and keeps table names singular. The constructors also choose how the database is
 * created or upgraded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;
using RelojChecador.DataAccess.Migrations;
using RelojChecador.DataAccess.Entities;
using System.Data.Entity.Migrations;
// The Migrations namespace holds a migration class of the same name.
using EmpleadoAsistencia = RelojChecador.DataAccess.Entities.EmpleadoAsistencia;

namespace RelojChecador.DataAccess
{
    public class AppContext : DbContext
    {
        /// <summary>
        /// Uses the connection string named AppContext from configuration and applies any pending
        /// migrations through Configuration when the database is first used. Initializers are set
        /// per context type rather than per instance, so whichever constructor runs last decides
        /// the strategy for every AppContext.
        /// </summary>
        public AppContext() : base("name=AppContext")
        {
            Database.SetInitializer(new MigrateDatabaseToLatestVersion<AppContext, Configuration>());
        }

        /// <summary>
        /// connString may be a connection string name or a full connection string. This initializer
        /// creates the schema only when the database is missing and never runs migrations against
        /// an existing one.
        /// </summary>
        public AppContext(string connString) : base(connString)
        {
            Database.SetInitializer(new CreateDatabaseIfNotExists<AppContext>());
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // A rowversion column is set by the database on every write, and EF adds its original
            // value to the WHERE clause of UPDATE and DELETE. If the row changed after it was
            // loaded, SaveChanges throws DbUpdateConcurrencyException instead of overwriting it.
            modelBuilder.Entity<Empleado>()
                                .Property(s => s.RowVersion).IsRowVersion();

            modelBuilder.Entity<EmpleadoAsistencia>()
                         .Property(s => s.RowVersion).IsRowVersion();

            modelBuilder.Entity<EmpleadoHorario>()
                        .Property(s => s.RowVersion).IsRowVersion();

            modelBuilder.Entity<EmpleadoIncidencia>()
                        .Property(s => s.RowVersion).IsRowVersion();

            modelBuilder.Entity<Horario>()
                        .Property(s => s.RowVersion).IsRowVersion();

            modelBuilder.Entity<Sucursal>()
                        .Property(s => s.RowVersion).IsRowVersion();

            modelBuilder.Entity<Puesto>()
                        .Property(s => s.RowVersion).IsRowVersion();
            modelBuilder.Entity<Horario>()
                        .Property(s => s.RowVersion).IsRowVersion();

            modelBuilder.Entity<HorarioDetalle>()
                        .Property(s => s.RowVersion).IsRowVersion();

            // Each of these rows must reference a Cliente, and Cliente has no collection back to
            // them. With cascade off, deleting a Cliente that still has employees, branches or
            // positions fails in the database instead of removing them.
            modelBuilder.Entity<Empleado>().HasRequired(c => c.Cliente).WithMany().WillCascadeOnDelete(false);
            modelBuilder.Entity<Sucursal>().HasRequired(c => c.Cliente).WithMany().WillCascadeOnDelete(false);
            modelBuilder.Entity<Puesto>().HasRequired(c => c.Cliente).WithMany().WillCascadeOnDelete(false);

            // Table names come from the entity class names, so Empleado maps to a table named
            // Empleado rather than Empleadoes. The DbSet property names below do not set table
            // names.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();

            base.OnModelCreating(modelBuilder);
        }

       
        public DbSet<_CurrentAccountInfo> _CurrentAccountInfo { get; set; }
       
        public DbSet<Sucursal> Sucursales { get; set; }
        public DbSet<Municipio> Municipios { get; set; }
        public DbSet<Estado> Estados { get; set; }
        public DbSet<Pais> Paises { get; set; }


        public DbSet<Empleado> Empleados { get; set; }
        public DbSet<EmpleadoAsistencia> EmpleadoAsistencias { get; set; }
        public DbSet<Puesto> Puestos { get; set; }


        public DbSet<Horario> Horarios { get; set; }
        public DbSet<HorarioDetalle> HorarioDetalles { get; set; }
        public DbSet<TipoRepeticion> TipoRepeticiones { get; set; }
        public DbSet<HorarioTipo> HorarioTipos { get; set; }

        public DbSet<EmpleadoMovimientoTipo> EmpleadoMovimientoTipos { get; set; }
        public DbSet<EmpleadoIncidenciaTipo> EmpleadoIncidenciaTipos { get; set; }
        public DbSet<EmpleadoBajaTipo> EmpleadoBajaTipos { get; set; }

        public DbSet<EmpleadoIncidencia> EmpleadoIncidencias { get; set; }
        public DbSet<EmpleadoHorario> EmpleadoHorarios { get; set; }


        public DbSet<Cliente> Clientes { get; set; }
        public DbSet<Contrato> Contratos { get; set; }
        public DbSet<Grupo> Grupos { get; set; }
        public DbSet<Configuracion> Configuraciones { get; set; }

       
    }
}
