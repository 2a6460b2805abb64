/*
 * Called over IPC in the first instance; on the UI thread it opens the first argument, if any, and
 * activates the main window.
 */
using System;

namespace PictureSetViewLite
{
	public class RemoteCall : MarshalByRefObject
	{
		public void Apply(string[] args)
		{
			if (App.mainView != null)
			{
				App.mainView.Dispatcher.Invoke(() =>
				{
					if (args.Length > 0)
					{
						App.mainView.OpenFileFresh(args[0]);
					}
					App.mainView.Act();
				});
			}
		}
	}
}
