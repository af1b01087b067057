/*
 * Shows one or more error messages in a list, with a close button and an optional second button
 * whose click handler is replaced on each error. SetError takes the page that failed and fills the
 * list on the UI thread through CreateSingleError. It then wires the second button either to the
 * caller's action or to a default that returns to the failing page. ResetState detaches that
 * handler and empties the list, and the close button ends the whole flow through the shared
 * PageControl. IsWorkNeeded returns true, while DoWork, Pause, Continue and Prepare do nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using InstInterface;


namespace InstHostWpf.Forms
{
    public partial class ErrorPage : Page, IPage
    {
        PageControl control;
        PageName id;

        string link;

        /// <summary>
        /// Stored by SetError so the default recovery handler knows which page to return to.
        /// </summary>
        private PageName senderId;
        
        /// <summary>
        /// Handler currently attached to additionalButton, kept so the next SetError or ResetState
        /// can detach exactly that delegate before another is added.
        /// </summary>
        private RoutedEventHandler lastEvent;

        public bool IsWorkNeeded()
        {
            return true;
        }

        public ErrorPage()
        {
            InitializeComponent();
            title.Text = "异常标题";
            closeButton.Content = "关闭";
            additionalButton.Content = "恢复";
        }

        /// <summary>
        /// Only this constructor sets control, which both button handlers call into.
        /// </summary>
        public ErrorPage(PageControl control) : this()
        {
            this.control = control;
            id = PageName.ErrorPage;
        }

        public void DoWork()
        {

        }

        public void SetError(ErrorPageInfo errorInfo, PageName sender)
        {
            senderId = sender;
            // Invoke runs the block synchronously on the page's UI thread, so SetError can be
            // called from a worker thread while the controls are still touched only on their own
            // thread.
            Dispatcher.Invoke(new Action(() =>
            {
                Logger.Write("SetError");
                // Detaching first means each click fires one handler, even after several SetError
                // calls.
                if (lastEvent != null)
                    additionalButton.Click -= lastEvent;
                title.Text = errorInfo.Title;
                if (errorInfo.IsManyMessages)
                {
                    Logger.Write("ErrorInfo: " + errorInfo.Messages.Count);
                    foreach (var message in errorInfo.Messages)
                    {
                        CreateSingleError(message.Message, message.ExternalLink, "cancel.png");
                    }
                }
                else
                {
                    CreateSingleError(errorInfo.Message, errorInfo.ExternalLink, "cancel.png");
                }
                // A custom action takes precedence even when IsRepeatable is false; a repeatable
                // error without one gets the default return-to-sender handler.
                if (errorInfo.IsRepeatable || errorInfo.AdditionalButtonAction != null)
                {
                    additionalButton.Visibility = Visibility.Visible;
                    if (errorInfo.AdditionalButtonName != null)
                        additionalButton.Content = errorInfo.AdditionalButtonName;
                    if (errorInfo.AdditionalButtonAction == null)
                    {
                        lastEvent = additionalButton_Click;
                    }
                    else
                        lastEvent = errorInfo.AdditionalButtonAction;
                    additionalButton.Click += lastEvent;
                }
                else
                {
                    additionalButton.Visibility = Visibility.Collapsed;
                }
            }));
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            control.ExitWithError();
        }

        private void additionalButton_Click(object sender, RoutedEventArgs e)
        {
            // Navigates back to the page that reported the error so it can try again.
            control.NextPage(senderId);
        }

        public void ResetState()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (lastEvent != null)
                    additionalButton.Click -= lastEvent;
                errorsList.Items.Clear();
                additionalButton.Content = "恢复";
                Logger.Write("ResetState");
            }));
        }

        public void CreateSingleError(string message, string link, string iconName)
        {
            ErrorPageMessageContainer container =
                new ErrorPageMessageContainer(message, iconName, link);
            // Each entry gets a fixed height of 200 and sits at the top left of its list slot.
            container.Height = 200;
            container.HorizontalAlignment = HorizontalAlignment.Left;
            container.VerticalAlignment = VerticalAlignment.Top;
            container.Visibility = Visibility.Visible;
            errorsList.Items.Add(container);
        }

        public void Pause()
        {
        }
 
        public void Continue()
        {
        }

        public void Prepare(object param = null)
        {
        }

    }
}
