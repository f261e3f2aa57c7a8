/*
 * Modal single-line text prompt. The constructor wires the OK button to store the trimmed text in
 * EnteredText and close with DialogResult.OK; Cancel closes through the designer's CancelButton
 * setting and leaves EnteredText empty. Callers may call SetupDialog before showing it to resize
 * the form, load the icon and preload selected text. Setting Title rebuilds the caption from
 * ProductInfo.DialogCaption.
 */
using System.Windows.Forms;
using Shared.Constants;

namespace Addin.Common.Dialogs
{
    public partial class EnterTextDialog : Form
    {
        private string mTitle;

        public EnterTextDialog()
        {
            mTitle =
                "Enter folder name";
            InitializeComponent();

            // Replaces the designer's CenterParent setting.
            StartPosition = FormStartPosition.CenterScreen;

            EnteredText = string.Empty;

            // The text box refuses typing past 255 characters.
            textBoxEnteredText.MaxLength = 255;

            UpdateCaption();

            btnOK.Click += (s, e) =>
                               {
                                   DialogResult = DialogResult.OK;
                                   // Trimmed, so whitespace-only input yields an empty string that
                                   // the caller has to check.
                                   EnteredText = textBoxEnteredText.Text.Trim();
                                   Close();
                               };

            Shown += (s, e) =>
                         {
                             // Focus is set on Shown, because a control cannot take focus before
                             // its form is visible.
                             textBoxEnteredText.Focus();
                         };
        }

        // Entered Text
        public string EnteredText { get; set; }

        // Dialog Title (Appended to the Product Caption)
        public string Title
        {
            get
            {
                return mTitle;
            }

            set
            {
                mTitle = value;
                UpdateCaption();
            }
        }

        // Overridden Caption
        private void UpdateCaption()
        {
            Text = string.Format("{0}{1}", ProductInfo.DialogCaption, Title);
        }

        public void SetupDialog(int width = 0, int height = 0, string defaultText = "")
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(EnterTextDialog));
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");

            if (width > 0) Width = width;
            if (height > 0) Height = height;

            textBoxEnteredText.Width = ClientRectangle.Width - 16;

            if (!string.IsNullOrWhiteSpace(defaultText))
            {
                textBoxEnteredText.Text = defaultText;
                textBoxEnteredText.SelectionStart = 0;
                textBoxEnteredText.SelectionLength = textBoxEnteredText.Text.Length;
            }

            // Splits the height left over after the text box and the button into three bands. With
            // the designer client height 63, a text box of 20 and a button of 23, the band is
            // (63-20-23)/3 = 6.
            int middleBandHeight = (ClientRectangle.Height - textBoxEnteredText.Height - btnOK.Height)/3;
            // The buttons sit below the text box and two bands; the -5+7 adds 2, so with the
            // numbers above the top is 20+12+2 = 34.
            int lowerBandTopPosition = (textBoxEnteredText.Height + 2*middleBandHeight - 5 + 7);

            textBoxEnteredText.Location = new System.Drawing.Point(textBoxEnteredText.Location.X,
                                                                   middleBandHeight);

            // Centers the button pair using the designer spacing, e.g. 139-59+75 = 155 wide,
            // giving (Width-155)/2. OK must be placed first because this reads Cancel's old X.
            btnOK.Location = new System.Drawing.Point(
                System.Convert.ToInt32(
                    (Width - (btnCancel.Location.X - btnOK.Location.X + btnCancel.Width))/2),
                lowerBandTopPosition);

            btnCancel.Location = new System.Drawing.Point(btnOK.Location.X + btnOK.Width + 5, lowerBandTopPosition);
        }
    }
}
