using System;
using System.Drawing;
using System.Linq;

namespace Search.Provider
{
    /// <summary>
    /// Retrieves icons for files from the system image list of the
    /// requested size.</summary>
    public class IconReader
    {
        readonly NativeMethods.IconSize _size;
        /// <summary>
        /// Stays zero until the first GetIcon call, so the system image list is fetched lazily once
        /// and reused for every later file.
        /// </summary>
        private IntPtr _imageList = IntPtr.Zero;
    
        /// <summary>
        /// Creates a new IconReader capable of retrieving an ImageList.</summary>
        /// <param name="size">Large or small icon sizes?</param>
        public IconReader(NativeMethods.IconSize size)
        {
            this._size = size;
        }
    
        public Icon GetIcon(string fileName)
        {
            // A failed fetch leaves the handle at zero, so the next call tries again instead of
            // caching the failure; null is returned meanwhile.
            if (this._imageList == IntPtr.Zero)
                this._imageList = NativeMethods.GetImageList(this._size);
            return this._imageList == IntPtr.Zero ? null : NativeMethods.GetIconForFile(this._imageList, fileName);
        }
    
    }
}
