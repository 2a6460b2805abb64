/*
 * Shows a list of files produced by an external command chosen from the script list. Selecting a
 * script runs it and turns each non-blank line of its standard output into an entry, preselecting
 * the current file. Enter or a double-click opens the selected path in the main window, then
 * either closes this dialog or brings the main window forward. Window bounds, window state, the
 * script choice and the close option persist through Prefs.data, and the dialog clears
 * mainView.filesDlg once it closes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace PictureSetViewLite
{
	/// <summary>
	/// FilesDlg.xaml の相互作用ロジック
	/// </summary>
	public partial class FilesDlg : Window
	{
		public MainWindow mainView;
		/// <summary>
		/// This is 0 until Loaded, 1 while waiting for the selected item's container to exist, and
		/// 2 once that container has been focused in LayoutUpdated.
		/// </summary>
		int afterLoaded = 0;

		public RoutedUICommand uiOpenCommand { get; set; }
		public RoutedUICommand uiCloseCommand { get; set; }

		public FilesDlg()
		{
			// The model is the DataContext before the XAML loads, so the lists are bound when the
			// saved script is selected below.
			this.DataContext = new FilesDlgModel();
			InitializeComponent();

			if (Prefs.data.filesDlgWidth > 0 && Prefs.data.filesDlgHeight > 0) {
				this.Top = Prefs.data.filesDlgTop;
				this.Left = Prefs.data.filesDlgLeft;
				this.Width = Prefs.data.filesDlgWidth;
				this.Height = Prefs.data.filesDlgHeight;
				this.WindowState = Prefs.data.filesDlgWindowState;
			}
			// Setting SelectedIndex raises cbSelectScript_SelectionChanged, which runs the script
			// and fills the list; a saved index past the end falls back to 0.
			if (cbSelectScript.Items.Count > Prefs.data.filesScriptIndex) {
				cbSelectScript.SelectedIndex = Prefs.data.filesScriptIndex;
			} else {
				cbSelectScript.SelectedIndex = 0;
			}
			cbClose.IsChecked = Prefs.data.filesDlgClose;

			uiOpenCommand = CreateMenuCommand("open",
				new KeyGesture(Key.Enter));
			this.CommandBindings.Add(
				new CommandBinding(uiOpenCommand,
					OpenCommand, CanAlwaysTrue));

			uiCloseCommand = CreateMenuCommand("close",
				new KeyGesture(Key.Escape));
			this.CommandBindings.Add(
				new CommandBinding(uiCloseCommand,
					CloseCommand, CanAlwaysTrue));
		}
		/// <summary>
		/// As a field initializer it holds the saved state before the constructor body runs; Act
		/// restores it when the window is minimized.
		/// </summary>
		private System.Windows.WindowState savedState = Prefs.data.filesDlgWindowState;

		private RoutedUICommand CreateMenuCommand(string name, params KeyGesture[] shortcuts)
		{
			var gestures = new InputGestureCollection();
			foreach (var shortcut in shortcuts) {
				gestures.Add(shortcut);
			}
			return new RoutedUICommand(name, name, typeof(MainWindow), gestures);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			lbFiles.Focus();
			// The item container may not be generated yet at Loaded; in that case
			// Window_LayoutUpdated focuses it later.
			if (lbFiles.SelectedItem != null && 0 == afterLoaded) {
				UIElement uie = lbFiles.ItemContainerGenerator.ContainerFromItem(lbFiles.SelectedItem) as UIElement;
				if (null != uie) {
					uie.Focus();
				}
			}
			afterLoaded = 1;
		}

		private void Window_LayoutUpdated(object sender, EventArgs e)
		{
			if (1 == afterLoaded && lbFiles.SelectedItem != null) {
				UIElement uie = lbFiles.ItemContainerGenerator.ContainerFromItem(lbFiles.SelectedItem) as UIElement;
				if (null != uie) {
					uie.Focus();
					afterLoaded = 2;
				}
			}
		}

		string RunScriptCommand(string command, string param, string encoding)
		{
			try {
				Encoding enc;
				// An empty encoding attribute falls back to the current culture's ANSI code page
				// for reading the output.
				if (0 < encoding.Length) {
					enc = Encoding.GetEncoding(encoding);
				} else {
					enc = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.ANSICodePage);
				}
				ProcessStartInfo info = new ProcessStartInfo(command, param);
				info.UseShellExecute = false;
				info.RedirectStandardOutput = true;
				info.RedirectStandardError = true;
				info.CreateNoWindow = true;
				info.WorkingDirectory = FilesScriptItem.GetFilesScriptsPath();
				info.StandardOutputEncoding = enc;
				Process process = Process.Start(info);
				// The error stream is drained in the background, so a script that fills it cannot
				// block while output is read to the end before WaitForExit.
				process.BeginErrorReadLine();
				string outStr = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				process.Close();
				return outStr;
			} catch (Exception) {
				return "";
			}
		}

		private void cbSelectScript_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			FilesDlgModel model = (FilesDlgModel)this.DataContext;

			Prefs.data.filesScriptIndex = cbSelectScript.SelectedIndex;
			FilesScriptItem scriptItem = model.FilesScriptList[cbSelectScript.SelectedIndex];

			string[] fileList = RunScriptCommand(scriptItem.command, scriptItem.param, scriptItem.encoding).Split(new Char[] { '\n' });
			List<FileItem> newitems = new List<FileItem>();
			int index = 0;
			int cnt = 0;		// count of items added so far
			foreach (string file in fileList) {
				// Trim also removes the carriage return that splitting CRLF output on the newline
				// alone leaves behind.
				string filepath = file.Trim();
				if (filepath.Length <= 0)
					continue;

				FileItem item = new FileItem();
				item.Name = Path.GetFileName(filepath);
				item.path = filepath;

				// index counts only kept lines, so blank lines do not shift it; with no match it
				// stays 0.
				if (String.Compare(Prefs.data.filePath, filepath, StringComparison.CurrentCultureIgnoreCase) == 0)
					index = cnt;		// the selected item
				newitems.Add(item);
				cnt++;
			}
			model.FileItemList = newitems;

			// Scrolls to at most two items past the selection, clamped to the last item, so the
			// selection is not left at the bottom edge. With 10 items, index 3 scrolls to 5 and
			// index 8 scrolls to 9.
			if (lbFiles.Items.Count > index) {
				int c = index;
				for (int i = 0; i < 2; i++) {
					if (lbFiles.Items.Count - 1 <= c)
						break;
					c++;
				}
				lbFiles.ScrollIntoView(lbFiles.Items[c]);
				lbFiles.SelectedItem = lbFiles.Items[index];
			}
		}

		public void CanAlwaysTrue(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		public void OpenCommand(object sender, ExecutedRoutedEventArgs e)
		{
			if (lbFiles.SelectedIndex < 0)
				return;

			FilesDlgModel model = (FilesDlgModel)this.DataContext;

			Prefs.data.fileItemIndex = lbFiles.SelectedIndex;

			mainView.OpenFileFresh(model.FileItemList[lbFiles.SelectedIndex].path);

			Prefs.data.filesDlgClose = cbClose.IsChecked == true;
			if (Prefs.data.filesDlgClose) {
				this.Close();
			} else {
				mainView.Act();
			}
		}

		public void CloseCommand(object sender, ExecutedRoutedEventArgs e)
		{
			this.Close();
		}

		private void lbFiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// The list opens only when the click position lies inside the selected item's
			// container, so double-clicks elsewhere in the list do nothing.
			UIElement element = lbFiles.ItemContainerGenerator.ContainerFromItem(lbFiles.SelectedItem) as UIElement;
			if (null != element) {
				if (null != element.InputHitTest(e.GetPosition(element)))
					OpenCommand(sender, null);
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Bounds are stored only in the Normal state, so a maximized size does not replace
			// them, and Minimized is never saved as the state to reopen in.
			if (WindowState.Normal == WindowState) {
				Prefs.data.filesDlgTop = this.Top;
				Prefs.data.filesDlgLeft = this.Left;
				Prefs.data.filesDlgWidth = this.Width;
				Prefs.data.filesDlgHeight = this.Height;
			}
			if (WindowState.Minimized != this.WindowState) {
				Prefs.data.filesDlgWindowState = this.WindowState;
			}
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			mainView.filesDlg = null;
		}

		public void Act()
		{
			if (WindowState.Minimized == WindowState) {
				WindowState = savedState;
			}
			Activate();
		}

		private void Window_StateChanged(object sender, EventArgs e)
		{
			// Tracks the last non-minimized state for Act to restore.
			if (WindowState.Minimized != WindowState) {
				savedState = WindowState;
			}
		}

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			// Q closes the dialog and L switches to the main window.
			if (e.Key == Key.Q) {
				this.Close();
				e.Handled = true;
			} else if(e.Key == Key.L) {
				mainView.Act();
				e.Handled = true;
			}
		}

		private void lbFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

		}
	}
}
