/*
 * Runs the page-jump dialog, where a slider and a text box pick a page to show in the main window.
 * The UI thread stores each requested page in the page actor and wakes the jump actor. The jump
 * actor then polls that page every 100 ms and redraws until the value stops changing, so a dragged
 * slider ends on its last position. CalcPageNumber mirrors slider positions when pages read right
 * to left. Two flags keep slider updates made by code, and redraws started by the actor, from
 * feeding back into each other.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Threading;

namespace PictureSetViewLite
{
	/// <summary>
	/// JumpDlg.xaml の相互作用ロジック
	/// </summary>
	public partial class JumpDlg : Window
	{
		/// <summary>
		/// Cleared while ChangePageNumber moves the slider, so scrlPage_ValueChanged does not turn
		/// that move into another jump.
		/// </summary>
		private bool enableJump = true;
		/// <summary>
		/// Cleared by the jump actor while it redraws, so ChangePageNumber calls made meanwhile
		/// leave the text box and slider alone.
		/// </summary>
		private bool enableChangePageNumber = true;
		public MainWindow mainView;

		public Actor jumpAct;
		Actor pageAct;

		private class PageMessage
		{
			public enum Method
			{
				NONE,
				GET,
				SET
			}
			public Method method;
			public int page;
		}

		public JumpDlg()
		{
			InitializeComponent();
			jumpAct = new Actor(JumpActorMain);
			pageAct = new Actor(PageActorMain);
		}
		public void ChangePageNumberText(int pn)
		{
			tbPageNumber.Text = (pn + 1).ToString();
			tbPageNumber.SelectAll();
		}

		/// <summary>
		/// The mirror is its own inverse, so this maps page to slider position and back. Example
		/// with 10 pages read right to left: page 2 gives 9-2=7, and 7 gives 2.
		/// </summary>
		private int CalcPageNumber(int value)
		{
			if (false == mainView.IsEnablePool())
				return 0;
			return Prefs.data.ltor ? value : mainView.pool.GetCount() - 1 - value;
		}

		public void ChangePageNumber(int pn)
		{
			enableJump = false;
			// Skipped while the user holds the slider, so the thumb is not pulled from under the
			// mouse.
			if (false == scrlPage.IsMouseCaptureWithin) {
				if (enableChangePageNumber) {
					ChangePageNumberText(pn);
					scrlPage.Value = CalcPageNumber(pn);
				}
			}
			enableJump = true;
		}

		public void Setup()
		{
			if (false == mainView.IsEnablePool())
				return;
			scrlPage.Minimum = 0;
			scrlPage.Maximum = mainView.pool.GetCount() - 1;
			scrlPage.Value = CalcPageNumber(Prefs.data.page);
			// The viewport grows with the page count, for example 5 for 100 pages.
			scrlPage.ViewportSize = mainView.pool.GetCount() / 20.0;
			this.Title = System.IO.Path.GetFileNameWithoutExtension(Prefs.data.filePath);
			ChangePageNumber(Prefs.data.page);
			btnBegin.Content = ((int)scrlPage.Minimum + 1).ToString();
			btnEnd.Content = ((int)scrlPage.Maximum + 1).ToString();
			tbPageNumber.Focus();
		}

		/// <summary>
		/// Each wake-up starts a polling loop. prevPn starts at -1, so the first pass always draws.
		/// The loop ends when two polls return the same page. The local copy of pageAct guards
		/// against Window_Closing setting the field to null.
		/// </summary>
		private void JumpActorMain(object arg)
		{
			Actor act = (Actor)arg;
			Object msg = null;
			while ((msg = act.Receive()) != null) {
				enableChangePageNumber = false;
				int prevPn = -1;
				while (true) {
					System.Threading.Thread.Sleep(100);
					Actor pageact = this.pageAct;
					if (null == pageact)
						break;
					int pn = (int)pageact.Send(new PageMessage() { method = PageMessage.Method.GET });
					if (prevPn == pn)
						break;
					prevPn = pn;
					JumpSub(pn, false);
				}
				enableChangePageNumber = true;
			}
		}

		/// <summary>
		/// Keeps only the latest requested page, starting at 0. SET overwrites it without a reply,
		/// and GET replies with it.
		/// </summary>
		private void PageActorMain(object arg)
		{
			Actor act = (Actor)arg;
			int page = 0;
			Object msg = null;
			while ((msg = act.Receive()) != null) {
				PageMessage req = (PageMessage)msg;
				switch (req.method) {
				case PageMessage.Method.GET:
					act.Reply(page);
					break;
				case PageMessage.Method.SET:
					page = req.page;
					break;
				}
			}
		}

		/// <summary>
		/// Clamps to 0..count-1: -1 from a failed parse becomes 0, and 7 with 5 pages becomes 4.
		/// Draws on the UI thread only when sync is true and the jump actor is idle.
		/// </summary>
		private void Jump(int pn, bool sync)
		{
			if (false == mainView.IsEnablePool())
				return;
			if (pn < 0)
				pn = 0;
			if (pn >= mainView.pool.GetCount())
				pn = mainView.pool.GetCount() - 1;
			ChangePageNumberText(pn);
			if (sync && false == jumpAct.IsWorking()) {
				JumpSub(pn, true);
			} else {
				// if set the page number suddenly, it seems screen not changed. so post the actor here.
				pageAct.Post(new PageMessage() { method = PageMessage.Method.SET, page = pn });
				// A wake-up stays queued until the actor takes it, so a page set just after the
				// actor's last check is still drawn.
				if (false == jumpAct.HasQueue()) {
					jumpAct.Post("");
				}
			}
		}
		private void JumpSub(int pn, bool bUiThread)
		{
			// Redraws only when the page changes. Resetting pageType to NONE makes PageBitmap pick
			// the layout anew.
			if (Prefs.data.page != pn) {
				Prefs.data.page = pn;
				mainView.pageType = PageType.NONE;
				mainView.DrawPicture(PageTurnRequest.CURRENT, bUiThread);
			}
		}

		private void Jump()
		{
			int pn = -1;
			try {
				// The text is 1-based. A parse failure leaves -1, which Jump clamps to the first
				// page.
				pn = int.Parse(tbPageNumber.Text) - 1;
			} catch (Exception) {

			}
			Jump(pn, true);
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			Jump();
			Close();
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			mainView.jumpDlg = null;
		}

		/// <summary>
		/// Quits each actor, calls Join, then sets the field to null so repeated calls do nothing.
		/// </summary>
		public void Join()
		{
			if (jumpAct != null) {
				jumpAct.Quit();
				jumpAct.Join();
				jumpAct = null;
			}

			if (pageAct != null) {
				pageAct.Quit();
				pageAct.Join();
				pageAct = null;
			}
		}
		public void WaitActor()
		{
			// jumpAct must not be null here, that is, not after Join or Window_Closing.
			while (jumpAct.IsWorking()) {
				System.Threading.Thread.Sleep(10);
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Quits both actors without calling Join on them.
			if (jumpAct != null) {
				jumpAct.Quit();
				jumpAct = null;
			}

			if (pageAct != null) {
				pageAct.Quit();
				pageAct = null;
			}
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void scrlPage_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			int pn = CalcPageNumber((int)e.NewValue);
			// Slider moves go through the actors (sync false).
			if (enableJump) {
				Jump(pn, false);
			}
		}

		private void btnBegin_Click(object sender, RoutedEventArgs e)
		{
			// The slider bounds are page indexes 0 and count-1. The text shows them 1-based, and
			// Jump() parses them back.
			ChangePageNumberText((int)scrlPage.Minimum);
			Jump();
			Close();
		}

		private void btnEnd_Click(object sender, RoutedEventArgs e)
		{
			ChangePageNumberText((int)scrlPage.Maximum);
			Jump();
			Close();
		}

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			// Q closes the dialog, and G forwards to mainView.Act().
			if (e.Key == Key.Q) {
				this.Close();
				e.Handled = true;
			} else if(e.Key == Key.G) {
				mainView.Act();
				e.Handled = true;
			}
		}
	}
}
