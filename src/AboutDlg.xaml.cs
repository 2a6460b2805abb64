/*
 * Shows the about text and the executing assembly's version; closing the window clears the main
 * window's aboutDlg reference, so mainView must be set before it closes.
 */
using System.Windows;

namespace PictureSetViewLite
{
	/// <summary>
	/// AboutDlg.xaml の相互作用ロジック
	/// </summary>
	public partial class AboutDlg : Window
	{
		public MainWindow mainView;

		public AboutDlg()
		{
			InitializeComponent();
			label.Content = Properties.Resources.r_About;
			label1.Content = "Version " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
		}

		private void Window_Closed(object sender, System.EventArgs e)
		{
			mainView.aboutDlg = null;
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
