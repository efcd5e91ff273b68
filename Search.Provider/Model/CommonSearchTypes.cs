namespace Search.Provider.Model
{
	/// <summary>
	/// The low byte (0xFF) holds where to search and bits 8 to 30 hold what kind of information;
	/// each combined value below pairs one location flag with one information flag.
	/// </summary>
	public abstract class CommonSearchTypes
	{
		// Location bit mask
		public const SearchTypes SearchLocationMask = (SearchTypes)0xFF;

		// Information mask
		public const SearchTypes SearchInformationMask = (SearchTypes)0x7FFFFF00;

		// Local drive files
		public const SearchTypes LocalFiles = SearchTypes.Local | SearchTypes.AllFiles;

		// Local drive folders files
		public const SearchTypes LocalFolders = SearchTypes.Local | SearchTypes.Folders;

		// Local drive Documents
		public const SearchTypes LocalDocuments = SearchTypes.Local | SearchTypes.Documents;

		// Local drive Music
		public const SearchTypes LocalMusic = SearchTypes.Local | SearchTypes.Music;

		// Local drive Photos
		public const SearchTypes LocalPhoto = SearchTypes.Local | SearchTypes.Photo;

		// Local drive Videos
		public const SearchTypes LocalVideo = SearchTypes.Local | SearchTypes.Video;

		// Local drive Applications
		public const SearchTypes LocalApplications = SearchTypes.Local | SearchTypes.Applications;

		// Local drive Favorites
		public const SearchTypes LocalFavorites = SearchTypes.Local | SearchTypes.Favorites;

		// Web General Information
		public const SearchTypes WebInfo = SearchTypes.Web | SearchTypes.GeneralInfo;

		// Web Music
		public const SearchTypes WebMusic = SearchTypes.Web | SearchTypes.Music;
		
		// Web Videos
		public const SearchTypes WebVideo = SearchTypes.Web | SearchTypes.Video;

		// Web Favorites
		public const SearchTypes WebFavorites = SearchTypes.Web | SearchTypes.Favorites;

		// Microsoft Store Applications
		public const SearchTypes MicrosoftStoreApps = SearchTypes.MicrosoftWeb | SearchTypes.Applications;
	}
}
