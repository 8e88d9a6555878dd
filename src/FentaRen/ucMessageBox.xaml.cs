/*
 * Acts as a message box inside the window. showMessageBox sets the title and text, picks the
 * button set and the icon from two enums, then makes the control visible. Each call first hides
 * every button and every icon, so nothing from an earlier call stays on screen; only the chosen
 * buttons and at most one icon are then shown.
 */
using System.Windows;
using System.Windows.Controls;

namespace FentaRen
{
    /// <summary>
    /// Button sets for showMessageBox: OK shows one button, OKCancel and YesNo show two,
    /// IgnoreRetryCancel shows three.
    /// </summary>
    public enum MessageBoxButtons
    {
        OK, OKCancel, YesNo, IgnoreRetryCancel
    }

    /// <summary>
    /// Each value turns on exactly one of the five icon images in showMessageBox.
    /// </summary>
    public enum MessageBoxIcons
    {
        Success, Information, Warning, Error, Question
    }

    /// <summary>
    /// Interaction logic for ucMessageBox.xaml
    /// </summary>
    public partial class ucMessageBox : UserControl
    {
        public ucMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Can be called again on the same instance; the reset steps below clear the previous
        /// buttons and icon before the new ones are applied.
        /// </summary>
        public void showMessageBox(string sMessageBoxTitle, string sMessageBoxText, MessageBoxButtons messageBoxButtons, MessageBoxIcons messageBoxIcons)
        {
            this.txt_MessageHead.Text = sMessageBoxTitle;
            this.txt_MessageText.Text = sMessageBoxText;

            // Collapsed rather than Hidden, so unused buttons take no layout space and the visible
            // ones close up.
            this.button_Ok.Visibility = Visibility.Collapsed;
            this.button_Yes.Visibility = Visibility.Collapsed;
            this.button_Retry.Visibility = Visibility.Collapsed;
            this.button_Ignore.Visibility = Visibility.Collapsed;
            this.button_No.Visibility = Visibility.Collapsed;
            this.button_Cancel.Visibility = Visibility.Collapsed;
            // A value outside the four named cases, such as a cast integer, leaves every button
            // collapsed.
            switch (messageBoxButtons)
            {
                case MessageBoxButtons.OK:
                    this.button_Ok.Visibility = Visibility.Visible;
                    break;

                case MessageBoxButtons.OKCancel:
                    this.button_Ok.Visibility = Visibility.Visible;
                    this.button_Cancel.Visibility = Visibility.Visible;
                    break;

                case MessageBoxButtons.YesNo:
                    this.button_Yes.Visibility = Visibility.Visible;
                    this.button_No.Visibility = Visibility.Visible;
                    break;

                case MessageBoxButtons.IgnoreRetryCancel:
                    this.button_Ignore.Visibility = Visibility.Visible;
                    this.button_Retry.Visibility = Visibility.Visible;
                    this.button_Cancel.Visibility = Visibility.Visible;
                    break;
            }

            // Icons use Hidden rather than Collapsed, so the icon slot keeps its size whichever
            // image is shown.
            this.image_Checks.Visibility = Visibility.Hidden;
            this.image_Information.Visibility = Visibility.Hidden;
            this.image_Question.Visibility = Visibility.Hidden;
            this.image_Warning.Visibility = Visibility.Hidden;
            this.image_Error.Visibility = Visibility.Hidden;
            // An icon value outside the five cases leaves no image visible.
            switch (messageBoxIcons)
            {
                case MessageBoxIcons.Success:
                    this.image_Checks.Visibility = Visibility.Visible;
                    break;

                case MessageBoxIcons.Information:
                    this.image_Information.Visibility = Visibility.Visible;
                    break;

                case MessageBoxIcons.Question:
                    this.image_Question.Visibility = Visibility.Visible;
                    break;

                case MessageBoxIcons.Warning:
                    this.image_Warning.Visibility = Visibility.Visible;
                    break;

                case MessageBoxIcons.Error:
                    this.image_Error.Visibility = Visibility.Visible;
                    break;
            }

            // Made visible only after all content is set, so the previous message is never shown
            // with the new buttons.
            this.Visibility = Visibility.Visible;
        }
    }
}
