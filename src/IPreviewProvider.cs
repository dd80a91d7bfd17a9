using System.Drawing;

namespace TelriRio
{
    /// <summary>
    /// Defines signature for preview operations.
    /// </summary>
    public interface IPreviewProvider
    {
        /// <summary>
        /// Returns null on failure and writes the reason into console_error. The caller owns the
        /// returned bitmaps and should dispose them.
        /// </summary>
        Bitmap[]? GetPreviewBitmaps(ref string console_error);
    }
}
