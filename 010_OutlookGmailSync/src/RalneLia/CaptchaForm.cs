/*
 * A fixed dialog that shows a captcha image loaded from a URL and, once it is closed with OK or
 * Cancel, returns the typed text through Answer.
 */
using System.Windows.Forms;
using Shared.Constants;

namespace RalneLia
{
    /// <summary>
    /// Asks the user to type the text of the image Google sends when it wants a captcha answered
    /// before signing in.
    /// </summary>
    public class CaptchaForm : Form
    {
        private readonly PictureBox pictureCaptcha = new PictureBox() { Dock = DockStyle.Top, Height = 70, SizeMode = PictureBoxSizeMode.Zoom };
        private readonly TextBox textAnswer = new TextBox() { Dock = DockStyle.Top };

        public CaptchaForm()
        {
            Text = ProductInfo.DialogCaption;
            Width = 320;
            Height = 190;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            var buttonOk = new Button() { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            var buttonCancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            // Docking is laid out starting from the last control added. The image therefore sits
            // at the top with the text box under it, and the buttons stack at the bottom with
            // Cancel lowest.
            Controls.AddRange(new Control[] { textAnswer, pictureCaptcha, buttonOk, buttonCancel });
            // Enter closes the dialog with OK, and Esc closes it with Cancel.
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
        }

        public string Answer
        {
            get { return textAnswer.Text; }
        }

        public void LoadImage(string url)
        {
            // The PictureBox loads the image from the address itself.
            pictureCaptcha.ImageLocation = url;
        }
    }
}
