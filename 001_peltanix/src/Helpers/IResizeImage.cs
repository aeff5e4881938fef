using System.Threading.Tasks;

namespace peltanix.Helpers
{
    /// <summary>
    /// Scales an image to fit width x height, from the platform (DependencyService).
    /// </summary>
    public interface IResizeImage
    {
        Task<byte[]> ResizeImageAsync(byte[] imageData, int width, int height);
    }
}
