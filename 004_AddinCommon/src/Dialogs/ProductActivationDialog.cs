/*
 * Shows and edits license data. The constructor reads the stored license through Licensing.Verify,
 * fills the four text boxes and sets the status label. Every edit of those boxes reruns
 * textBox_TextChanged, which checks the typed values, recolors the fields and decides whether
 * Apply is enabled. Apply passes the trimmed values to Licensing.VerifyAndAccept and, on success,
 * closes the dialog and asks OutlookFactory to refresh the ribbon, the toolbar and the options.
 * One shared dialog is reached through Instance, which creates it on demand and clears the static
 * field when the form closes.
 */
#region

using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using RalneLia.Factories.Outlook;
using Shared.Core;

#endregion

namespace Addin.Common.Dialogs
{
    /// <summary>
    ///     ProductActivationDialog class
    /// </summary>
    public partial class ProductActivationDialog : Form
    {
        #region Public Members

        /// <summary>
        ///     The Dialog instance
        /// </summary>
        public static ProductActivationDialog instance;

        #endregion

        #region Private
        /// <summary>
        /// Licensing.Verify fills these through ref parameters; they are later compared with the
        /// trimmed box contents to detect edits.
        /// </summary>
        private string vMail = string.Empty;
        private string vIssuedTo = string.Empty;
        private string vCompany = string.Empty;
        private string vKey = string.Empty;
        /// <summary>
        /// Status text as it stands after construction, restored when the boxes match the stored
        /// license again.
        /// </summary>
        private string vsLicenseStatus = string.Empty;
        private bool vLicensed;

        #endregion

        #region ProductActivationDialog Constructor

        /// <summary>
        ///     ProductActivationDialog Constructor
        /// </summary>
        public ProductActivationDialog()
        {
            InitializeComponent();

            labelVersionType.Text = "Product is limited to use Free features";

            linkLabelBuy.LinkClicked +=
                (s, e) => Process.Start("http://vendor.example/products/ralnelia/purchase.html");

            // Writes the stored values into the four ref fields and returns validity; LicenseType,
            // ValidTill and LastError are read after this call.
            vLicensed = Licensing.Verify(ref vMail, ref vIssuedTo, ref vCompany, ref vKey);

            if (vMail.Contains(" #"))
            {
                vMail = vMail.Substring(0, vMail.IndexOf(" #"));
            }

            // When the stored key equals this fixed marker, all four boxes are left empty instead
            // of showing the stored values.
            var bEmptyLicense = vKey.Equals("<FREE-TO-FULL-PRODUCT-KEY>");

            textBoxMail.Text = bEmptyLicense ? string.Empty : vMail;
            textBoxName.Text = bEmptyLicense ? string.Empty : vIssuedTo;
            textBoxCompany.Text = bEmptyLicense ? string.Empty : vCompany;
            textBoxProductKey.Text = bEmptyLicense ? string.Empty : vKey;

            if (vLicensed) // Valid license
            {
                linkLabelBuy.Visible = false;

                // A valid license whose type is neither Full nor Trial keeps the initial label
                // text.
                if (Licensing.LicenseType == Licensing.eType.Full)
                {
                    labelVersionType.Text = "Product Activated";
                }

                if (Licensing.LicenseType == Licensing.eType.Trial)
                {
                    labelVersionType.Text = string.Format(
                        "The product in trial mode, it expires {0}",
                        Licensing.ValidTill);
                }

                buttonActivate.Enabled = false;
            }
            else //Invalid license
            {
                // Any other failure keeps the free-features text.
                if (Licensing.LastError == Licensing.LicenseError.License_Expired)
                {
                    labelVersionType.Text = "Evaluation license has expired! Only free features are available";
                    textBoxProductKey.ForeColor = Color.Red;
                }
            }

            // Apply starts disabled in every case; only an edit can enable it.
            buttonActivate.Enabled = false;

            // Snapshot is taken after all branches so that textBox_TextChanged can restore it.
            vsLicenseStatus = labelVersionType.Text;

            StartPosition = FormStartPosition.CenterScreen;

            // Handlers are attached after the boxes are filled, so the initial assignments do not
            // trigger validation.
            textBoxProductKey.TextChanged += textBox_TextChanged;
            textBoxCompany.TextChanged += textBox_TextChanged;
            textBoxName.TextChanged += textBox_TextChanged;
            textBoxMail.TextChanged += textBox_TextChanged;
        }

