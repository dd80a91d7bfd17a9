/*
 * Hosts the agent's main window: on construction it finds its named controls, loads the WebSocket
 * port from an INI file, hides itself and starts a SmartWebSocket on that port. Other threads call
 * back into it to show front and back previews and to add log lines. ShowPreview, Show70Preview,
 * LogMsg, LogMsgClear and OpenDirectory each re-invoke themselves on the control's dispatcher when
 * called off the UI thread. TextBoxChanged and CheckBoxChanged write the port back to the INI
 * file, and closing the window only hides it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Image = System.Windows.Controls.Image;

namespace TelriRio
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The executing assembly's version is appended to this prefix to form the window title.
        /// </summary>
        private string appTitle = "SMART Agent v";
        private string iniFile = "SMART_Agent.ini";

        private readonly SysTrayApp sysTrayApp;
        private readonly IniFile ini;
        /// <summary>
        /// True while ConfigLoad copies values from the file into the controls, so ConfigSave does
        /// nothing during that time and the INI is not rewritten while it is being read.
        /// </summary>
        private bool onConfigLoad;

        private readonly TextBox websocketPortTextBox;
        public readonly Image previewImageFront;
        public readonly Image previewImageBack;
        private readonly ListBox listBoxLog;
        /// <summary>
        /// Folder of the entry assembly, which OpenDirectory logs and opens.
        /// </summary>
        private readonly string directoryPath;
        private readonly SmartWebSocket smartWebSocket;

        public MainWindow()
        {
            InitializeComponent();

            Title = appTitle + Assembly.GetExecutingAssembly().GetName().Version.ToString();

            websocketPortTextBox = FindName("websocket_port") as TextBox;
            previewImageFront = FindName("preview_image_front") as Image;
            previewImageBack = FindName("preview_image_back") as Image;
            listBoxLog = FindName("log") as ListBox;

            directoryPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            sysTrayApp = new SysTrayApp(this);
            sysTrayApp.SetNotification();

            ini = new IniFile();
            // ConfigLoad runs before SmartWebSocket is created so the server starts on the port
            // read from the INI file rather than the text box's initial value.
            ConfigLoad();
            Hide();

            smartWebSocket = new SmartWebSocket(this, websocketPortTextBox.Text);
        }

        private void ConfigLoad()
        {
            onConfigLoad = true;

            try
            {
                // Any load failure leaves the text box at its existing value and clears the flag
                // so later edits can still save.
                ini.Load(iniFile);
            }
            catch (Exception)
            {
                onConfigLoad = false;
                return;
            }

            websocketPortTextBox.Text = ini["settings"]["websocket_port"];

            onConfigLoad = false;
        }

        private void ConfigSave()
        {
            // Skipped while ConfigLoad is running; otherwise the whole file is rewritten
            // (FileMode.Create) with the current port.
            if (!onConfigLoad)
            {
                ini["settings"]["websocket_port"] = websocketPortTextBox.Text;

                ini.Save(iniFile, FileMode.Create);
            }
        }

        private void TextBoxChanged(object sender, TextChangedEventArgs args)
        {
            ConfigSave();
        }

        private void CheckBoxChanged(object sender, RoutedEventArgs e)
        {
            ConfigSave();
        }

        /// <summary>
        /// Copies a System.Drawing image into a WPF BitmapImage by encoding it as PNG into memory;
        /// returns null for a null image or if encoding or decoding throws.
        /// </summary>
        public ImageSource ConvertImage(System.Drawing.Image image)
        {
            try
            {
                if (image != null)
                {
                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    var imageStream = new MemoryStream();
                    image.Save(imageStream, ImageFormat.Png);
                    // Rewinds the stream so BitmapImage reads the PNG from its first byte; left at
                    // the end, it would find no data.
                    imageStream.Seek(0, SeekOrigin.Begin);

                    bitmapImage.StreamSource = imageStream;
                    bitmapImage.EndInit();

                    return bitmapImage;
                }
            }
            catch
            {
            }

            return null;
        }

        public void ShowPreview(System.Drawing.Bitmap[] previewBmps, String console_error)
        {
            if (previewImageFront == null)
                return;

            // Marshals to the UI thread synchronously and returns, so the rest of the method only
            // runs on the thread that owns the controls.
            if (!previewImageFront.Dispatcher.CheckAccess())
            {
                previewImageFront.Dispatcher.Invoke(() => { this.ShowPreview(previewBmps, console_error); });
                return;
            }

            // Expects at least two bitmaps, with index 0 the front and index 1 the back; a null
            // entry clears that preview, since ConvertImage returns null for it.
            previewImageFront.Source = ConvertImage(previewBmps[0]);
            previewImageBack.Source = ConvertImage(previewBmps[1]);

            if (console_error != "")
            {
                LogMsg(console_error);
            }
        }

        /// <summary>
        /// Asks the printer service which sides it prints and fetches only those previews; a side
        /// that is not printed is cleared.
        /// </summary>
        public void Show70Preview(SmartComm70Service printer_service)
        {
            System.Drawing.Bitmap front = null;
            System.Drawing.Bitmap back = null;

            if (previewImageFront == null)
                return;

            if (!previewImageFront.Dispatcher.CheckAccess())
            {
                previewImageFront.Dispatcher.Invoke(() => { this.Show70Preview(printer_service); });
                return;
            }

            string strErrorMsg = "";
            // 0 means front only, 1 back only and 2 both; any other value only logs an error and
            // leaves both previews unchanged.
            var print_side = printer_service.GetPrintSide();
            
            if (print_side == 0) // 앞면만 인쇄
            {
                if (!printer_service.GetPreviewBitmap(0, ref front, ref strErrorMsg))
                {
                    this.LogMsg(strErrorMsg);
                    return;
                }

                previewImageFront.Source = ConvertImage(front);
                previewImageBack.Source = null;
                return;
            }

            if (print_side == 1) // 뒷면만 인쇄
            {
                previewImageFront.Source = null;

                if (!printer_service.GetPreviewBitmap(1, ref back, ref strErrorMsg))
                {
                    this.LogMsg(strErrorMsg);
                    return;
                }
                previewImageBack.Source = ConvertImage(back);
                return;
            }

            if (print_side == 2) // 앞뒤로 인쇄
            {
                if (!printer_service.GetPreviewBitmap(0, ref front, ref strErrorMsg))
                {
                    this.LogMsg(strErrorMsg);
                    return;
                }
                previewImageFront.Source = ConvertImage(front);

                // If the back bitmap fails, the front set above stays shown and the back keeps its
                // previous image.
                if (!printer_service.GetPreviewBitmap(1, ref back, ref strErrorMsg))
                {
                    this.LogMsg(strErrorMsg);
                    return;
                }
                previewImageBack.Source = ConvertImage(back);
                return;
            }

            this.LogMsg("ShowPreview failed : SMART-70 print side unknown.");
        }

        /// <summary>
        /// silentmode drops the message entirely; the UI-thread re-invoke passes only msg, which is
        /// enough because silent calls return before reaching it.
        /// </summary>
        public void LogMsg(String msg, bool silentmode = false)
        {
            if (silentmode)
                return;
            if (listBoxLog == null)
                return;

            if (!listBoxLog.Dispatcher.CheckAccess())
            {
                listBoxLog.Dispatcher.Invoke(() => { this.LogMsg(msg); });
                return;
            }

            // Selecting the new line and scrolling the ListBox's ScrollViewer to the bottom keeps
            // the latest entry visible.
            int index = listBoxLog.Items.Add(msg);
            listBoxLog.SelectedIndex = index;

            ScrollViewer scrollViewer = Lib.GetChildObject<ScrollViewer>(listBoxLog);
            if (scrollViewer != null)
                scrollViewer.ScrollToBottom();
        }

        public void LogMsgClear([System.Diagnostics.CodeAnalysis.SuppressMessage("CodeQuality", "IDE0060:Remove unused parameter")] object sender, [System.Diagnostics.CodeAnalysis.SuppressMessage("CodeQuality", "IDE0060:Remove unused parameter")] RoutedEventArgs e)
        {
            if (listBoxLog == null)
                return;

            if (!listBoxLog.Dispatcher.CheckAccess())
            {
                listBoxLog.Dispatcher.Invoke(() => { this.LogMsgClear(sender, e); });
                return;
            }

            listBoxLog.Items.Clear();
        }

        public void OpenDirectory([System.Diagnostics.CodeAnalysis.SuppressMessage("CodeQuality", "IDE0060:Remove unused parameter")] object sender, [System.Diagnostics.CodeAnalysis.SuppressMessage("CodeQuality", "IDE0060:Remove unused parameter")] RoutedEventArgs e)
        {
            if (listBoxLog == null)
                return;

            if (!listBoxLog.Dispatcher.CheckAccess())
            {
                listBoxLog.Dispatcher.Invoke(() => { this.OpenDirectory(sender, e); });
                return;
            }

            // Logs the folder path, then opens it in Explorer.
            LogMsg(this.directoryPath);
            Process.Start("explorer.exe", this.directoryPath);
        }

        private void CB_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close keeps the application and its WebSocket server running; the
            // window is only hidden.
            e.Cancel = true;
            this.Hide();
        }
    }
}
