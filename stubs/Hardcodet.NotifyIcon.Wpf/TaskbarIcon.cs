// Stand-in for the WPF tray icon package (Hardcodet.NotifyIcon.Wpf), which the package registry
// doesn't serve: a TaskbarIcon with just what EscalationBrowser's App uses, doing the work through
// Windows Forms' NotifyIcon. It shows the icon and its tooltip, shows balloons, and opens the WPF
// ContextMenu on a right click.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Forms = System.Windows.Forms;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        Info
    }

    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        private readonly Forms.NotifyIcon notifyIcon = new Forms.NotifyIcon();
        private ImageSource iconSource;

        public TaskbarIcon()
        {
            notifyIcon.MouseUp += (sender, e) =>
            {
                if (e.Button == Forms.MouseButtons.Right && ContextMenu != null)
                {
                    ContextMenu.Placement = PlacementMode.MousePoint;
                    ContextMenu.IsOpen = true;
                }
            };
            notifyIcon.Visible = true;
        }

        /// <summary>
        /// The icon as a WPF image, as App.xaml sets it; it becomes the tray's Icon.
        /// </summary>
        public ImageSource IconSource
        {
            get { return iconSource; }
            set
            {
                iconSource = value;
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create((BitmapSource)value));
                using (var stream = new MemoryStream())
                {
                    encoder.Save(stream);
                    using (var bitmap = new System.Drawing.Bitmap(stream))
                        Icon = System.Drawing.Icon.FromHandle(bitmap.GetHicon());
                }
            }
        }

        public System.Drawing.Icon Icon
        {
            get { return notifyIcon.Icon; }
            set { notifyIcon.Icon = value; }
        }

        public string ToolTipText
        {
            get { return notifyIcon.Text; }
            set { notifyIcon.Text = value; }
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            notifyIcon.ShowBalloonTip(5000, title, message, (Forms.ToolTipIcon)Enum.Parse(typeof(Forms.ToolTipIcon), symbol.ToString()));
        }

        public void Dispose()
        {
            notifyIcon.Dispose();
        }
    }
}
