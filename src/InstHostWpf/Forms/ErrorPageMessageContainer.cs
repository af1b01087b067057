/*
 * Builds one error entry as a grid: a wrapping text block with the message, optionally followed by
 * a prompt and a hyperlink opened through the shell, plus a 32x32 icon loaded from packed
 * application resources. A context menu item copies fullMessage, which collects the same text that
 * is displayed, to the clipboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace InstHostWpf.Forms
{
    class ErrorPageMessageContainer : Grid
    {
        TextBlock errorMessage;
        Image icon;
        /// <summary>
        /// Plain-text copy built alongside the inlines, because the TextBlock holds separate
        /// inlines rather than one string.
        /// </summary>
        string fullMessage;

        public ErrorPageMessageContainer(string message, string iconName, string link = null)
        {
            ContextMenu menu = new ContextMenu();
            MenuItem copy = new MenuItem();
            copy.Click += Copy_Click;
            copy.Header = "复制";
            menu.Items.Add(copy);
            ContextMenu = menu;
            errorMessage = new TextBlock();
            icon = new Image();
            MessageInit(message, link);
            ImageInit(iconName);
            Children.Add(errorMessage);
            Children.Add(icon);
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.Clear();
            Clipboard.SetText(fullMessage);
        }

        private void MessageInit(string message, string link)
        {
            errorMessage.TextWrapping = TextWrapping.Wrap;
            errorMessage.Foreground = Brushes.Black;
            errorMessage.FontSize = 16;
            // The left margin of 40 leaves room for the 32-wide icon, which shares the same grid
            // cell at the top left.
            errorMessage.Margin = new Thickness(40, 0, 0, 12);
            errorMessage.VerticalAlignment = VerticalAlignment.Top;
            errorMessage.Inlines.Add(message);
            fullMessage += message;
            if (link != null) // link not need for all
            {
                Hyperlink externalLink = new Hyperlink();
                externalLink.Inlines.Add(link);
                externalLink.Click += (object sender, RoutedEventArgs e) =>
                {
                    try
                    {
                        InstInterface.Logger.Write("打开外链" + link);
                        // Process.Start with a URL hands it to the shell's default handler; any
                        // failure is logged rather than rethrown, so a bad link does not break the
                        // UI.
                        System.Diagnostics.Process.Start(link);
                    }
                    catch (Exception ex)
                    {
                        InstInterface.Logger.Write("错误打开连接：" + ex.Message, ex);
                    }
                };
                errorMessage.Inlines.Add("请按照以下链接进行手动安装：");
                errorMessage.Inlines.Add(externalLink);
                fullMessage += "请按照以下链接进行手动安装：" + link;
            }
        }

        private void ImageInit(string name)
        {
            // For example, the name cancel.png resolves to Resources/cancel.png inside the
            // assembly named Installer.
            Uri uri = new Uri(@"pack://application:,,,/Installer" + ";component/Resources/" + name);
            icon.Source = new BitmapImage(uri);
            icon.Stretch = Stretch.Fill;
            icon.HorizontalAlignment = HorizontalAlignment.Left;
            icon.VerticalAlignment = VerticalAlignment.Top;
            icon.Width = 32;
            icon.Height = 32;
        }
    }
}
