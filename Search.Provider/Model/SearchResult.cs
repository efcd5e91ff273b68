/*
 * Holds one search hit's type, title, description, link and thumbnail, raising a property change
 * only when a value actually differs. Setting Link also sets CanExecute and keeps the thumbnail's
 * file name matching the link. Execute starts the link on a thread pool thread and records either
 * the started Process or, when no process object comes back, the app user model ID of the user's
 * default handler for the link's extension. BringAppForward then acts on whichever of those two
 * fields was recorded, so it only has something to do once Execute's background work has stored
 * one of them.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;
using Search.Toolkit.BaseClasses;
using Search.Toolkit.Logger;
using Scribe4net;

namespace Search.Provider.Model
{
	/// <summary>
	/// Search resul structure
	/// </summary>
	public class SearchResult : ObservableObject, ISearchResult
	{
		/// <summary>
		/// Set from whether Link is non-empty, and also by the protected constructor, SetCanExecute
		/// or the CanExecute setter.
		/// </summary>
		private bool _canExecute;
		private string _description;
		private string _link;
		/// <summary>
		/// Written by the Execute worker, then disposed and cleared by the BringAppForward worker
		/// once its window has been brought to the front.
		/// </summary>
		private Process _processLaunched;
		private Thumbnail _thumbnail;
		private string _title;
		private SearchTypes _type;

		/// <summary>
		/// Default constructor
		/// </summary>
		public SearchResult()
		{
		}

		/// <summary>
		/// Parametr constructor
		/// </summary>
		/// <param name="canExecute">Can Execure search result</param>
		protected SearchResult(bool canExecute)
		{
			// Assigned directly, so no change notification is raised during construction.
			this._canExecute = canExecute;
		}

		#region ISearchResult Members

		/// <summary>
		/// Gets or sets Information type
		/// </summary>
		public virtual SearchTypes Type
		{
			get
			{
				return this._type;
			}

			set
			{
				// Comparing first means assigning the current value raises no PropertyChanged
				// event.
				if (this._type != value)
				{
					this._type = value;
					this.OnPropertyChanged("Type");
				}
			}
		}

		/// <summary>
		/// Gets or sets name (if any) to represent in list
		/// </summary>
		public virtual string Title
		{
			get
			{
				return this._title;
			}

			set
			{
				if (this._title != value)
				{
					this._title = value;
					this.OnPropertyChanged("Title");
				}
			}
		}

		/// <summary>
		/// Gets or sets more details on name
		/// </summary>
		[TestSerializerExcludePathAttribute]
		public virtual string Description
		{
			get
			{
				return this._description;
			}

			set
			{
				if (this._description != value)
				{
					this._description = value;
					this.OnPropertyChanged("Description");
				}
			}
		}

		/// <summary>
		/// Gets or sets path to application that should be executed
		/// </summary>
		[TestSerializerExcludePathAttribute]
		public virtual string Link
		{
			get
			{
				return this._link;
			}

			set
			{
				if (this._link != value)
				{
					this._link = value;
					// The field is set directly, so CanExecute changes without raising its own
					// notification. For example, "" gives false and "C:\a.txt" gives true.
					this._canExecute = !string.IsNullOrEmpty(value);
					this.OnPropertyChanged("Link");

					// Keeps the thumbnail pointing at the same file as the link; the comparison
					// ignores case, so "C:\A.txt" and "c:\a.txt" cause no update. An empty link
					// leaves the thumbnail's file name unchanged, as the getter does.
					if (this._thumbnail != null && !string.IsNullOrEmpty(this._link))
					{
						if (!this._link.Equals(this._thumbnail.FileName, StringComparison.OrdinalIgnoreCase))
						{
							this._thumbnail.FileName = this.Link;
							this.OnPropertyChanged("Thumbnail");
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets image that should represent search item
		/// </summary>
		public virtual object Thumbnail
		{
			get
			{
				if (this._thumbnail != null)
				{
					// Repairs the file name lazily on read, so a thumbnail assigned after the link
					// still follows the link. For example, with Link "c:\x.doc" and a thumbnail
					// whose FileName is "y", the first read sets FileName to "c:\x.doc".
					if (!string.IsNullOrEmpty(this.Link) && !this.Link.Equals(this._thumbnail.FileName, StringComparison.OrdinalIgnoreCase))
					{
						this._thumbnail.FileName = this.Link;
					}
				}

				return this._thumbnail;
			}

			set
			{
				// Any value that is not a Thumbnail, including null, is ignored, so this setter
				// cannot clear the thumbnail.
				var newThumbnail = value as Thumbnail;

				if (newThumbnail != null)
				{
					this._thumbnail = newThumbnail;
					this.OnPropertyChanged("Thumbnail");
				}
			}
		}

		/// <summary>
		/// Gets or sets whether this search result can be executed (Link != string.Empty)
		/// </summary>
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public virtual bool CanExecute
		{
			get
			{
				return this._canExecute;
			}

			set
			{
				if (this._canExecute != value)
				{
					this._canExecute = value;
					this.OnPropertyChanged("CanExecute");
				}
			}
		}
		#endregion

		#region ExecutableResult Members
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public virtual bool Execute()
		{
			// The result only says whether work was queued. True does not mean the launch
			// succeeded, because that happens later on another thread.
			if (!this.CanExecute)
			{
				return false;
			}

            ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        Thread.CurrentThread.Priority = ThreadPriority.Highest;
                        // Process.Start returns null when no new process is started for the link.
                        // In that case the registry path below records a handler ID instead.
                        this._processLaunched = Process.Start(this.Link);
                        if (this._processLaunched != null)
                        {
                            try
                            {
                                // Waits until the new process can take input. A process without a
                                // graphical interface throws here, and that is logged and ignored.
                                this._processLaunched.WaitForInputIdle();
                            }
                            catch (InvalidOperationException ex)
                            {
                                LogHelper.Log("Can't wait for process: " + ex.Message);
                            }
                        }
                        else
                        {
                            // The extension includes its dot, so ".pdf" leads to the subkey
                            // FileExts\.pdf\UserChoice.
                            string ext = Path.GetExtension(this.Link);
                            if (ext != null)
                            {
                                RegistryKey fileExtsKey =
                                    Registry.CurrentUser.OpenSubKey(
                                    @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\");
                                if (fileExtsKey != null)
                                {
                                    RegistryKey userChoiceKey = fileExtsKey.OpenSubKey(ext + "\\UserChoice");
                                    // The parent key is closed as soon as the child is opened,
                                    // because the child key is a separate handle.
                                    fileExtsKey.Close();
                                    if (userChoiceKey != null)
                                    {
                                        // A missing ProgId value becomes an empty string, which
                                        // ends the lookup without storing anything.
                                        string progId = (string)(userChoiceKey.GetValue("ProgId") ?? string.Empty);
                                        userChoiceKey.Close();
                                        if (!string.IsNullOrEmpty(progId))
                                        {
                                            // The Application subkey of the ProgId holds the
                                            // AppUserModelID that BringAppForward later passes to
                                            // BringMetroAppForward.
                                            RegistryKey applicationHandlerKey = Registry.ClassesRoot.OpenSubKey(progId + "\\Application");
                                            if (applicationHandlerKey != null)
                                            {
                                                this._launchedAppUserModelId = (string)(applicationHandlerKey.GetValue("AppUserModelID") ?? string.Empty);
                                                applicationHandlerKey.Close();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        LogHelper.Log("Can't launch for process: " + ex.Message);
                    }
                    catch (Win32Exception ex)
                    {
                        LogHelper.Log("Can't launch for process: " + ex.Message);
                    }
                    catch (FileNotFoundException ex)
                    {
                        LogHelper.Log("Can't launch for process: " + ex.Message);
                    }
                });

			// Returns at once, before the queued launch has run.
			return true;
		}
		#endregion

		private string _launchedAppUserModelId = String.Empty;

        protected void SetThumbnail(Thumbnail thumbnail)
		{
			this._thumbnail = thumbnail;
			this.OnPropertyChanged("Thumbnail");
		}

		/// <summary>
		/// Unlike the CanExecute setter, this raises no change notification.
		/// </summary>
		protected void SetCanExecute(bool canExecute)
		{
			this._canExecute = canExecute;
		}

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public virtual void BringAppForward()
        {
            // A recorded process takes precedence, and the stored app user model ID is used only
            // when there is none.
            if (this._processLaunched != null)
            {
                ThreadPool.QueueUserWorkItem(state =>
                {
                    Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                    int counter = 0;
                    // Polls at most 40 times with 100 ms between checks, about 4 seconds in all.
                    // Refresh is needed because Process caches MainWindowHandle.
                    for (;counter < 40 && this._processLaunched.MainWindowHandle == IntPtr.Zero; counter++)
                    {
                        Thread.Sleep(100);
                        this._processLaunched.Refresh();
                    }

                    // If no window appears in time, the worker gives up and leaves the process
                    // recorded.
                    if (this._processLaunched.MainWindowHandle == IntPtr.Zero)
                    {
                        return;
                    }
                    
                    IntPtr hWnd = Process.GetCurrentProcess().MainWindowHandle;
                    
                    if (hWnd != IntPtr.Zero)
                    {
                        // Waits until this application's own main window is hidden, so that window
                        // does not take focus back after the other one is raised.
                        while (NativeMethods.IsWindowVisible(hWnd))
                        {
                            Thread.Sleep(100);
                        }
                    }
                    
                    LogHelper.Log("Bringing app forward: " + this._processLaunched.ProcessName);
                    NativeMethods.BringWindowToFront(this._processLaunched.MainWindowHandle);
                    
                    // Reads this application's handle again. If it now has a main window, a second
                    // request is sent after 500 ms.
                    hWnd = Process.GetCurrentProcess().MainWindowHandle;
                    if (hWnd != IntPtr.Zero)
                    {
                        Thread.Sleep(500);
                        NativeMethods.BringWindowToFront(this._processLaunched.MainWindowHandle);
                    }
                    // Released and cleared so a later call does not refocus the same process;
                    // _launchedAppUserModelId is left as it is on this path.
                    this._processLaunched.Dispose();
                    this._processLaunched = null;
                });
                return;
            }

            // With no process recorded, the handler ID stored by Execute is used. Clearing it
            // means a repeat call does nothing until Execute stores a new one.
            BringMetroAppForward(this._launchedAppUserModelId);
            this._launchedAppUserModelId = string.Empty;
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        protected static void BringMetroAppForward(string appUserModelId)
        {
            // An empty ID means nothing was recorded, so no work is queued.
            if (string.IsNullOrEmpty(appUserModelId))
            {
                return;
            }

            ThreadPool.QueueUserWorkItem(state =>
            {
                Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                LogHelper.Log("Bringing metro app forward: " + appUserModelId);
                NativeMethods.BringMetroAppForward(appUserModelId, 100);

                IntPtr hWnd = Process.GetCurrentProcess().MainWindowHandle;

                if (hWnd != IntPtr.Zero)
                {
                    // Spins with Sleep(0), yielding the thread, until this application's main
                    // window is hidden.
                    while (NativeMethods.IsWindowVisible(hWnd))
                    {
                        Thread.Sleep(0);
                    }
                }

                // Once the splash screen is dismissed, the window we want is the second one from the list.
                // Sadly there's no way to target it specifically.
                // We'll send four attempts then
                for (int attempt = 0; attempt < 4; attempt++)
                {
                    Thread.Sleep(500); // we need to wait a bit before the application is launched
                    NativeMethods.BringMetroAppForward(appUserModelId, 100);
                }
            });
        }
	}
}
