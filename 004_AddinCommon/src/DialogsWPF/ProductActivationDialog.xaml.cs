/*
 * Shows the license stored on this machine and lets the user enter and activate a new product key.
 * The constructor reads the stored license through Licensing.Verify and fills the four text boxes.
 * It then assigns a status-text action whose final text is cached in vsLicenseStatus.
 * textBox_TextChanged runs on every edit. It checks the format of the mail and the key, verifies
 * the typed values, and enables Activate only when that check passes. It restores the cached
 * status when the fields match the stored license again. buttonActivate_Click commits the typed
 * values with Licensing.VerifyAndAccept.
 */
using Addin.Common.Configuration;
using Shared.Core;
using Shared.Extensions;
using System;
using System.IO;
using ShExts = Shared.Extensions.StringExtensions;
using WPFControls.Templates;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;

namespace Addin.Common.DialogsWPF
{
    /// <summary>
    /// Interaction logic for ProductActivationDialog.xaml
    /// </summary>
    public partial class ProductActivationDialog : MultiLangCustomWindow
    {
        /// <summary>
        /// The first four fields hold what Licensing.Verify returned for the stored license, and
        /// later edits are compared against them. getFullVersionLnk is the address the buy link
        /// opens. It starts as the purchase URI and switches to the renew URI when the key status
        /// is EXPIRED.
        /// </summary>
        private string vMail, vIssuedTo, vCompany, vKey, vsLicenseStatus, getFullVersionLnk;
        /// <summary>
        /// Holds the result of the constructor's Verify call. It decides which status branch
        /// applies and whether textBox_TextChanged may take its fast path.
        /// </summary>
        private bool vLicensed;

