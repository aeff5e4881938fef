using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace peltanix.Controls
{
    /// <summary>
    /// Signature pad element. The platform renderer draws it natively and hands in how to read the
    /// drawing (a PNG stream) and whether anything was drawn.
    /// </summary>
    public class JalvevikSignaturePad : View
    {
        private Func<Stream> _getImage;
        private Func<bool> _isBlank;

        public void SetInternals(Func<Stream> getImage)
        {
            _getImage = getImage;
        }

        public void SetInternalsBlank(Func<bool> isBlank)
        {
            _isBlank = isBlank;
        }

        /// <summary>
        /// True while nothing was drawn, also before a renderer is attached.
        /// </summary>
        public bool GetIsBlank()
        {
            return _isBlank == null || _isBlank();
        }

        /// <summary>
        /// The drawing as PNG, or null while nothing was drawn or without a renderer.
        /// </summary>
        public Task<Stream> GetImageAsync()
        {
            return Task.FromResult(_getImage?.Invoke());
        }
    }
}
