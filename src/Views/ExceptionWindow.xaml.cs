/*
 * Shows a message for a failed Result with Cancel and Retry buttons. Retry opens a fresh
 * UpgradeWindow and closes this one, while Cancel and the image close it. Pressing the left mouse
 * button anywhere drags the window.
 */
using DordaTia.Resx;
using DordaTia.Utility;
using System;
using System.Windows;
using System.Windows.Input;

namespace DordaTia.Views
{
    /// <summary>
    /// ExceptionWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ExceptionWindow : Window
    {
        public ExceptionWindow(Result exMsg)
        {
            InitializeComponent();

            // Both handled results show Cancel and Retry and hide Exit, differing only in the
            // text. Any other Result leaves the buttons and text as the XAML sets them.
            if (exMsg == Result.FAIL)
            {
                btn_Cancel.Visibility = Visibility.Visible;
                btn_Retry.Visibility = Visibility.Visible;
                btn_Exit.Visibility = Visibility.Hidden;
                tb_Message.Text = StrResource.updateRetry;
            }
            else if (exMsg == Result.NO_DEVICE)
            {
                btn_Cancel.Visibility = Visibility.Visible;
                btn_Retry.Visibility = Visibility.Visible;
                btn_Exit.Visibility = Visibility.Hidden;
                tb_Message.Text = StrResource.checkUpdateDevice;
            }
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Image_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Close();
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed. The empty catch turns
                // that into a no-op.
                DragMove();
            }
            catch (Exception)
            {
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
        }

        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Btn_Retry_Click(object sender, RoutedEventArgs e)
        {
            // The new window is shown before Close, so Retry swaps one window for the other.
            UpgradeWindow window = new UpgradeWindow();
            window.Show();
            Close();
        }
    }
}
