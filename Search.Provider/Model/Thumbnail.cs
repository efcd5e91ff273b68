using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Scribe4net;

namespace Search.Provider.Model
{
	/// <summary>
	/// Container for specifying a thumbnail to display.
	/// </summary>
	public class Thumbnail
	{
		/// <summary>
		/// Absolute file path to the file to open.
		/// </summary>
		[TestSerializerExcludePath]
		public string FileName { get; set; }
		/// <summary>
		/// The type of thumbnail we want to display.
		/// </summary>
		public ThumbnailType ThumbnailType { get; set; }
		/// <summary>
		/// Default width to display the thumbnail.
		/// </summary>
		public Int32 DefaultWidth { get; set; }
		/// <summary>
		/// Default height to display the thumbnail.
		/// </summary>
		public Int32 DefaultHeight { get; set; }
		/// <summary>
		/// Icon reader for large icons only.
		/// </summary>
		private static readonly IconReader LargeIconReader = new IconReader(NativeMethods.IconSize.Large);
		/// <summary>
		/// Icon reader for extra large icons only.
		/// </summary>
		private static readonly IconReader ExtraLargeIconReader = new IconReader(NativeMethods.IconSize.ExtraLarge);
		/// <summary>
		/// Icon reader for jumbo icons only.
		/// </summary>
		private static readonly IconReader JumboIconReader = new IconReader(NativeMethods.IconSize.Jumbo);
		/// <summary>
		/// Get the thumbnail 
		/// </summary>
		/// <param name="width">Width of the thumbnail to get</param>
		/// <param name="height">Height of the thumbnail to get</param>
		/// <param name="cropToSquare">Whether to crop the aspect ratio to a square</param>
		/// <returns></returns>
		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
		public object GetThumbnail(Int32 width, Int32 height, bool cropToSquare)
		{
			// Without a file name there is nothing to read, so the caller gets null.
			if (String.IsNullOrEmpty(this.FileName))
				return null;
			object thumbnail = null;
			switch (this.ThumbnailType)
			{
				case ThumbnailType.Icon:
					// A non-positive requested width falls back to DefaultWidth, so 40 takes the
					// extra large reader, 64 the jumbo one and 0 uses DefaultWidth.
					Int32 size = width > 0 ? width : this.DefaultWidth;
					if (size > 48)
						thumbnail = JumboIconReader.GetIcon(this.FileName);
					else if (size <= 32)
						thumbnail = LargeIconReader.GetIcon(this.FileName);
					else
						thumbnail = ExtraLargeIconReader.GetIcon(this.FileName);
					break;
			}
			// When no icon was read, or the type is not Icon, a thumbnail is taken from the
			// file itself with the same fallback applied to width and height.
			if (thumbnail == null)
				thumbnail = NativeMethods.GetThumbnailFromFile(this.FileName, width > 0 ? width : this.DefaultWidth, height > 0 ? height : this.DefaultHeight, cropToSquare);
			return thumbnail;
		}
	}
}
