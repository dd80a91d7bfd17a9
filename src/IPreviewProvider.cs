using System.Drawing;

namespace TelriRio
{
    /// <summary>
    /// Defines signature for preview operations.
    /// </summary>
    public interface IPreviewProvider
    {
        /// <summary>
        /// Returns the front and back bitmaps; a page that could not be read leaves its slot null and
        /// writes the reason into console_error. The caller owns the returned bitmaps and should
        /// dispose them.
        /// </summary>
        Bitmap[]? GetPreviewBitmaps(ref string console_error);
    }
}
