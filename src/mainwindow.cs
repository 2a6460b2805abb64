/*
 * Shows a picture set held in a BitmapPool and turns its pages. Opens come from the command line,
 * the history, a file dialog, a drop or the recent menu, and each one replaces the pool and draws
 * through DrawPicture. Key gestures bound as routed commands, letter keys, clicks on areas of the
 * window and the context menu all end in a Prefs.data toggle, a DrawPicture call with a
 * PageTurnRequest, or both. Prefs.data is the shared state: the current path, the zero-based page,
 * display flags, window geometry and a recent-files history of "path|page" strings, saved when the
 * window closes. The jump, files and about dialogs are each created once and only refocused after
 * that.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Point = System.Windows.Point;

namespace PictureSetViewLite
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The set being viewed; null until the first open, then replaced by every OpenFile.
        /// </summary>
        public BitmapPool pool;
        public JumpDlg jumpDlg;
        public FilesDlg filesDlg;
        public AboutDlg aboutDlg;
        /// <summary>
        /// Page layout returned by the last draw and fed into the next PageBitmap; set to
        /// PageType.NONE when a set is opened fresh, so the layout is worked out again.
        /// </summary>
        public PageType pageType;
        private bool enterDrawPicture;
        /// <summary>
        /// Screen DPI divided by 96, measured in mainView_Loaded and 1.0 until then. It turns WPF
        /// device-independent sizes into pixel sizes for drawing, and screen pixels back into
        /// window units.
        /// </summary>
        private double magnifX = 1.0;
        private double magnifY = 1.0;
        public RoutedUICommand uiNextCommand { get; set; }
        public RoutedUICommand uiPrevCommand { get; set; }
        public RoutedUICommand uiNextOneCommand { get; set; }
        public RoutedUICommand uiPrevOneCommand { get; set; }
        public RoutedUICommand uiFullCommand { get; set; }
        /// <summary>
        /// Set on activation and cleared on deactivation or by the first StateChanged after it, so
        /// the full-screen style is re-applied at most once per activation.
        /// </summary>
        private bool activatedForStateChange;

        /// <summary>
        /// Builds the routed commands with their key gestures and binds them, then restores window
        /// geometry and state from Prefs.data. Opening a file waits for Loaded, where the DPI scale
        /// is known.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            App.mainView = this;

            // default shortcut key
            uiNextCommand = CreateMenuCommand(
                "next",
                new KeyGesture[]
                {
                    new KeyGesture(Key.Return),
                    new KeyGesture(Key.Right),
                    new KeyGesture(Key.Down),
                    new KeyGesture(Key.Space),
                });
            // Shift with the forward keys Return and Space steps back, alongside Left, Up and
            // Backspace.
            uiPrevCommand = CreateMenuCommand(
                "prev",
                new KeyGesture[]
                {
                    new KeyGesture(Key.Return, ModifierKeys.Shift),
                    new KeyGesture(Key.Left),
                    new KeyGesture(Key.Back),
                    new KeyGesture(Key.Up),
                    new KeyGesture(Key.Space, ModifierKeys.Shift),
                });
            // The single-step commands have only Shift+Right and Shift+Left, because plain Right
            // and Left are taken by next and prev.
            uiNextOneCommand = CreateMenuCommand(
                "nextOne",
                new KeyGesture[]
                {
                    new KeyGesture(Key.Right, ModifierKeys.Shift),
                });
            uiPrevOneCommand = CreateMenuCommand(
                "prevOne",
                new KeyGesture[]
                {
                    new KeyGesture(Key.Left, ModifierKeys.Shift),
                });
            uiFullCommand = CreateMenuCommand(
                "full",
                new KeyGesture[]
                {
                    new KeyGesture(Key.Return, ModifierKeys.Alt),
                });

            // Each command is always executable; whether there is anything to show is decided
            // inside DrawPicture.
            CommandBindings.Add(new CommandBinding(
                uiNextCommand,
                NextCommand,
                CanAlwaysTrue));
            CommandBindings.Add(new CommandBinding(
                uiPrevCommand,
                PrevCommand,
                CanAlwaysTrue));
            CommandBindings.Add(new CommandBinding(
                uiNextOneCommand,
                NextOneCommand,
                CanAlwaysTrue));
            CommandBindings.Add(new CommandBinding(
                uiPrevOneCommand,
                PrevOneCommand,
                CanAlwaysTrue));
            CommandBindings.Add(new CommandBinding(
                uiFullCommand,
                FullCommand,
                CanAlwaysTrue));

            // History can come back null from Prefs, and FixHistory, GetHistoryPage and the
            // context menu all index it without a null check, so an empty collection is made here.
            if (Prefs.data.history == null)
            {
                Prefs.data.history = new StringCollection();
            }

            // A stored width or height of zero or less means no geometry was saved, and the
            // window's defaults stay.
            if (Prefs.data.windowWidth > 0 && Prefs.data.windowHeight > 0)
            {
                Top = Prefs.data.windowTop;
                Left = Prefs.data.windowLeft;
                Width = Prefs.data.windowWidth;
                Height = Prefs.data.windowHeight;
            }
            // A window saved as minimized does not open minimized; it keeps its default state
            // instead.
            if (Prefs.data.windowState != WindowState.Minimized)
            {
                WindowState = Prefs.data.windowState;
            }
            // Full(true) runs after WindowState is restored, so the state it saves into
            // Prefs.data.windowState is the restored one, and leaving full screen returns to it.
            if (Prefs.data.full)
            {
                Full(Prefs.data.full);
            }
        }

        /// <summary>
        /// Runs once the window handle exists. It measures the DPI scale, then opens the first
        /// command-line argument that opens, or else the file and page stored in Prefs.
        /// </summary>
        private void mainView_Loaded(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("mainView_Loaded");

            // get screen magnifying rate
            WindowInteropHelper wih = new WindowInteropHelper(this);
            if (wih != null)
            {
                using (Graphics g = Graphics.FromHwnd(wih.Handle))
                {
                    // GDI reports DPI against a 96 DPI base, so at 144 DPI magnifX is 144 / 96 =
                    // 1.5.
                    magnifX = g.DpiX / 96.0;
                    magnifY = g.DpiY / 96.0;
                }
            }

            bool success = false;

            // try open from command line
            foreach (string filename in App.args)
            {
                // Arguments are tried in order. A failed attempt still builds a pool and draws,
                // and the first success ends the loop.
                success = OpenFileFresh(filename);
                if (success)
                {
                    break;
                }
            }

            // try open from history
            if (!success)
            {
                // Falls back to the last viewed path and page. If that path is no longer usable,
                // OpenFile still draws and the title becomes the program name.
                OpenFile(Prefs.data.filePath, Prefs.data.page);
            }
        }

        /// <summary>
        /// Wraps the gestures in a RoutedUICommand owned by MainWindow, with name used as both its
        /// text and its name.
        /// </summary>
        private RoutedUICommand CreateMenuCommand(string name, KeyGesture[] shortcuts)
        {
            InputGestureCollection collection = new InputGestureCollection();
            foreach (KeyGesture key in shortcuts)
            {
                collection.Add(key);
            }
            return new RoutedUICommand(name, name, typeof(MainWindow), collection);
        }

        /// <summary>
        /// True when a pool exists and its file or folder is still there; such a pool may still
        /// hold no pages.
        /// </summary>
        public bool IsEnablePool()
        {
            if (pool != null && pool.IsFileExist())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only when the pool is usable and has at least one page; FixTitle and FixPageNumber
        /// use this to decide whether to show counts.
        /// </summary>
        public bool HasContentPool()
        {
            if (IsEnablePool() && pool.GetCount() > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Appends " ." to the title as a busy marker during opens and redraws, and FixTitle
        /// replaces the whole title once the draw finishes. Dispatcher.Invoke lets it be called
        /// from a non-UI thread.
        /// </summary>
        private void ProgressOnTitle()
        {
            Dispatcher.Invoke(() =>
            {
                this.Title += " .";
            });
        }

        /// <summary>
        /// page is zero-based, so with pageNumber on, page 4 of a 20-page set shows as "name (5 /
        /// 20)".
        /// </summary>
        private void FixTitle(int page)
        {
            string filename = System.IO.Path.GetFileNameWithoutExtension(Prefs.data.filePath);
            if (HasContentPool())
            {
                if (Prefs.data.pageNumber)
                {
                    Title = string.Format("{0} ({1} / {2})",
                        filename,
                        page + 1,
                        pool.GetCount());
                }
                else
                {
                    Title = filename;
                }
            }
            else if (IsEnablePool())
            {
                // A usable pool with no pages shows only the file name.
                Title = filename;
            }
            else
            {
                // With no usable pool, the program name replaces the file name.
                Title = "PictureSetViewLite";
            }
        }

        /// <summary>
        /// Shows the same one-based page as the title in the overlay text block, and clears it when
        /// there are no pages or page numbers are off.
        /// </summary>
        private void FixPageNumber(int page)
        {
            if (HasContentPool() && Prefs.data.pageNumber)
            {
                textblockPage.Text = string.Format("{0}   /   {1}",
                    page + 1,
                    pool.GetCount());
            }
            else
            {
                textblockPage.Text = "";
            }
        }

        /// <summary>
        /// Draws the page chosen by turn, starting from Prefs.data.page, at gridMain's pixel size.
        /// Passing bUiThread as false skips updating the jump dialog.
        /// </summary>
        public void DrawPicture(
            PageTurnRequest turn,
            bool bUiThread = true)
        {
            // Reentrancy guard: resizing, key repeat and menu clicks can all call DrawPicture
            // while a draw is in progress, and the nested call is dropped rather than queued. The
            // flag is cleared in finally, so a draw that throws does not block later draws.
            if (enterDrawPicture)
            {
                return;
            }
            else
            {
                enterDrawPicture = true;
            }

            try
            {
                ProgressOnTitle();

                // calc draw window size
                int w = (int)(gridMain.RenderSize.Width * magnifX);
                // Render sizes are device-independent, so multiplying by the DPI scale gives
                // pixels: an 800-unit-wide grid at 1.5 asks for a 1200-pixel-wide bitmap. The
                // height uses magnifY the same way.
                int h = (int)(gridMain.RenderSize.Height * magnifY);

                // create bitmap stream
                int pageSaved = Prefs.data.page;
                // PageBitmap works out the target page and layout from the saved page and the last
                // pageType; its page and pageType fields hold the result and are read after the
                // call.
                PageBitmap pb = new PageBitmap(pageSaved, pageType);
                // The stream can be null; the check on the UI thread decides whether that clears
                // the image or keeps it.
                MemoryStream bms = pb.GetPageBitmapStream(
                    pool, turn, w, h, Prefs.data.ltor, Prefs.data.single);

                // fix jump dialog box page number
                if (jumpDlg != null && bUiThread)
                {
                    // The dialog follows the page that was actually reached, not the one
                    // requested.
                    jumpDlg.ChangePageNumber(pb.page);
                }

                // draw picture on UI thread
                Dispatcher.Invoke(() =>
                {
                    // fix Window title
                    FixTitle(pb.page);

                    // The image is replaced when there is a new bitmap, when there is nothing to
                    // show (Source becomes null), or when the page moved. Only a null stream for
                    // the same page of a non-empty set leaves the old picture on screen.
                    if (bms != null || !HasContentPool() || pb.page != pageSaved)
                    {
                        BitmapSource bmsSource = null;
                        if (bms != null)
                        {
                            BitmapImage bitmap = new BitmapImage();
                            bitmap.BeginInit();
                            bitmap.StreamSource = bms;
                            bitmap.EndInit();
                            if (Prefs.data.grayScale)
                            {
                                // Gray scale is applied at display time by converting the pixel
                                // format, so toggling it needs only a redraw with the same stream.
                                bmsSource = new FormatConvertedBitmap(bitmap, PixelFormats.Gray32Float, null, 0);
                            }
                            else
                            {
                                bmsSource = bitmap;
                            }
                        }
                        imageMain.Source = bmsSource;
                        FixPageNumber(pb.page);
                    }
                });

                // save page number to prefs
                if (pool != null)
                {
                    // The pool is told which page is now shown, once the image has been set.
                    pool.Fill(pb.page);
                }
                // The page and layout reached become the starting point of the next DrawPicture.
                Prefs.data.page = pb.page;
                pageType = pb.pageType;
            }
            finally
            {
                enterDrawPicture = false;
            }
        }

        /// <summary>
        /// Replaces the pool with one built for path, uses page when it is in range, then draws. It
        /// returns whether the new pool is usable, and draws even when it is not.
        /// </summary>
        private bool OpenFile(string path, int page)
        {
            ProgressOnTitle();

            bool bOpened = false;
            // Records the outgoing file with its current page before the pool and Prefs change, so
            // reopening it later resumes there.
            FixHistory();
            if (pool != null)
            {
                // The old pool is joined before the new one is built, so its work is done before
                // it is dropped.
                pool.Join();
            }
            pool = new BitmapPool(path, Prefs.data.withSubdirectory, Prefs.data.alphabetical);

            // preset
            Prefs.data.page = 0;

            // Page was preset to 0, and 0 stays when the pool is unusable or the requested page is
            // past the end.
            if (IsEnablePool())
            {
                // The path stored is the pool's own filePath, not the argument.
                Prefs.data.filePath = pool.filePath;

                // page number checked
                if (page < pool.GetCount())
                {
                    // A page equal to or above the count keeps 0: in a 10-page set, page 10 opens
                    // at the first page.
                    Prefs.data.page = page;
                }

                // it's an image file in a directory
                if (pool.containerType == BitmapPool.ContainerType.DIR
                    && BitmapPool.HasImageExt(path))
                {
                    // Opening one image inside a folder shows that image, so its index in the
                    // folder list overrides the history page.
                    Prefs.data.page = pool.GetIndexOfFiles(path);
                }
                // This second FixHistory puts the new file and its starting page at the front of
                // the history.
                FixHistory();
                bOpened = true;

                // fix jump dialog setting
                if (jumpDlg != null)
                {
                    jumpDlg.Setup();
                }
            }
            else
            {
                if (jumpDlg != null)
                {
                    // A failed open closes the jump dialog, since it has no set to jump within.
                    jumpDlg.Close();
                }
            }

            // Draws CURRENT at the page set above; after a failed open this clears the image and
            // the title.
            DrawPicture(PageTurnRequest.CURRENT);

            return bOpened;
        }

        /// <summary>
        /// Opens path at the page the history remembers for it, or page 0, with the layout state
        /// reset.
        /// </summary>
        public bool OpenFileFresh(string path)
        {
            pageType = PageType.NONE;
            return OpenFile(path, GetHistoryPage(path));
        }

        /// <summary>
        /// Moves the current file to the front of the history as "path|page", removing any older
        /// entry for the same path compared without case, and trims the list to 16. With 16 entries
        /// and a new file, the insert makes 17 and the loop drops the oldest.
        /// </summary>
        private void FixHistory()
        {
            // An empty path means no file is open, so there is nothing to record.
            if (Prefs.data.filePath.Length == 0)
            {
                return;
            }

            // With history off, existing entries are kept but no longer updated.
            if(!Prefs.data.enableHistory)
            {
                return;
            }

            string entry = Prefs.data.filePath + "|" + Prefs.data.page.ToString();
            int newIndex = -1;
            StringCollection history = Prefs.data.history;
            for (int i = 0; i < history.Count; i++)
            {
                // Only the path part before '|' is compared; the new entry replaces the stored
                // page.
                string path = history[i].Split(new char[] { '|' })[0];
                if (String.Compare(path, Prefs.data.filePath, true) == 0)
                {
                    newIndex = i;
                    break;
                }
            }
            if (newIndex >= 0)
            {
                history.RemoveAt(newIndex);
            }
            history.Insert(0, entry);
            while (history.Count > 16)
            {
                history.RemoveAt(history.Count - 1);
            }
        }

        /// <summary>
        /// Returns the stored page of the first history entry whose path matches ignoring case, or
        /// 0 when none matches.
        /// </summary>
        private int GetHistoryPage(string path)
        {
            StringCollection history = Prefs.data.history;
            for (int i = 0; i < history.Count; i++)
            {
                string[] entry = history[i].Split(new char[] { '|' });
                if (String.Compare(entry[0], path, true) == 0)
                {
                    try
                    {
                        // A malformed or missing page part falls back to page 0. Without a '|'
                        // entry[1] throws IndexOutOfRange, and the catch turns that into 0 as well.
                        return Int32.Parse(entry[1]);
                    }
                    catch (Exception)
                    {
                        return 0;
                    }
                }
            }
            return 0;
        }

        // get divided area on window
        private DividedArea GetMousePosDividedArea(double w, double h, Point mp)
        {
            // Splits the window into three columns and two rows. With w 900, h 600 and a point at
            // (500, 400), 400 is not below 300 so the row is bottom, and 500 lies between 300 and
            // 600, giving BOTTOM_CENTER. A point exactly on a boundary falls into the lower or
            // right area.
            bool isTop = mp.Y < h / 2;
            if (mp.X < w / 3)
            {
                return isTop ? DividedArea.TOP_LEFT : DividedArea.BOTTOM_LEFT;
            }
            else if (mp.X < w * 2 / 3)
            {
                return isTop ? DividedArea.TOP_CENTER : DividedArea.BOTTOM_CENTER;
            }
            else
            {
                return isTop ? DividedArea.TOP_RIGHT : DividedArea.BOTTOM_RIGHT;
            }
        }

        /// <summary>
        /// Keeps every bound command enabled.
        /// </summary>
        public void CanAlwaysTrue(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public void NextCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DrawPicture(PageTurnRequest.NEXT);
        }

        public void PrevCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DrawPicture(PageTurnRequest.PREV);
        }

        public void NextOneCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DrawPicture(PageTurnRequest.NEXT_ONE);
        }

        public void PrevOneCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DrawPicture(PageTurnRequest.PREV_ONE);
        }

        /// <summary>
        /// Toggles full screen; the F key and a double-click in the top-left area do the same.
        /// </summary>
        public void FullCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Full(!Prefs.data.full);
        }

        /// <summary>
        /// PointToScreen gives device pixels, and dividing by the DPI scale gives the units that
        /// Window.Left and Top use. At 1.5, screen pixel (1500, 900) becomes (1000, 600).
        /// </summary>
        private Point PointToLogicalScreen(Point p)
        {
            Point ps = this.PointToScreen(p);
            return new Point(
                ps.X / magnifX,
                ps.Y / magnifY);
        }
        /// <summary>
        /// Creates the jump dialog only when none exists; later calls just focus it. A negative
        /// mousePoint.Y asks for the vertical middle of the grid instead of the click height.
        /// </summary>
        public void JumpCommand(Point mousePoint)
        {
            if (jumpDlg == null)
            {
                // There is nothing to jump within when no pool is usable.
                if (!IsEnablePool())
                {
                    return;
                }

                jumpDlg = new JumpDlg();
                jumpDlg.Owner = this;
                jumpDlg.mainView = this;
                jumpDlg.Setup();

                // set jumpDlg position offset mainWindow
                double ofsX = (gridMain.ActualWidth - jumpDlg.Width) / 2;
                // Centers the dialog horizontally over gridMain, and pins it to the left edge when
                // it is wider than the grid.
                if (ofsX < 0)
                {
                    ofsX = 0;
                }
                double ofsY = mousePoint.Y;
                if (mousePoint.Y < 0)
                {
                    ofsY = gridMain.ActualHeight / 2;
                }
                // Only a maximized window pulls the dialog up so its bottom stays inside the grid;
                // in a normal window it may extend below.
                if (WindowState == WindowState.Maximized
                    && ofsY + jumpDlg.Height > gridMain.ActualHeight)
                {
                    ofsY = gridMain.ActualHeight - jumpDlg.Height;
                }

                // set jumpDlg position to calc with magnifX, magnifY
                Point calcedOfs = PointToLogicalScreen(
                    new Point(ofsX, ofsY));
                // The offsets are window coordinates until converted here into screen units.
                jumpDlg.Left = calcedOfs.X;
                jumpDlg.Top = calcedOfs.Y;
                jumpDlg.Show();
            }
            else
            {
                jumpDlg.Focus();
            }
        }

        /// <summary>
        /// Keeps a single files dialog; later calls call its Act instead of making another.
        /// </summary>
        private void FilesCommand()
        {
            if (filesDlg == null)
            {
                filesDlg = new FilesDlg();
                filesDlg.Owner = this;
                filesDlg.mainView = this;
                filesDlg.Show();
            }
            else
            {
                filesDlg.Act();
            }
        }

        /// <summary>
        /// Starts in the last folder used if it still exists. On OK it remembers the chosen file's
        /// folder and opens the file fresh.
        /// </summary>
        private void OpenCommand()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            if (Directory.Exists(Prefs.data.fileOpenDir))
            {
                dlg.InitialDirectory = Prefs.data.fileOpenDir;
            }
            dlg.FileName = "";
            // The filter's display text comes from resources, and the patterns follow after the
            // '|'.
            dlg.Filter = Properties.Resources.r_FileFilterName
                + "|*.jpg;*jpeg;*.png;*.gif;*.bmp;*.tif;*.tiff;*.zip;*.cbz";
            // ShowDialog returns bool?, and the cast turns a cancel (false) into no open.
            if ((bool)dlg.ShowDialog(this))
            {
                Prefs.data.fileOpenDir = Path.GetDirectoryName(dlg.FileName);
                OpenFileFresh(dlg.FileName);
            }
        }

        private void SingleCommand()
        {
            Prefs.data.single = !Prefs.data.single;
            DrawPicture(PageTurnRequest.CURRENT);
        }

        /// <summary>
        /// Returns the first top-level context menu item with the given name, or null when none has
        /// it.
        /// </summary>
        private MenuItem ContextMenuFindName(string name)
        {
            foreach (MenuItem mi in ContextMenu.Items)
            {
                if (mi.Name == name)
                {
                    return mi;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the history entry whose path equals the clicked item's header, ignoring case, and
        /// opens it at that entry's page. An entry without '|' keeps path "" and never matches.
        /// </summary>
        private void OpenRecent_Clicked(object sender, RoutedEventArgs e)
        {
            StringCollection history = Prefs.data.history;
            for(int i = 0; i < history.Count; i++)
            {
                string[] entry = history[i].Split(new char[] { '|' });
                string path = "";
                int page = 0;
                if(entry.Length > 1)
                {
                    path = entry[0];
                    try
                    {
                        page = Int32.Parse(entry[1]);
                    }
                    catch(Exception)
                    {
                        page = 0;
                    }
                }
                if(String.Compare((string)((MenuItem)sender).Header,path,true) == 0)
                {
                    // Like OpenFileFresh, a new set starts with no pageType; the page is the one
                    // stored in the entry.
                    pageType = PageType.NONE;
                    // Calls OpenFile directly, so the page comes from this entry rather than from
                    // GetHistoryPage.
                    OpenFile((string)((MenuItem)sender).Header, page);
                    break;
                }
            }          
        }

        /// <summary>
        /// Rebuilds the recent-files submenu from the history each time, then syncs check marks
        /// with Prefs.data and enables the navigation items only when a pool is usable.
        /// </summary>
        private void OpenContextMenu()
        {
            // create recently files menu
            MenuItem menuItemOpenRecent = ContextMenuFindName("menuItemOpenRecent");
            // Old items are cleared first, so each opening lists the current history exactly once.
            menuItemOpenRecent.Items.Clear();
            StringCollection history = Prefs.data.history;
            for (int i = 0; i < history.Count; i++)
            {
                MenuItem newMenuItem = new MenuItem();
                // The header shows only the path; OpenRecent_Clicked matches this header back to
                // its entry.
                newMenuItem.Header = history[i].Split(new char[] { '|' })[0];
                newMenuItem.Click += new RoutedEventHandler(OpenRecent_Clicked);
                menuItemOpenRecent.Items.Add(newMenuItem);
            }

            // system menu - check & enable
            foreach (var it in ContextMenu.Items)
            {
                // Items that are not MenuItem, such as separators, are skipped.
                if(it.GetType() != typeof(MenuItem))
                {
                    continue;
                }
                var itm = (MenuItem)it;
                switch (itm.Name)
                {
                    case "menuItemFull":
                        itm.IsChecked = Prefs.data.full;
                        break;
                    case "menuItemSingle":
                        itm.IsChecked = Prefs.data.single;
                        break;
                    case "menuItemLtoR":
                        itm.IsChecked = Prefs.data.ltor;
                        break;
                    case "menuItemAlphabetical":
                        itm.IsChecked = Prefs.data.alphabetical;
                        break;
                    case "menuItemPageNumber":
                        itm.IsChecked = Prefs.data.pageNumber;
                        break;
                    case "menuItemWithSubdirectory":
                        itm.IsChecked = Prefs.data.withSubdirectory;
                        break;
                    case "menuItemGrayScale":
                        itm.IsChecked = Prefs.data.grayScale;
                        break;
                    case "menuItemHistory":
                        itm.IsChecked = Prefs.data.enableHistory;
                        break;
                    // The go and page-turn items are disabled when there is no usable pool.
                    case "menuItemGo":
                    case "menuItemNext":
                    case "menuItemPrev":
                    case "menuItemNextOne":
                    case "menuItemPrevOne":
                        itm.IsEnabled = IsEnablePool();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Refreshes the menu state before showing it, as ContextMenuOpening does for a
        /// right-click.
        /// </summary>
        private void ContextMenuCommand()
        {
            OpenContextMenu();
            ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Reading direction changes only the layout, so Prefs.data.page is kept and the current
        /// page is redrawn.
        /// </summary>
        private void LtoRCommand()
        {
            Prefs.data.ltor = !Prefs.data.ltor;
            DrawPicture(PageTurnRequest.CURRENT);
        }

        /// <summary>
        /// The pool is re-sorted in place. Prefs.data.page is not changed, so the same index is
        /// drawn in the new order.
        /// </summary>
        private void AlphabeticalCommand()
        {
            Prefs.data.alphabetical = !Prefs.data.alphabetical;
            if (IsEnablePool())
            {
                ProgressOnTitle();
                pool.ChangeSort(Prefs.data.alphabetical);
            }
            DrawPicture(PageTurnRequest.CURRENT);
        }

        private void PageNumberCommand()
        {
            Prefs.data.pageNumber = !Prefs.data.pageNumber;
            DrawPicture(PageTurnRequest.CURRENT);
        }

        /// <summary>
        /// Rebuilds the pool's list with or without subfolders and keeps the page in range: page 30
        /// with 12 new pages becomes 11, and an empty list gives 0.
        /// </summary>
        private void WithSubdirectoryCommand()
        {
            Prefs.data.withSubdirectory = !Prefs.data.withSubdirectory;
            if (IsEnablePool())
            {
                ProgressOnTitle();
                if (jumpDlg != null)
                {
                    // Waits on the jump dialog before the pool's list changes; Setup runs again
                    // once the list is rebuilt.
                    jumpDlg.WaitActor();
                }
                pool.ChangeWithSubdirectory(Prefs.data.withSubdirectory, Prefs.data.alphabetical);
                if (HasContentPool())
                {
                    if (Prefs.data.page > pool.GetCount() - 1)
                    {
                        Prefs.data.page = pool.GetCount() - 1;
                    }
                }
                else
                {
                    Prefs.data.page = 0;
                }
                if (jumpDlg != null)
                {
                    jumpDlg.Setup();
                }
            }
            DrawPicture(PageTurnRequest.CURRENT);
        }

        private void GrayScaleCommand()
        {
            Prefs.data.grayScale = !Prefs.data.grayScale;
            DrawPicture(PageTurnRequest.CURRENT);
        }

        /// <summary>
        /// Entering full screen saves the window state, removes the border and resizing, and
        /// maximizes. Leaving puts the border and resizing back and restores the saved state.
        /// </summary>
        private void Full(bool bFull)
        {
            if(bFull)
            {
                Prefs.data.full = true;

                // Saved before maximizing, so leaving full screen, or closing and reopening,
                // returns to the state the window had before.
                Prefs.data.windowState = this.WindowState;
                this.ResizeMode = ResizeMode.NoResize;
                this.WindowStyle = WindowStyle.None;
                this.WindowState = WindowState.Maximized;
            }
            else
            {
                Prefs.data.full = false;

                this.ResizeMode = ResizeMode.CanResize;
                this.WindowStyle = WindowStyle.SingleBorderWindow;
                this.WindowState = Prefs.data.windowState;
            }
        }

        /// <summary>
        /// Brings the window forward, first restoring it to the saved state if it is minimized.
        /// </summary>
        public void Act()
        {
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = Prefs.data.windowState;
            }
            this.Activate();
        }

        /// <summary>
        /// Single-letter shortcuts alongside the command gestures; every key press is marked
        /// handled, whether or not it matched a letter here.
        /// </summary>
        private void mainView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.N)
            {
                NextCommand(sender, null);
            }
            else if (e.Key == Key.B)
            {
                PrevCommand(sender, null);
            }
            else if (e.Key == Key.Q)
            {
                Close();
            }
            else if (e.Key == Key.F)
            {
                Full(!Prefs.data.full);
            }
            else if (e.Key == Key.A)
            {
                this.WindowState = WindowState.Minimized;
            }
            else if (e.Key == Key.G)
            {
                // A negative Y places the jump dialog at its default height.
                JumpCommand(new Point(-1, -1));
            }
            else if (e.Key == Key.O)
            {
                OpenCommand();
            }
            else if (e.Key == Key.S)
            {
                SingleCommand();
            }
            else if (e.Key == Key.M)
            {
                ContextMenuCommand();
            }
            else if (e.Key == Key.L)
            {
                FilesCommand();
            }

            e.Handled = true;
        }

        /// <summary>
        /// A single left click acts by area: top center opens the menu, bottom center the jump
        /// dialog, and bottom left and right turn pages. The top corners do nothing on a single
        /// click.
        /// </summary>
        private void mainView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Trace.WriteLine("mainView_MouseLeftButtonDown");
            Activate();

            double w = this.ActualWidth;
            double h = this.ActualHeight;
            var mp = e.GetPosition(this);

            DividedArea area = GetMousePosDividedArea(w, h, mp);
            if (area == DividedArea.TOP_CENTER)
            {
                ContextMenuCommand();
            }
            else if (area == DividedArea.BOTTOM_CENTER)
            {
                JumpCommand(mp);
            }
            else if (area == DividedArea.BOTTOM_LEFT)
            {
                // In left-to-right mode the left side goes back; otherwise the left side goes
                // forward, so the side to click matches the reading direction.
                if (Prefs.data.ltor)
                {
                    PrevCommand(sender, null);
                }
                else
                {
                    NextCommand(sender, null);
                }
            }
            else if (area == DividedArea.BOTTOM_RIGHT)
            {
                if (Prefs.data.ltor)
                {
                    NextCommand(sender, null);
                }
                else
                {
                    PrevCommand(sender, null);
                }
            }
        }

        /// <summary>
        /// A double-click in the top-left area toggles full screen; the other areas do nothing
        /// here.
        /// </summary>
        private void mainView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Trace.WriteLine("mainView_MouseDoubleClick");
            Activate();

            double w = RenderSize.Width;
            double h = RenderSize.Height;
            var mp = e.GetPosition(this);

            DividedArea area = GetMousePosDividedArea(w, h, mp);
            if (area == DividedArea.TOP_LEFT)
            {
                menuItemFull_Click(sender, null);
            }
        }

        private void mainView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Trace.WriteLine("mainView_MouseRightButtonDown");
        }

        private void menuItemOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenCommand();
        }

        private void menuItemFiles_Click(object sender, RoutedEventArgs e)
        {
            FilesCommand();
        }

        /// <summary>
        /// Joins the pool, closes the dialogs, records the current page in the history, then saves
        /// window geometry and prefs.
        /// </summary>
        private void mainView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (pool != null)
            {
                pool.Join();
            }

            if (jumpDlg != null)
            {
                jumpDlg.Close();
            }

            if (filesDlg != null)
            {
                filesDlg.Close();
            }

            FixHistory();

            // Bounds are stored only in the normal state, so a maximized or minimized size never
            // becomes the restore size.
            if (WindowState == WindowState.Normal)
            {
                Prefs.data.windowTop = Top;
                Prefs.data.windowLeft = Left;
                Prefs.data.windowWidth = this.Width;
                Prefs.data.windowHeight = this.Height;
            }
            // In full screen the window is forced maximized, so the state saved on entering full
            // screen is kept instead.
            if (!Prefs.data.full)
            {
                Prefs.data.windowState = this.WindowState;
            }
            Prefs.data.Save();
        }

        private void menuItemNext_Click(object sender, RoutedEventArgs e)
        {
            NextCommand(sender, null);
        }

        private void menuItemPrev_Click(object sender, RoutedEventArgs e)
        {
            PrevCommand(sender, null);
        }

        private void menuItemExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void menuItemFull_Click(object sender, RoutedEventArgs e)
        {
            Full(!Prefs.data.full);
        }

        /// <summary>
        /// Every size change redraws the current page at the new pixel size; DrawPicture's guard
        /// drops calls that arrive during a draw.
        /// </summary>
        private void mainView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawPicture(PageTurnRequest.CURRENT);
        }

        private void menuItemNextOne_Click(object sender, RoutedEventArgs e)
        {
            DrawPicture(PageTurnRequest.NEXT_ONE);
        }

        private void menuItemPrevOne_Click(object sender, RoutedEventArgs e)
        {
            DrawPicture(PageTurnRequest.PREV_ONE);
        }

        private void menuItemGo_Click(object sender, RoutedEventArgs e)
        {
            // request mousepoint.y < 0 then open default offset position jump dialog
            JumpCommand(new Point(-1, -1));
        }

        private void menuItemMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void menuItemSingle_Click(object sender, RoutedEventArgs e)
        {
            SingleCommand();
        }

        private void mainView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            OpenContextMenu();
        }

        private void menuItemLtoR_Click(object sender, RoutedEventArgs e)
        {
            LtoRCommand();
        }

        private void menuItemAlphabetical_Click(object sender, RoutedEventArgs e)
        {
            AlphabeticalCommand();
        }

        private void menuItemPageNumber_Click(object sender, RoutedEventArgs e)
        {
            PageNumberCommand();
        }

        /// <summary>
        /// Only the first of the dropped files is opened.
        /// </summary>
        private void mainView_Drop(object sender, DragEventArgs e)
        {
            string[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop, false);
            if (fileNames != null && fileNames.Length > 0)
            {
                OpenFileFresh(fileNames[0]);
            }
        }

        private void menuItemWithSubdirectory_Click(object sender, RoutedEventArgs e)
        {
            WithSubdirectoryCommand();
        }

        private void menuItemGrayScale_Click(object sender, RoutedEventArgs e)
        {
            GrayScaleCommand();
        }

        /// <summary>
        /// Stops or resumes history updates; entries already stored stay.
        /// </summary>
        private void menuItemHistory_Click(object sender, RoutedEventArgs e)
        {
            Prefs.data.enableHistory = !Prefs.data.enableHistory;
        }

        /// <summary>
        /// Keeps a single about dialog; a second click focuses it.
        /// </summary>
        private void menuItemAbout_Click(object sender, RoutedEventArgs e)
        {
            if (aboutDlg == null)
            {
                aboutDlg = new AboutDlg();
                aboutDlg.mainView = this;
                aboutDlg.Owner = this;
                aboutDlg.Show();
            }
            else
            {
                aboutDlg.Focus();
            }
        }

        /// <summary>
        /// The input method is turned off each time the window is activated, so typed letters
        /// arrive as plain key presses for the shortcuts.
        /// </summary>
        private void mainView_Activated(object sender, EventArgs e)
        {
            activatedForStateChange = true;
            InputMethod.SetIsInputMethodEnabled(this, false);
        }

        private void mainView_Deactivated(object sender, EventArgs e)
        {
            activatedForStateChange = false;
        }

        /// <summary>
        /// After activation, the first state change re-applies the borderless, non-resizable style
        /// when the window is maximized in full-screen mode. The flag is cleared first, so setting
        /// WindowState here cannot run this again.
        /// </summary>
        private void mainView_StateChanged(object sender, EventArgs e)
        {
            if(activatedForStateChange)
            {
                activatedForStateChange = false;
                if (WindowState == WindowState.Maximized && Prefs.data.full)
                {
                    this.ResizeMode = ResizeMode.NoResize;
                    this.WindowStyle = WindowStyle.None;
                    this.WindowState = WindowState.Maximized;
                }
            }
        }
    }
}
