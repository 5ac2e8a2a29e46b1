/*
 * Provisions Microsoft Sync Framework scopes on a central SQL database and on a local one, then
 * synchronizes them per client. The calls need an order. CreateScopeTemplates builds filtered
 * templates and one unfiltered shared scope on the central database. CreateScopesForClientId turns
 * each template into a scope named "<clienteId>_<template>" with the filter value set.
 * CreateLocalScopes reads those scope descriptions from the central database and provisions
 * matching local scopes. Synchronize then runs a session for one scope name, and UpdateScope
 * rewrites an already provisioned scope or template by editing the script the library generates.
 */
namespace RelojChecador.SyncFramework
{
    using Microsoft.Synchronization;
    using Microsoft.Synchronization.Data;
    using Microsoft.Synchronization.Data.SqlServer;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Handler shape for SyncCompleted; Synchronize raises it with this instance as sender and an
    /// empty EventArgs.
    /// </summary>
    public delegate void SyncEventHandler(object sender, EventArgs e);

    public class SqlSync
    {
        /// <summary>
        /// Raised only after a synchronization finishes without throwing; when Synchronize catches
        /// an exception before reaching it, no handler is called.
        /// </summary>
        public event SyncEventHandler SyncCompleted;

        /// <summary>
        /// Connection string for the central database holding templates and per-client scopes;
        /// CreateLocalScopes also reads scope descriptions through it.
        /// </summary>
        public string SqlAzureConnString = string.Empty;
        /// <summary>
        /// Connection string for the local database; among the methods here only CreateLocalScopes
        /// and Synchronize use it.
        /// </summary>
        public string SqlLocalConnString = string.Empty;

        /// <summary>
        /// Each of these four names is a template or scope name on the central database; the three
        /// filtered ones become scope names once prefixed with a client id, as in
        /// "&lt;clienteId&gt;_UploadScope", while the base name is used unprefixed as one shared
        /// scope.
        /// </summary>
        public readonly string UploadScopeVersion_1_0 = "UploadScope";
        public readonly string DownloadScopeVersion_1_0 = "DownloadScope";
        public readonly string DownloadFrequentlyScopeVersion_1_0 = "DownloadFrequentlyScope";
        public readonly string BaseDownloadScopeVersion_1_0 = "CommonDownloadScope";

        public SqlSync(string sqlAzureConnString, string sqlLocalConnString)
        {
            SqlAzureConnString = sqlAzureConnString;
            SqlLocalConnString = sqlLocalConnString;
        }

