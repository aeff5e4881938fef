using System.Collections.Generic;
using System.Threading.Tasks;

namespace peltanix
{
    /// <summary>
    /// Keeps the closed orders on the device (LocalBelegService).
    /// </summary>
    public interface ILocalBelegService
    {
        Task<bool> DeleteData();
        Task<List<DeletedBelegViewModel>> GetBelege();
        Task<bool> SaveToJson(List<DeletedBelegViewModel> belege);
    }
}
