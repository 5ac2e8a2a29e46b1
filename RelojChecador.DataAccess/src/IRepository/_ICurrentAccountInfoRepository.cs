/*
 * Reads, saves and deletes the account record without a customer Guid. One Get overload takes a
 * connection string as its argument.
 */
using RelojChecador.DataAccess.Entities;
using System.Threading.Tasks;

namespace RelojChecador.DataAccess.IRepository
{
    public interface _ICurrentAccountInfoRepository
    {
        Task<_CurrentAccountInfo> GetAsync();
        _CurrentAccountInfo Get();
        _CurrentAccountInfo Get(string connString);
        Task<int> SaveAsync(_CurrentAccountInfo accountInfo);
        Task<int> DeleteAsync(int id);
    }
}
