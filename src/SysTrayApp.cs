/*
 * Adds a system-tray icon whose double-click or Open menu item restores and activates the main
 * window, and whose Exit item shuts down the WPF application and disposes the icon. The icon
 * exists only after SetNotification runs, and each call creates another icon.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace TelriRio
{
	internal class SysTrayApp
	{
		private readonly MainWindow mainWindow;

		public SysTrayApp(MainWindow mainWindow)
		{
			this.mainWindow = mainWindow;
		}

		public void SetNotification()
		{
			NotifyIcon notifyIcon = new NotifyIcon();
			string ico = "agent.ico";
			// The relative path resolves against the process's current directory, and the Icon
			// constructor throws if the file is not found there.
			notifyIcon.Icon = new Icon(ico);
			notifyIcon.Visible = true;
			notifyIcon.Text = "SMART Agent";

			notifyIcon.DoubleClick +=
			delegate (object? sender, EventArgs eventArgs) {
				mainWindow.Show();
				mainWindow.WindowState = System.Windows.WindowState.Normal; //must add WindowState, or can't show
				mainWindow.Activate();
			};
			
			notifyIcon.ContextMenuStrip = SetContextMenu(notifyIcon);
			
		}

		private ContextMenuStrip SetContextMenu(NotifyIcon notifyIcon)
		{
			ContextMenuStrip contextMenu;

			contextMenu = new ContextMenuStrip();
			ToolStripMenuItem openMenuItem;

			openMenuItem = new ToolStripMenuItem();
			openMenuItem.Text = "Open";
			openMenuItem.Click += delegate (object? sender, EventArgs eventArgs) {
				mainWindow.Show();
				mainWindow.WindowState = System.Windows.WindowState.Normal; //must add WindowState, or can't show
				mainWindow.Activate();
			};
			contextMenu.Items.Add(openMenuItem);

			ToolStripMenuItem exitMenuItem;
			exitMenuItem = new ToolStripMenuItem();
			exitMenuItem.Text = "Exit";
			exitMenuItem.Click += delegate (object? sender, EventArgs eventArgs) {
				// Disposing the NotifyIcon after the shutdown request removes it from the tray.
				System.Windows.Application.Current.Shutdown();
				notifyIcon.Dispose();
			};
			contextMenu.Items.Add(exitMenuItem);
			
			return contextMenu;
		}
	}
}
