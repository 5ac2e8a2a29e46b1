/*
 * Checks the kiosk's entity-to-model mappings and its error log without a database: EmpleadoModel
 * and EmpleadoAsistenciaModel are converted from an entity and back, and Log.WriteErrorLog is
 * called with a message and with an exception, then read from disk.
 */
using System;
using System.IO;
using RelojChecador.DataAccess.Entities;
using RelojChecador.Logger;
using RelojChecador.Models;
using Xunit;

namespace RelojChecador.Tests
{
    /// <summary>
    /// The kiosk's models and logger, which run without WPF or a database.
    /// </summary>
    public class ModelosTests
    {
        [Fact]
        public void EmpleadoModel_IdaYVuelta_ConservaEsActivo()
        {
            // EsActivo is false so the round trip shows it is carried over and not reset to a
            // default.
            var entidad = new Empleado { EmpleadoId = 7, Codigo = 2051234567890, Nombre = "Ana", ApellidoPaterno = "López", ApellidoMaterno = "Ruiz", EsActivo = false };

            var modelo = EmpleadoModel.ToModel(entidad);
            var vuelta = modelo.ToEntity();

            // NombreCompleto joins the first name and both surnames with single spaces; ToModel of
            // null yields null rather than throwing.
            Assert.Equal("Ana López Ruiz", modelo.NombreCompleto);
            Assert.Equal(7, vuelta.EmpleadoId);
            Assert.Equal(2051234567890, vuelta.Codigo);
            Assert.Equal("Ana", vuelta.Nombre);
            Assert.False(vuelta.EsActivo);
            Assert.Null(EmpleadoModel.ToModel(null));
        }

        [Fact]
        public void EmpleadoAsistenciaModel_Mapeo_CopiaIdsHoraYTipo()
        {
            var hora = new DateTime(2026, 12, 1, 8, 30, 0);
            var entidad = new EmpleadoAsistencia { EmpleadoAsistenciaId = 3, Hora = hora, SucursalId = 2, EmpleadoId = 7, EmpleadoMovimientoTipoId = (int)Tipo.Salida };

            var modelo = EmpleadoAsistenciaModel.ToModel(entidad);
            var vuelta = modelo.ToEntity();

            // The model renames fields: EmpleadoAsistenciaId becomes Id and
            // EmpleadoMovimientoTipoId becomes TipoMovimientoId, and ToEntity maps them back.
            Assert.Equal(3, modelo.Id);
            Assert.Equal((int)Tipo.Salida, modelo.TipoMovimientoId);
            Assert.Equal(hora, vuelta.Hora);
            Assert.Equal(2, vuelta.SucursalId);
            Assert.Equal(7, vuelta.EmpleadoId);
            Assert.Equal(3, vuelta.EmpleadoAsistenciaId);
        }

        [Fact]
        public void Log_EscribeMensajeYExcepcionEnLogFile()
        {
            // A new Guid marks this run's lines, so the assertions match them whatever else the
            // file holds.
            var marca = Guid.NewGuid().ToString();

            Log.WriteErrorLog("mensaje " + marca);
            try
            {
                throw new InvalidOperationException("error " + marca);
            }
            catch (InvalidOperationException ex)
            {
                Log.WriteErrorLog(ex);
            }

            var contenido = LeerLog();
            Assert.Contains("mensaje " + marca, contenido);
            Assert.Contains("error " + marca, contenido);
        }

        /// <summary>
        /// The log path joins the base folder and "\LogFile.txt"; on Windows or with MONO_IOMAP
        /// that is LogFile.txt, elsewhere a file whose name starts with the backslash.
        /// </summary>
        private static string LeerLog()
        {
            var carpeta = AppDomain.CurrentDomain.BaseDirectory;
            var texto = string.Empty;
            // Both candidate paths are read and their text joined; where they name the same file,
            // its text is simply read twice, which Contains tolerates.
            foreach (var ruta in new[] { carpeta + "\\" + "LogFile.txt", Path.Combine(carpeta, "LogFile.txt") })
            {
                if (File.Exists(ruta))
                {
                    texto += File.ReadAllText(ruta);
                }
            }
            // If neither file exists, the result is empty and both Contains checks fail.
            return texto;
        }
    }
}