        /// <summary>
        /// Builds the central templates and the shared scope, returning 1 on success and 0 after
        /// tracing any exception; a failure partway leaves whatever was already applied in place.
        /// </summary>
        public int CreateScopeTemplates()
        {
            try
            {
                // Not opened here; the description builder and provisioning objects work through
                // it, and table descriptions come from the live schema, so each listed table must
                // already exist centrally.
                var connection = new SqlConnection(SqlAzureConnString);

                var uploadScope = new DbSyncScopeDescription(UploadScopeVersion_1_0);
                var downloadScope = new DbSyncScopeDescription(DownloadScopeVersion_1_0);
                var downloadFrequentlyScope = new DbSyncScopeDescription(DownloadFrequentlyScopeVersion_1_0);
                var baseDownloadScope = new DbSyncScopeDescription(BaseDownloadScopeVersion_1_0);

                DbSyncTableDescription tableDescCliente = SqlSyncDescriptionBuilder.GetDescriptionForTable("dbo.Cliente", connection);
                DbSyncTableDescription tableDescPais = SqlSyncDescriptionBuilder.GetDescriptionForTable("dbo.Pais", connection);
                DbSyncTableDescription tableDescEstado = SqlSyncDescriptionBuilder.GetDescriptionForTable("dbo.Estado", connection);
                DbSyncTableDescription tableDescMunicipio = SqlSyncDescriptionBuilder.GetDescriptionForTable("dbo.Municipio", connection);
                DbSyncTableDescription tableDescEmpleadoMovimientoTipo = SqlSyncDescriptionBuilder.GetDescriptionForTable("dbo.EmpleadoMovimientoTipo", connection);
                DbSyncTableDescription tableDescSucursal = SqlSyncDescriptionBuilder.GetDescriptionForTable("dbo.Sucursal", connection);
                DbSyncTableDescription tableDescContrato = SqlSyncDescriptionBuilder.GetDescriptionForTable("dbo.Contrato", connection);
                DbSyncTableDescription tableDescPuesto = SqlSyncDescriptionBuilder.GetDescriptionForTable("dbo.Puesto", connection);
                DbSyncTableDescription tableDescEmpleado = SqlSyncDescriptionBuilder.GetDescriptionForTable("dbo.Empleado", connection);
                DbSyncTableDescription tableDescEmpleadoAsistencia = SqlSyncDescriptionBuilder.GetDescriptionForTable("dbo.EmpleadoAsistencia", connection);

                // The base scope carries these catalogue tables with no filter, so every client
                // receives the same rows.
                baseDownloadScope.Tables.Add(tableDescPais);
                baseDownloadScope.Tables.Add(tableDescEstado);
                baseDownloadScope.Tables.Add(tableDescMunicipio);
                baseDownloadScope.Tables.Add(tableDescEmpleadoMovimientoTipo);

                downloadScope.Tables.Add(tableDescCliente);

                downloadFrequentlyScope.Tables.Add(tableDescSucursal);
                downloadFrequentlyScope.Tables.Add(tableDescPuesto);
                downloadFrequentlyScope.Tables.Add(tableDescContrato);
                downloadFrequentlyScope.Tables.Add(tableDescEmpleado);

                uploadScope.Tables.Add(tableDescEmpleadoAsistencia);

                // [side] refers to the change-tracking table, so the clause compares the tracked
                // copy of ClienteId; that is why each filtered table also registers ClienteId with
                // AddFilterColumn.
                var filterClause = "[side].[ClienteId] = @clienteId";

                // Left without a value in the templates; CreateScopesForClientId assigns the
                // client id after PopulateFromTemplate.
                var clienteIdFilterParameter = new SqlParameter("@clienteId", SqlDbType.UniqueIdentifier);

                // The Template type stores a reusable filtered definition rather than a scope,
                // while the base provision below has no type and is applied as an ordinary scope.
                var downloadScopeProvision = new SqlSyncScopeProvisioning(connection, downloadScope, SqlSyncScopeProvisioningType.Template);
                var downloadFrequentlyScopeProvision = new SqlSyncScopeProvisioning(connection, downloadFrequentlyScope, SqlSyncScopeProvisioningType.Template);
                var uploadScopeProvision = new SqlSyncScopeProvisioning(connection, uploadScope, SqlSyncScopeProvisioningType.Template);
                var baseDownloadScopeProvision = new SqlSyncScopeProvisioning(connection, baseDownloadScope);

                // CreateOrUseExisting lets the base scope be applied over tables that already
                // exist instead of failing on them.
                baseDownloadScopeProvision.SetCreateTableDefault(DbSyncCreationOption.CreateOrUseExisting);

                downloadScopeProvision.Tables["dbo.Cliente"].AddFilterColumn("ClienteId");
                downloadScopeProvision.Tables["dbo.Cliente"].FilterClause = filterClause;
                downloadScopeProvision.Tables["dbo.Cliente"].FilterParameters.Add(clienteIdFilterParameter);

                downloadFrequentlyScopeProvision.Tables["dbo.Sucursal"].AddFilterColumn("ClienteId");
                downloadFrequentlyScopeProvision.Tables["dbo.Contrato"].AddFilterColumn("ClienteId");
                downloadFrequentlyScopeProvision.Tables["dbo.Puesto"].AddFilterColumn("ClienteId");
                downloadFrequentlyScopeProvision.Tables["dbo.Empleado"].AddFilterColumn("ClienteId");

                downloadFrequentlyScopeProvision.Tables["dbo.Sucursal"].FilterClause = filterClause;
                downloadFrequentlyScopeProvision.Tables["dbo.Contrato"].FilterClause = filterClause;
                downloadFrequentlyScopeProvision.Tables["dbo.Puesto"].FilterClause = filterClause;
                downloadFrequentlyScopeProvision.Tables["dbo.Empleado"].FilterClause = filterClause;

                downloadFrequentlyScopeProvision.Tables["dbo.Sucursal"].FilterParameters.Add(clienteIdFilterParameter);
                downloadFrequentlyScopeProvision.Tables["dbo.Contrato"].FilterParameters.Add(clienteIdFilterParameter);
                downloadFrequentlyScopeProvision.Tables["dbo.Puesto"].FilterParameters.Add(clienteIdFilterParameter);
                downloadFrequentlyScopeProvision.Tables["dbo.Empleado"].FilterParameters.Add(clienteIdFilterParameter);

                uploadScopeProvision.Tables["dbo.EmpleadoAsistencia"].AddFilterColumn("ClienteId");
                uploadScopeProvision.Tables["dbo.EmpleadoAsistencia"].FilterClause = filterClause;
                uploadScopeProvision.Tables["dbo.EmpleadoAsistencia"].FilterParameters.Add(clienteIdFilterParameter);

                // Templates are checked by name, so a repeated run skips templates already
                // applied.
                if (!downloadScopeProvision.TemplateExists(DownloadScopeVersion_1_0))
                {
                    downloadScopeProvision.Apply();
                }
                // Unlike the other templates, an existing download-frequently template is
                // rewritten in place through UpdateScope with isScopeTemplate true, so its current
                // definition reaches the stored template configuration and procedures.
                if (!downloadFrequentlyScopeProvision.TemplateExists(DownloadFrequentlyScopeVersion_1_0))
                {
                    downloadFrequentlyScopeProvision.Apply();
                }
                else
                {
                    UpdateScope(ref downloadFrequentlyScopeProvision, DownloadFrequentlyScopeVersion_1_0, this.SqlAzureConnString, true);
                }
                if (!uploadScopeProvision.TemplateExists(UploadScopeVersion_1_0))
                {
                    uploadScopeProvision.Apply();
                }
                // The base scope is an ordinary scope, so its presence is checked with ScopeExists
                // rather than TemplateExists.
                if (!baseDownloadScopeProvision.ScopeExists(BaseDownloadScopeVersion_1_0))
                {
                    baseDownloadScopeProvision.Apply();
                }

                connection.Close();
                return 1;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Creates one client's three filtered scopes from the templates CreateScopeTemplates
        /// built; returns true on success and false after tracing any exception.
        /// </summary>
        public bool CreateScopesForClientId(Guid clienteId)
        {
            var ret = false;
            // Names join the Guid's default string form and the template name, for example
            // "<guid>_DownloadScope"; CreateLocalScopes and Synchronize build the same format, so
            // a change here must be matched there.
            var versionNameDownloadScopeVersion_1_0 = string.Format("{0}_{1}", clienteId, DownloadScopeVersion_1_0);
            var versionNameDownloadFrequentlyScopeVersion_1_0 = string.Format("{0}_{1}", clienteId, DownloadFrequentlyScopeVersion_1_0);
            var versionNameUploadScopeVersion_1_0 = string.Format("{0}_{1}", clienteId, UploadScopeVersion_1_0);

            try
            {
                var connection = new SqlConnection(SqlAzureConnString);
                var uploadScope = new DbSyncScopeDescription(UploadScopeVersion_1_0);
                var downloadScope = new DbSyncScopeDescription(DownloadScopeVersion_1_0);
                var downloadFrequentlyScope = new DbSyncScopeDescription(DownloadFrequentlyScopeVersion_1_0);

                DbSyncTableDescription tableDescCliente = SqlSyncDescriptionBuilder.GetDescriptionForTable("dbo.Cliente", connection);
                DbSyncTableDescription tableDescPais = SqlSyncDescriptionBuilder.GetDescriptionForTable("dbo.Pais", connection);
                DbSyncTableDescription tableDescEstado = SqlSyncDescriptionBuilder.GetDescriptionForTable("dbo.Estado", connection);
                DbSyncTableDescription tableDescMunicipio = SqlSyncDescriptionBuilder.GetDescriptionForTable("dbo.Municipio", connection);
                DbSyncTableDescription tableDescEmpleadoMovimientoTipo = SqlSyncDescriptionBuilder.GetDescriptionForTable("dbo.EmpleadoMovimientoTipo", connection);
                DbSyncTableDescription tableDescSucursal = SqlSyncDescriptionBuilder.GetDescriptionForTable("dbo.Sucursal", connection);
                DbSyncTableDescription tableDescContrato = SqlSyncDescriptionBuilder.GetDescriptionForTable("dbo.Contrato", connection);
                DbSyncTableDescription tableDescPuesto = SqlSyncDescriptionBuilder.GetDescriptionForTable("dbo.Puesto", connection);
                DbSyncTableDescription tableDescGrupo = SqlSyncDescriptionBuilder.GetDescriptionForTable("dbo.Grupo", connection);
                DbSyncTableDescription tableDescEmpleado = SqlSyncDescriptionBuilder.GetDescriptionForTable("dbo.Empleado", connection);
                DbSyncTableDescription tableDescEmpleadoAsistencia = SqlSyncDescriptionBuilder.GetDescriptionForTable("dbo.EmpleadoAsistencia", connection);

                downloadScope.Tables.Add(tableDescCliente);
                downloadFrequentlyScope.Tables.Add(tableDescSucursal);
                downloadFrequentlyScope.Tables.Add(tableDescPuesto);
                downloadFrequentlyScope.Tables.Add(tableDescContrato);
                downloadFrequentlyScope.Tables.Add(tableDescGrupo);
                downloadFrequentlyScope.Tables.Add(tableDescEmpleado);
                uploadScope.Tables.Add(tableDescEmpleadoAsistencia);

                var downloadScopeProvision = new SqlSyncScopeProvisioning(connection, downloadScope);
                var downloadFrequentlyScopeProvision = new SqlSyncScopeProvisioning(connection, downloadFrequentlyScope);
                var uploadScopeProvision = new SqlSyncScopeProvisioning(connection, uploadScope);

                // PopulateFromTemplate copies the named template's definition, including its
                // filter clause and @clienteId parameter, under the new scope name; the parameter
                // lookup that follows depends on the template having it, otherwise the exception
                // makes the method return false.
                downloadScopeProvision.PopulateFromTemplate(versionNameDownloadScopeVersion_1_0, DownloadScopeVersion_1_0);
                downloadScopeProvision.Tables["dbo.Cliente"].FilterParameters["@clienteId"].Value = clienteId;

                downloadFrequentlyScopeProvision.PopulateFromTemplate(versionNameDownloadFrequentlyScopeVersion_1_0, DownloadFrequentlyScopeVersion_1_0);
                downloadFrequentlyScopeProvision.Tables["dbo.Sucursal"].FilterParameters["@clienteId"].Value = clienteId;
                downloadFrequentlyScopeProvision.Tables["dbo.Puesto"].FilterParameters["@clienteId"].Value = clienteId;
                downloadFrequentlyScopeProvision.Tables["dbo.Contrato"].FilterParameters["@clienteId"].Value = clienteId;
                downloadFrequentlyScopeProvision.Tables["dbo.Empleado"].FilterParameters["@clienteId"].Value = clienteId;

                uploadScopeProvision.PopulateFromTemplate(versionNameUploadScopeVersion_1_0, UploadScopeVersion_1_0);
                uploadScopeProvision.Tables["dbo.EmpleadoAsistencia"].FilterParameters["@clienteId"].Value = clienteId;

                // Existing client scopes are left untouched, so a second call for the same client
                // applies nothing and still returns true.
                if (!downloadScopeProvision.ScopeExists(versionNameDownloadScopeVersion_1_0))
                    downloadScopeProvision.Apply();

                if (!downloadFrequentlyScopeProvision.ScopeExists(versionNameDownloadFrequentlyScopeVersion_1_0))
                    downloadFrequentlyScopeProvision.Apply();

                if (!uploadScopeProvision.ScopeExists(versionNameUploadScopeVersion_1_0))
                    uploadScopeProvision.Apply();

                connection.Close();
                ret = true;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                return false;
            }

            return ret;
        }

        /// <summary>
        /// Mirrors a client's three scopes and the shared base scope into the local database, using
        /// descriptions read from the central database; those scopes must already exist there, and
        /// any exception is traced and 0 returned.
        /// </summary>
        public int CreateLocalScopes(Guid clienteId)
        {
            var versionNameDownloadScopeVersion_1_0 = string.Format("{0}_{1}", clienteId, DownloadScopeVersion_1_0);
            var versionNameDownloadFrequentlyScopeVersion_1_0 = string.Format("{0}_{1}", clienteId, DownloadFrequentlyScopeVersion_1_0);
            var versionNameUploadScopeVersion_1_0 = string.Format("{0}_{1}", clienteId, UploadScopeVersion_1_0);

            try
            {
                var connectionLocal = new SqlConnection(SqlLocalConnString);
                var connectionAzure = new SqlConnection(SqlAzureConnString);

                var downloadScope = SqlSyncDescriptionBuilder.GetDescriptionForScope(versionNameDownloadScopeVersion_1_0, null, connectionAzure);
                var downloadFrequentlyScope = SqlSyncDescriptionBuilder.GetDescriptionForScope(versionNameDownloadFrequentlyScopeVersion_1_0, null, connectionAzure);
                var uploadScope = SqlSyncDescriptionBuilder.GetDescriptionForScope(versionNameUploadScopeVersion_1_0, null, connectionAzure);
                var baseDownloadScope = SqlSyncDescriptionBuilder.GetDescriptionForScope(this.BaseDownloadScopeVersion_1_0, null, connectionAzure);

                // Each local provision is built from a central description, so local tables and
                // tracking objects follow the central definitions.
                var downloadScopeProvision = new SqlSyncScopeProvisioning(connectionLocal, downloadScope);
                var downloadFrequentlyScopeProvision = new SqlSyncScopeProvisioning(connectionLocal, downloadFrequentlyScope);
                var uploadScopeProvision = new SqlSyncScopeProvisioning(connectionLocal, uploadScope);
                var baseDownloadScopeProvision = new SqlSyncScopeProvisioning(connectionLocal, baseDownloadScope);

                if (!downloadScopeProvision.ScopeExists(versionNameDownloadScopeVersion_1_0))
                    downloadScopeProvision.Apply();

                // As on the central side, only the download-frequently scope is updated when it
                // exists; UpdateScope runs on the local connection string with isScopeTemplate
                // false, so it targets scope_info rather than scope_templates.
                if (!downloadFrequentlyScopeProvision.ScopeExists(versionNameDownloadFrequentlyScopeVersion_1_0))
                    downloadFrequentlyScopeProvision.Apply();
                else
                    UpdateScope(ref downloadFrequentlyScopeProvision, versionNameDownloadFrequentlyScopeVersion_1_0, this.SqlLocalConnString);

                if (!uploadScopeProvision.ScopeExists(versionNameUploadScopeVersion_1_0))
                    uploadScopeProvision.Apply();

                if (!baseDownloadScopeProvision.ScopeExists(this.BaseDownloadScopeVersion_1_0))
                    baseDownloadScopeProvision.Apply();

                connectionAzure.Close();
                connectionLocal.Close();
                return 1;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Generates the provisioning script and puts drops for each table's sync procedures and
        /// bulk type ahead of it. It then edits the script so that, instead of adding a scope, it
        /// updates the stored configuration XML of the named scope or template. The result runs
        /// batch by batch, and any exception is traced and false returned.
        /// </summary>
        public bool UpdateScope(ref SqlSyncScopeProvisioning scopeProvisioning, string scopeName, string connectionString, bool isScopeTemplate = false)
        {
            bool result = false;

            try
            {
                // Procedures are created and bulk procedures are selected, which shapes the script
                // that Script() produces below: it recreates what the drops below remove.
                scopeProvisioning.SetCreateProceduresDefault(DbSyncCreationOption.CreateOrUseExisting);
                scopeProvisioning.SetUseBulkProceduresDefault(true);

                // The edits below depend on markers inside this generated text; when one is
                // missing, IndexOf returns -1, so Substring or Remove throws and the method
                // returns false.
                var strScript = scopeProvisioning.Script();
                var strConstraintScript = string.Empty;
                var constraintScript = new StringBuilder();
                var i = 0;
                var j = 0;

                foreach (SqlSyncTableProvisioning item in scopeProvisioning.Tables)
                {
                    // Removing four characters strips the schema prefix, so "dbo.Empleado" becomes
                    // "Empleado", giving names such as [Empleado_bulkinsert]; this expects a
                    // four-character prefix such as "dbo.".
                    var table = item.UnquotedLocalName.Substring(4);
                    constraintScript.AppendLine(string.Format("DROP PROCEDURE [{0}_bulkinsert];", table));
                    constraintScript.AppendLine(string.Format("DROP PROCEDURE [{0}_bulkupdate];", table));
                    constraintScript.AppendLine(string.Format("DROP PROCEDURE [{0}_bulkdelete];", table));
                    constraintScript.AppendLine(string.Format("DROP TYPE [{0}_BulkType];", table));
                    constraintScript.AppendLine(string.Format("DROP PROCEDURE [{0}_selectchanges];", table));
                    constraintScript.AppendLine(string.Format("DROP PROCEDURE [{0}_selectrow];", table));
                    constraintScript.AppendLine(string.Format("DROP PROCEDURE [{0}_insert];", table));
                    constraintScript.AppendLine(string.Format("DROP PROCEDURE [{0}_update];", table));
                    constraintScript.AppendLine(string.Format("DROP PROCEDURE [{0}_delete];", table));
                    constraintScript.AppendLine(string.Format("DROP PROCEDURE [{0}_insertmetadata];", table));
                    constraintScript.AppendLine(string.Format("DROP PROCEDURE [{0}_updatemetadata];", table));
                    constraintScript.AppendLine(string.Format("DROP PROCEDURE [{0}_deletemetadata];", table));
                }
                // The drops carry no GO of their own, so they run in the first batch together with
                // the start of the script; each DROP fails if its object is absent, so the scope
                // must have been provisioned with these procedures before.
                strConstraintScript = constraintScript.Append(strScript).ToString();

                //Obtiene la estructura del config_data
                i = strConstraintScript.IndexOf("N'<SqlSyncProviderScopeConfiguration");
                j = strConstraintScript.IndexOf("</SqlSyncProviderScopeConfiguration>");
                // i marks the opening N' literal and j the closing tag, which the substring
                // excludes; the tag and a closing quote are appended back to form one complete
                // N'<SqlSyncProviderScopeConfiguration
                // ...>...</SqlSyncProviderScopeConfiguration>' literal, taken from the first
                // occurrence only.
                var configStructure = strConstraintScript.Substring(i, j - i) + "</SqlSyncProviderScopeConfiguration>'";


                i = strConstraintScript.IndexOf("- BEGIN Add scope");
                j = strConstraintScript.IndexOf("- END Add Scope");
                // Cuts from the begin marker up to, but not including, the end marker, so the
                // scope-adding section no longer runs.
                strConstraintScript = strConstraintScript.Remove(i, j - i);

                // Replacing the status assignment makes the remaining update write the
                // configuration literal into config_data; when the text is absent, Replace leaves
                // the script unchanged.
                strConstraintScript = strConstraintScript.Replace(@"scope_status = 'C'", "config_data=" + configStructure);
                
                // Templates and scopes keep their configuration ids in different tables, so the
                // appended condition looks up the id by name in scope_templates or scope_info.
                if (isScopeTemplate)
                {
                    //Modifica el query donde se hace la modificacion
                    i = strConstraintScript.IndexOf("WHERE [config_id] =");
                    // Everything from the first "WHERE [config_id] =" to the end is cut, so the
                    // new condition ends the script. A null name becomes empty and quotes are
                    // doubled, so a name a'b is written as 'a''b'.
                    strConstraintScript = strConstraintScript.Remove(i, strConstraintScript.Length - i);
                    strConstraintScript = strConstraintScript +
                        " WHERE [config_id] = (SELECT template_config_id FROM scope_templates WHERE template_name='" + (scopeName ?? string.Empty).Replace("'", "''") + "')";
                }
                else
                {
                    //Modifica el query donde se hace la modificacion
                    i = strConstraintScript.IndexOf("WHERE [config_id] =");
                    strConstraintScript = strConstraintScript.Remove(i, strConstraintScript.Length - i);
                    strConstraintScript = strConstraintScript +
                        " WHERE [config_id] = (SELECT scope_config_id FROM scope_info WHERE sync_scope_name='" + (scopeName ?? string.Empty).Replace("'", "''") + "')";
                }

                // A fresh connection is opened from the given string rather than the provisioning
                // object's own connection.
                using (var conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    // Splits on lines holding only GO, ignoring case and surrounding whitespace,
                    // since GO is a batch separator and not T-SQL; batches run in order on one
                    // connection with no transaction, so earlier ones stay applied if a later one
                    // fails.
                    foreach (var subQry in Regex.Split(strConstraintScript, "^\\s*GO\\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline))
                    {
                        using (var cmdSvr = new SqlCommand(subQry, conn))
                        {
                            cmdSvr.ExecuteNonQuery();
                        }
                    }
                }

                result = true;

            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Runs one session between the local and central databases and returns a summary text; on
        /// failure it returns whatever text was built so far with the exception message appended.
        /// </summary>
        public string Synchronize(string scopeName, Guid? clienteId, SyncDirectionOrder direction)
        {
            var ret = string.Empty;
            // A given client id adds the same "<clienteId>_<name>" prefix the provisioning methods
            // use; null keeps the name as passed, as the base scope needs.
            if (clienteId != null)
                scopeName = string.Format("{0}_{1}", clienteId, scopeName);

            try
            {
                using (SqlConnection conectionLocal = new SqlConnection(SqlLocalConnString))
                {
                    using (SqlConnection conectionAzure = new SqlConnection(SqlAzureConnString))
                    {
                        // Both providers use the same scope name, so the scope must be provisioned
                        // on both databases; direction is passed through unchanged.
                        SyncOrchestrator syncOrchestrator = new SyncOrchestrator()
                        {
                            LocalProvider = new SqlSyncProvider(scopeName, conectionLocal),
                            RemoteProvider = new SqlSyncProvider(scopeName, conectionAzure),
                            Direction = direction
                        };

                        SqlSyncProvider localProvider = (SqlSyncProvider)syncOrchestrator.LocalProvider;
                        // Both branches pick RetryWithForceWrite, so every change that fails to
                        // apply locally, of any conflict type, is retried with the incoming change
                        // forced in.
                        localProvider.ApplyChangeFailed += new EventHandler<DbApplyChangeFailedEventArgs>((s, a) =>
                        {
                            if (a.Conflict.Type == DbConflictType.LocalInsertRemoteInsert)
                            {
                                a.Action = ApplyAction.RetryWithForceWrite;

                            }
                            else
                            {
                                a.Action = ApplyAction.RetryWithForceWrite;
                            }
                        });

                        SqlSyncProvider remoteProvider = (SqlSyncProvider)syncOrchestrator.RemoteProvider;
                        // The remote side follows the same rule, so on whichever side changes fail
                        // to apply, the incoming change is forced in.
                        remoteProvider.ApplyChangeFailed += new EventHandler<DbApplyChangeFailedEventArgs>((s, a) =>
                        {
                            if (a.Conflict.Type == DbConflictType.LocalInsertRemoteInsert)
                            {
                                a.Action = ApplyAction.RetryWithForceWrite;
                            }
                            else
                            {
                                a.Action = ApplyAction.RetryWithForceWrite;
                            }
                        });

                        // Synchronize returns when the session ends; the summary gets the scope
                        // name appended, giving text such as "Sincronizados 8 registros el <start
                        // time> <scope name>".
                        ret = ShowStatistics(syncOrchestrator.Synchronize()) + " " + scopeName;

                        conectionAzure.Close();
                        conectionLocal.Close();

                        // Fires after the summary is stored; if a handler throws, the catch
                        // appends its message directly onto that summary.
                        if (SyncCompleted != null)
                            SyncCompleted(this, new EventArgs());
                    }
                }
            }
            catch (Exception ex)
            {
                ret += ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// Adds applied uploads and downloads, so 3 uploaded and 5 downloaded give "Sincronizados 8
        /// registros el" followed by the start time in the current culture's format; changes that
        /// failed to apply are not counted.
        /// </summary>
        public string ShowStatistics(SyncOperationStatistics syncStats)
        {
            int totalChangesUploaded = syncStats.UploadChangesApplied;
            int totalChangesDownloaded = syncStats.DownloadChangesApplied;

            return string.Format("Sincronizados {0} registros el {1}",
            (totalChangesUploaded + totalChangesDownloaded).ToString(),
            syncStats.SyncStartTime.ToString());
        }

        /// <summary>
        /// Removes every sync scope, template and their tracking objects from the database at the
        /// given connection string, not a single scope; there is no catch here, so failures reach
        /// the caller.
        /// </summary>
        public void DeprovisionStore(String connectionStrng)
        {
            using (SqlConnection connection = new SqlConnection(connectionStrng))
            {
                SqlSyncScopeDeprovisioning deprovisionScopeFromDatabase
                    = new SqlSyncScopeDeprovisioning(connection);

                deprovisionScopeFromDatabase.DeprovisionStore();
            }
        }
    }
}