        #endregion

        #region ProductActivationDialog Instance

        /// <summary>
        ///     ProductActivationDialog Instance
        /// </summary>
        public static ProductActivationDialog Instance
        {
            get
            {
                // Created lazily. The FormClosed handler resets the field, so the next access
                // builds a new dialog instead of returning a closed one.
                if (instance == null)
                {
                    instance = new ProductActivationDialog();
                    instance.FormClosed += instance_FormClosed;
                }
                return instance;
            }
        }

        /// <summary>
        ///     Handles ProductActivationDialog instance_FormClosed event
        /// </summary>
        private static void instance_FormClosed(object sender, FormClosedEventArgs e)
        {
            instance = null;
        }

        #endregion

        #region ProductActivationDialog buttonClose_Click

        /// <summary>
        ///     Handles ProductActivation buttonClose_Click event
        /// </summary>
        private void buttonClose_Click(object sender, EventArgs e)
        {
            // Closes the shared instance; its FormClosed handler then clears the static field.
            instance.Close();
        }

        #endregion

        #region ProductActivationDialog buttonActivate_Click

        /// <summary>
        ///     Handles ProductActivation buttonActivate_Click event
        /// </summary>
        private void buttonActivate_Click(object sender, EventArgs e)
        {
            // Trimmed values are passed in key, mail, name, company order.
            Licensing.LicenseError err = Licensing.VerifyAndAccept(
                textBoxProductKey.Text.Trim(), textBoxMail.Text.Trim(),
                textBoxName.Text.Trim(), textBoxCompany.Text.Trim());

            // On failure the name of the error value is shown and the dialog stays open for
            // correction.
            if (err != Licensing.LicenseError.Success)
            {
                MessageBox.Show(
                    string.Format(
                        "Product Key Activation Error: {0}",
                        err),
                    "Product Activation Fails",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                // The dialog closes first, then the ribbon, toolbar and options controls are
                // updated.
                instance.Close();
                OutlookFactory.RibbonUpdateControls();
                OutlookFactory.ToolbarUpdateControls();
                OutlookFactory.AddinOptionsUpdate();
            }
        }

        #endregion

        #region ProductActivationDialog textBox_TextChanged

        /// <summary>
        ///     Handles ProductActivationActivation textBox_TextChanged event
        /// </summary>
        private void textBox_TextChanged(object sender, EventArgs e)
        {
            // When the stored license is valid and all four boxes match it again, the saved status
            // returns and Apply stays disabled.
            if (vLicensed && vMail.Equals(textBoxMail.Text.Trim()) && vIssuedTo.Equals(textBoxName.Text.Trim()) &&
                vCompany.Equals(textBoxCompany.Text.Trim()) && vKey.Equals(textBoxProductKey.Text.Trim()))
            {
                labelVersionType.Text = vsLicenseStatus;
                labelVersionType.Refresh();
                buttonActivate.Enabled = false;
                buttonActivate.Refresh();
                return;
            }

            labelVersionType.Text = "please enter a valid license information";

            // True only when the key or the mail differs from the stored value; edits to name or
            // company alone leave it false.
            bool bReplaceColors =
                !textBoxProductKey.Text.Trim().Equals(vKey) || !textBoxMail.Text.Trim().Equals(vMail);

            // Only name or company changed: the saved status text is restored, though the checks
            // below may still replace it.
            if (!bReplaceColors)
            {
                labelVersionType.Text = vsLicenseStatus;
                labelVersionType.Refresh();
            }

            // Disabled before verification, so every path that skips Verify leaves Apply off.
            buttonActivate.Enabled = false;

            // Full verification runs only when both mail and key pass their format checks and one
            // of them changed; otherwise control falls through to the coloring at the end.
            if (Licensing.IsMailValid(textBoxMail.Text.Trim()) &&
                Licensing.IsKeyValid(textBoxProductKey.Text.Trim()))
            {
                if (bReplaceColors)
                {
                    textBoxMail.ForeColor = Color.Black;
                    textBoxMail.Refresh();
                    textBoxName.ForeColor = Color.Black;
                    textBoxName.Refresh();
                    textBoxCompany.ForeColor = Color.Black;
                    textBoxCompany.Refresh();

                    string pkkey = textBoxProductKey.Text.Trim();
                    string pmail = textBoxMail.Text.Trim();
                    string pname = textBoxName.Text.Trim();
                    string pcompany = textBoxCompany.Text.Trim();

                    // This Verify overload takes the key by value and may rewrite mail, name and
                    // company through ref; its result alone decides whether Apply is enabled.
                    buttonActivate.Enabled = Licensing.Verify(pkkey, ref pmail, ref pname, ref pcompany);

                    if (Licensing.LastError == Licensing.LicenseError.License_Expired)
                    {
                        textBoxProductKey.ForeColor = Color.Red;
                    }
                    else
                    {
                        textBoxProductKey.ForeColor = Color.Black;
                    }

                    textBoxProductKey.Refresh();


                    // After a successful verify, a box turns gray when the value Verify returned
                    // differs from what was typed.
                    if (buttonActivate.Enabled && !textBoxMail.Text.Trim().Equals(pmail))
                    {
                        textBoxMail.ForeColor = Color.Gray;
                        textBoxMail.Refresh();
                    }

                    if (buttonActivate.Enabled && !textBoxName.Text.Trim().Equals(pname))
                    {
                        textBoxName.ForeColor = Color.Gray;
                        textBoxName.Refresh();
                    }

                    if (buttonActivate.Enabled && !textBoxCompany.Text.Trim().Equals(pcompany))
                    {
                        textBoxCompany.ForeColor = Color.Gray;
                        textBoxCompany.Refresh();
                    }

                    // Default message, replaced below when the key verified as Full or Trial.
                    labelVersionType.Text = "license information (e-mail or product key) is not valid";

                    if (Licensing.LicenseType == Licensing.eType.Full && buttonActivate.Enabled)
                    {
                        labelVersionType.Text = "valid Full version Product Key";
                    }

                    if (Licensing.LicenseType == Licensing.eType.Trial && buttonActivate.Enabled)
                    {
                        labelVersionType.Text = string.Format("valid Trial version Product Key, it expires {0}",
                                                              Licensing.ValidTill);
                    }

                    // The outer format checks already passed, so this marks the mail red whenever
                    // verification failed.
                    if (!buttonActivate.Enabled && Licensing.IsKeyValid(textBoxProductKey.Text.Trim()) &&
                        Licensing.IsMailValid(textBoxMail.Text.Trim()))
                    {
                        textBoxMail.ForeColor = Color.Red;
                        textBoxMail.Refresh();
                    }

                    labelVersionType.Refresh();
                    buttonActivate.Refresh();
                    // Returns so the final coloring block cannot overwrite these colors.
                    return;
                }
            }

            // Either email or key was Invalid
            if (!Licensing.IsMailValid(textBoxMail.Text.Trim()) ||
                !Licensing.IsKeyValid(textBoxProductKey.Text.Trim()))
            {
                // Reached when a format check failed, or when only name or company changed; in the
                // latter case both checks pass and this block is skipped.
                labelVersionType.Text = "license information (e-mail or product key) is not valid";
                buttonActivate.Enabled = false;
            }

            // Each box is colored on its own, red when its own format check fails and black
            // otherwise; name and company colors are not touched here.
            Color mcolor = !Licensing.IsMailValid(textBoxMail.Text.Trim()) ? Color.Red : Color.Black;
            Color pcolor = !Licensing.IsKeyValid(textBoxProductKey.Text.Trim()) ? Color.Red : Color.Black;

            textBoxMail.ForeColor = mcolor;
            textBoxMail.Refresh();

            textBoxProductKey.ForeColor = pcolor;
            textBoxProductKey.Refresh();

            labelVersionType.Refresh();
        }

        #endregion
    }
}
