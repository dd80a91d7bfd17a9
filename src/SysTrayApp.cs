using System;
using System.Windows.Forms;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;

namespace TelriRio
{
	/// <summary>
	/// Tray icon for the main window: double-click or Open restores it, and Exit shuts the
	/// application down.
	/// </summary>
	internal class SysTrayApp
	{
		private readonly MainWindow m;

		public SysTrayApp(MainWindow mainwin)
		{
			m = mainwin;
		}

		public void SetNotification()
		{
			// The icon is held only by its event handlers and the Exit handler, which disposes it
			// when Exit is chosen.
			NotifyIcon notifyIcon = new NotifyIcon();
			string ico = "img-logo-smart-web-sdk.ico";
			ico = "agent.ico";
			// The relative path is resolved against the current working directory, so a missing
			// agent.ico there throws.
			notifyIcon.Icon = new Icon(ico);
			notifyIcon.Visible = true;
			notifyIcon.Text = "SMART WebSDK";
			notifyIcon.Text = "SMART Agent";

			notifyIcon.DoubleClick +=
			delegate (object? sender, EventArgs eventArgs) {
				m.Show();
				// A minimized window stays hidden after Show() until WindowState is set back to
				// Normal.
				m.WindowState = System.Windows.WindowState.Normal; //must add WindowState, or can't show
				m.Activate();
			};
			
			notifyIcon.ContextMenuStrip = SetContextMenu(notifyIcon);
			
		}

		private ContextMenuStrip SetContextMenu(NotifyIcon ni)
		{
			ContextMenuStrip contextmenu;

			contextmenu = new ContextMenuStrip();
			ToolStripMenuItem tsmItem1;

			tsmItem1 = new ToolStripMenuItem();
			tsmItem1.Text = "Open";
			tsmItem1.Click += delegate (object? click, EventArgs eventArgs) {
				m.Show();
				m.WindowState = System.Windows.WindowState.Normal; //must add WindowState, or can't show
				m.Activate();
			};
			contextmenu.Items.Add(tsmItem1);

			ToolStripMenuItem tsmItem2;
			tsmItem2 = new ToolStripMenuItem();
			tsmItem2.Text = "Exit";
			tsmItem2.Click += delegate (object? click, EventArgs eventArgs) {
				// The icon is disposed after shutdown is requested, so it does not linger in the
				// tray after the process ends.
				System.Windows.Application.Current.Shutdown();
				ni.Dispose();
			};
			contextmenu.Items.Add(tsmItem2);
			
			return contextmenu;
		}
	}
}