        public ProductActivationDialog()
        {
            #region Initialize Fields
            // The fields start empty so that the Contains and Equals calls below have a value even
            // if Verify assigns nothing to them.
            vMail = string.Empty;
            vIssuedTo = string.Empty;
            vCompany = string.Empty;
            vKey = string.Empty;
            vsLicenseStatus = string.Empty;
            getFullVersionLnk = Licensing.uriPurchase;
            #endregion

            InitializeComponent();

            // The lambda reads the field when the link is clicked, so a later switch to the renew
            // URI takes effect without subscribing again.
            linkLabelBuy.RequestNavigate += (s, e) => Process.Start(getFullVersionLnk);

            // Verify fills the four fields by ref and returns whether the stored license is valid.
            vLicensed = Licensing.Verify(ref vMail, ref vIssuedTo, ref vCompany, ref vKey);
            
            if (vMail.Contains(" #"))
            {
                vMail = vMail.Substring(0, vMail.IndexOf(" #"));
            }

            // When the stored key is exactly this literal, all four boxes start empty instead of
            // showing the stored values.
            bool NotLicensedTestKey = vKey.Equals(@"<TEST-PRODUCT-KEY>");
            textBoxMail.Text = NotLicensedTestKey ? string.Empty : vMail;
            textBoxName.Text = NotLicensedTestKey ? string.Empty : vIssuedTo;
            textBoxCompany.Text = NotLicensedTestKey ? string.Empty : vCompany;
            textBoxProductKey.Text = NotLicensedTestKey ? string.Empty : vKey;

            // Builds the status line and buy-link state from the license. The checks run in
            // sequence, and a later match overwrites earlier text. For example, a FULL license
            // with key status EXPIRED ends with the expired text and the renew link.
            ApplyTranslationsAction = () =>
            {
                // This default stays when the license is not valid and the last error is not an
                // expired trial.
                labelVersionType.Text = "Product is limited to use Free features".Translate();

                if (vLicensed)
                {
                    LabelBuy.Visibility = Visibility.Hidden;

                    if (Licensing.LicenseType == Licensing.eType.FULL)
                    {
                        labelVersionType.Text = "Product Activated".Translate();
                    }

                    if (Licensing.LicenseType == Licensing.eType.TRIAL)
                    {
                        // The translated trial text takes ValidTill as its {0} argument, and the
                        // buy link stays visible.
                        labelVersionType.Text = string.Format("The product in trial mode".Translate(), Licensing.ValidTill);
                        LabelBuy.Visibility = Visibility.Visible;
                    }

                    // If the translation comes back empty, a fixed English sentence is used
                    // instead. The link caption is replaced and the link now points to the renew
                    // URI.
                    if (Licensing.KeyStatus.Equals("EXPIRED"))
                    {
                        string translated = "activated-update-expired".Translate();
                        if (string.IsNullOrEmpty(translated))
                        {
                            translated = "Product Activated, Update and Support period has expired";
                        }
                        labelVersionType.Text = translated;
                        getFullVersionLnk = Licensing.uriRenew;

                        linkLabelBuy.Inlines.Clear();
                        linkLabelBuy.Inlines.Add("licexpdcouponbtn".Translate("Get Coupon to renew the License"));

                        LabelBuy.Visibility = Visibility.Visible;
                    }

                    // For a BLACKLIST or REFUND status, both the label and the key box turn red.
                    if (Licensing.KeyStatus.Equals("BLACKLIST") || Licensing.KeyStatus.Equals("REFUND"))
                    {
                        string translated = "key-notlonger-valid".Translate();
                        if (string.IsNullOrEmpty(translated))
                        {
                            translated = "Product Key not longer valid!";
                        }
                        labelVersionType.Text = translated;
                        labelVersionType.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#ff0000");
                        textBoxProductKey.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#ff0000");
                    }

                    // A license that already verifies never offers Activate from here; only an
                    // edit handled in textBox_TextChanged can enable the button again.
                    buttonActivate.IsEnabled = false;
                }
                else
                {
                    if (Licensing.LastError == Licensing.LicenseError.ValidLicenseTrialExpired)
                    {
                        labelVersionType.Text = "Evaluation license has expired Only free features are available".Translate();
                        textBoxProductKey.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#ff0000");
                    }
                }

                // The final text is cached so textBox_TextChanged can put it back when the fields
                // match the stored license again.
                vsLicenseStatus = labelVersionType.Text;
            };

            // Activate stays off and the note stays hidden until an edit. All four boxes share one
            // handler, so a change to any field re-runs the whole check.
            buttonActivate.IsEnabled = false;
            labelNote.Visibility = Visibility.Hidden;
            textBoxProductKey.TextChanged += new TextChangedEventHandler(textBox_TextChanged);
            textBoxCompany.TextChanged += new TextChangedEventHandler(textBox_TextChanged);
            textBoxName.TextChanged += new TextChangedEventHandler(textBox_TextChanged);
            textBoxMail.TextChanged += new TextChangedEventHandler(textBox_TextChanged);
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The log path is set to the folder of the settings database before the trimmed values are
        /// passed to VerifyAndAccept. On NoError the dialog closes and then the settings license
        /// info is refreshed. On any other result, a WinForms message box shows the error enum's
        /// name.
        /// </summary>
        private void buttonActivate_Click(object sender, EventArgs e)
        {
            Licensing.SetLogsFilePath(Path.GetDirectoryName(Settings.Instance.SettingsDBFilePath));
            Licensing.LicenseError err = Licensing.VerifyAndAccept(textBoxProductKey.Text.Trim(), textBoxMail.Text.Trim(), textBoxName.Text.Trim(), textBoxCompany.Text.Trim());
            if (err == Licensing.LicenseError.NoError)
            {
                Close();
                Settings.Instance.UpdateLicenseInfo(true, true);
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Product Key Activation Error".Translate() + ": {0}", err.ToString()), "Product Activation Fails".Translate(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Re-evaluates colours, status text, the note and the Activate button from the current
        /// trimmed field values. The button is switched off first, and only a successful Verify
        /// call below turns it on again.
        /// </summary>
        private void textBox_TextChanged(object sender, EventArgs e)
        {
            labelNote.Visibility = Visibility.Hidden;

            // Fast path: the stored license was valid and all four fields again equal the stored
            // values. Colours reset, the cached status returns and Activate stays off, so the same
            // license is never re-activated.
            if (vLicensed && vMail.Equals(textBoxMail.Text.Trim()) && vIssuedTo.Equals(textBoxName.Text.Trim()) && vCompany.Equals(textBoxCompany.Text.Trim()) && vKey.Equals(textBoxProductKey.Text.Trim()))
            {
                textBoxMail.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("Black");
                textBoxName.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("Black");
                textBoxCompany.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("Black");
                textBoxProductKey.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("Black");
                labelVersionType.Text = vsLicenseStatus;
                buttonActivate.IsEnabled = false;
                return;
            }
            else
            {
                labelVersionType.Text = "please enter a valid license information".Translate();

                // noError is false only when both the key and the mail equal the stored pair. In
                // that case the cached status replaces the prompt text.
                bool noError = !(textBoxProductKey.Text.Trim().Equals(vKey) && textBoxMail.Text.Trim().Equals(vMail));
                if (!noError) { labelVersionType.Text = vsLicenseStatus; }

                buttonActivate.IsEnabled = false;

                string tpkey = textBoxProductKey.Text.Trim();
                string tmail = textBoxMail.Text.Trim();
                string tname = textBoxName.Text.Trim();
                string tcompany = textBoxCompany.Text.Trim();

                // The mail and the key are coloured red or black independently by format alone,
                // before any verification.
                System.Windows.Media.SolidColorBrush scbM = (System.Windows.Media.SolidColorBrush)
                    new System.Windows.Media.BrushConverter().ConvertFrom(
                        !Licensing.IsMailValid(tmail) ? "Red" : "Black"
                    );
                System.Windows.Media.SolidColorBrush scbK = (System.Windows.Media.SolidColorBrush)
                    new System.Windows.Media.BrushConverter().ConvertFrom(
                        !Licensing.IsKeyValid(tpkey) ? "Red" : "Black"
                    );

                textBoxMail.Foreground = scbM;
                textBoxProductKey.Foreground = scbK;

                bool _tmpVerifyAndAccept;
                bool vE;
                // Both formats pass and the key/mail pair differs from the stored one, so the
                // typed values are verified here.
                if (Licensing.IsMailValid(textBoxMail.Text.Trim())
                    && Licensing.IsKeyValid(textBoxProductKey.Text.Trim())
                    && noError)
                {
                    textBoxMail.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("Black");
                    textBoxName.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("Black");
                    textBoxCompany.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("Black");

                    // Verify gets the typed key and the mail, name and company by ref. The locals
                    // may change, but the text boxes are not updated. Its result both enables
                    // Activate and drives the colours and text below.
                    _tmpVerifyAndAccept = buttonActivate.IsEnabled = Licensing.Verify(tpkey, ref tmail, ref tname, ref tcompany);
                    vE = _tmpVerifyAndAccept;

                    // A trial-expired error from this call marks the key red even though its
                    // format passed.
                    if (Licensing.LastError == Licensing.LicenseError.ValidLicenseTrialExpired)
                    {
                        textBoxProductKey.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("Red");
                    }
                    else
                    {
                        textBoxProductKey.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("Black");
                    }

                    if (vE)
                    {
                        textBoxName.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("Gray");
                        textBoxCompany.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("Gray");
                        labelVersionType.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("Black");
                    }

                    // This failure text is the default. It is replaced below only when Verify
                    // succeeded for a FULL or TRIAL license, and the TRIAL text includes
                    // ValidTill.
                    labelVersionType.Text = "license information e-mail or product key is not valid".Translate();

                    if (Licensing.LicenseType == Licensing.eType.FULL && vE)
                    {
                        labelVersionType.Text = "valid Full version Product Key".Translate();
                    }
                    if (Licensing.LicenseType == Licensing.eType.TRIAL && vE)
                    {
                        labelVersionType.Text = string.Format("valid Trial version Product Key".Translate(), Licensing.ValidTill);
                    }
                    // The key and mail have a valid format but were rejected together. The mail
                    // turns red and the note asks for the exact license data.
                    if (!vE && Licensing.IsKeyValid(textBoxProductKey.Text.Trim()) && Licensing.IsMailValid(textBoxMail.Text.Trim()))
                    {
                        textBoxMail.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("Red");

                        labelNote.Visibility = Visibility.Visible;
                        labelNote.Text = "apply-exact-product-license".Translate();
                    }
                }
                else
                {
                    // Reached when a format fails or when the key and mail equal the stored pair.
                    // Only the second case, with both formats valid, verifies again using the
                    // typed name and company.
                    if ((textBoxProductKey.Text.Trim().Equals(vKey) && textBoxMail.Text.Trim().Equals(vMail)) && Licensing.IsMailValid(textBoxMail.Text.Trim()) && Licensing.IsKeyValid(textBoxProductKey.Text.Trim()))
                    {
                        textBoxMail.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("Black");
                        textBoxName.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("Black");
                        textBoxCompany.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("Black");
                        textBoxProductKey.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("Black");

                        _tmpVerifyAndAccept = buttonActivate.IsEnabled = Licensing.Verify(tpkey, ref tmail, ref tname, ref tcompany);
                        vE = _tmpVerifyAndAccept;

                        // When verification fails while the name still equals the stored name, the
                        // name box turns red.
                        if (!vE && vIssuedTo.Equals(textBoxName.Text.Trim()))
                        {
                            textBoxName.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("Red");
                        }
                        if (vE && vCompany.Equals(textBoxCompany.Text.Trim()))
                        {
                            textBoxCompany.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("Red");
                        }

                        if (vE && vIssuedTo.Equals(textBoxName.Text.Trim()))
                        {
                            textBoxName.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("Gray");
                        }
                        if (vE && vCompany.Equals(textBoxCompany.Text.Trim()))
                        {
                            textBoxCompany.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("Gray");
                        }
                    }
                    else
                    {
                        // A format failure shows the failure text and keeps Activate off.
                        if (!Licensing.IsMailValid(textBoxMail.Text.Trim()) || !Licensing.IsKeyValid(textBoxProductKey.Text.Trim()))
                        {
                            labelVersionType.Text = "license information e-mail or product key is not valid".Translate();
                            buttonActivate.IsEnabled = false;
                        }
                    }
                }
            }
        }
    } // class
} // ns
