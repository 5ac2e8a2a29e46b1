/*
 * Manages the _CurrentAccountInfo table: each read returns the first row found, or null when the
 * table is empty. Each method opens and disposes its own AppContext. The reads let exceptions
 * reach the caller. SaveAsync and DeleteAsync catch every exception, log its message to Trace and
 * return 0, so a caller cannot tell a failure from a save that wrote nothing.
 */
using RelojChecador.DataAccess.Entities;
using RelojChecador.DataAccess.IRepository;
using System;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace RelojChecador.DataAccess.Repository
{
    public class _CurrentAccountInfoRepository : _ICurrentAccountInfoRepository
    {
        public async Task<_CurrentAccountInfo> GetAsync()
        {
            _CurrentAccountInfo result = null;
            using (var db = new AppContext())
            {
                result = await db._CurrentAccountInfo.FirstOrDefaultAsync();
            }
            return result;
        }
        public _CurrentAccountInfo Get()
        {
            _CurrentAccountInfo result = null;
            using (var db = new AppContext())
            {
                result = db._CurrentAccountInfo.FirstOrDefault();
            }
            return result;
        }
        /// <summary>
        /// Same read as Get(), but the context is built from connString instead of through the
        /// parameterless constructor.
        /// </summary>
        public _CurrentAccountInfo Get(string connString)
        {
            _CurrentAccountInfo result = null;
            using (var db = new AppContext(connString))
            {
                result = db._CurrentAccountInfo.FirstOrDefault();
            }
            return result;
        }
        public async Task<int> SaveAsync(_CurrentAccountInfo accountInfo)
        {
            int result = 0;

            try
            {
                using (var db = new AppContext())
                {
                    // Looks the row up by primary key. FindAsync checks the context's tracked
                    // entities first, and a fresh context has none, so this always queries the
                    // database.
                    var q = await db._CurrentAccountInfo.FindAsync(accountInfo._CurrentAccountInfoId);
                    if (q != null)
                    {
                        q.Email = accountInfo.Email;
                        q.AppId = accountInfo.AppId;
                        q.ClienteId = accountInfo.ClienteId;
                        q.LastUpdate = accountInfo.LastUpdate;
                        q.RegistrationDate = accountInfo.RegistrationDate;
                        q.LocalConnectionString = accountInfo.LocalConnectionString;
                        q.FrencuenciaActualizacion = accountInfo.FrencuenciaActualizacion;
                        // q is already tracked after FindAsync. Setting Modified makes SaveChanges
                        // write all mapped columns, not only the seven copied above.
                        db._CurrentAccountInfo.Attach(q);
                        db.Entry(q).State = System.Data.Entity.EntityState.Modified;
                    }
                    else
                    {
                        // No row has this key, so the passed object is inserted as it is.
                        db._CurrentAccountInfo.Add(accountInfo);
                    }

                    var intSaved = await db.SaveChangesAsync();
                    // The id comes from the passed object, not from q. After an update it is the
                    // caller's own id; after an insert it is whatever key EF set on accountInfo.
                    result = intSaved > 0 ? accountInfo._CurrentAccountInfoId : 0;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Returns 1 when the row was deleted. It returns 0 when no row has that id, when nothing
        /// was written, or when an exception was caught.
        /// </summary>
        public async Task<int> DeleteAsync(int id)
        {
            int result = 0;
            try
            {
                using (var db = new AppContext())
                {
                    var q = await db._CurrentAccountInfo.FindAsync(id);

                    if (q != null)
                    {
                        db._CurrentAccountInfo.Attach(q);
                        db.Entry(q).State = System.Data.Entity.EntityState.Deleted;
                        var intSaved = await db.SaveChangesAsync();
                        result = intSaved > 0 ? 1 : 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }

            return result;
        }
    }
}
