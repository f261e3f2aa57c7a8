/*
 * Shows a window telling the user that the product runs with limited features, and lets the user
 * skip, request a trial key or buy. One shared instance is created on demand and dropped when it
 * closes. The label text depends on the license check made in the constructor. ExtendShowDialog
 * can swap in welcome texts before showing the window modally, and the button pressed decides the
 * result returned.
 */
using System.Windows;
using WPFControls.Templates;
using Shared;
using Shared.Constants;
using Shared.Core;
using Addin.Common.Configuration;
using Shared.Extensions;

namespace Addin.Common.DialogsWPF {
  /// <summary>
  /// Interaction logic for TrialModeDialog.xaml
  /// </summary>
  public partial class TrialModeDialog : MultiLangCustomWindow {
    public static TrialModeDialog instance;

    /// <summary>
    /// This stays Cancel unless a button sets it, for example when the window is closed from its
    /// frame.
    /// </summary>
    private System.Windows.Forms.DialogResult extendedRDialogresult = System.Windows.Forms.DialogResult.Cancel;

    public static TrialModeDialog Instance {
      get {
        if (TrialModeDialog.instance == null) {
          TrialModeDialog.instance = new TrialModeDialog();
          // Clearing the field on Closed makes the next access build a new window, since a closed
          // WPF window can't be shown again.
          TrialModeDialog.instance.Closed += new System.EventHandler((s, e) => TrialModeDialog.instance = null);
        }
        return TrialModeDialog.instance;
      }
    }

    private bool vLicensed;
    private string vMail = string.Empty;
    private string vIssuedTo = string.Empty;
    private string vCompany = string.Empty;
    private string vKey = string.Empty;

    public TrialModeDialog() {
      this.InitializeComponent();
      this.Title = ProductInfo.DialogCaption + "functionality-limited-version".Translate();
      this.linkComparison.NavigateUri = new System.Uri(ProductInfo.uriComparison);
      this.linkComparison.RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler((s, e) => System.Diagnostics.Process.Start(ProductInfo.uriComparison));

      // Verification fills the mail, issued-to, company and key fields through the ref arguments.
      vLicensed = Licensing.Verify(ref vMail, ref vIssuedTo, ref vCompany, ref vKey);
      this.ApplyTranslationsAction = () => {
        this.labelVersionType.Text = "product-is-limited-to-use-free-features".Translate();
        // The limited-features text is the default. A licensed trial shows the trial text with its
        // valid-till date, and an unlicensed product with the after-buy-date error shows the
        // expiry text. The trial-request line is appended in every case.
        if (vLicensed) {
          if (Licensing.LicenseType == Licensing.eType.etTRIAL) {
            this.labelVersionType.Text = "The product in trial mode".Translate().Apply(Licensing.ValidTill);
          }
        }
        else {
          if (vLicensed == false && Licensing.LastError == Licensing.LicenseError.lerAfterBuyDate) {
            this.labelVersionType.Text = "Evaluation license has expired Only free features are available".Translate();
          }
        }
        this.labelVersionType.Text += System.Environment.NewLine + "request-7-days-trial-product-key".Translate();
      };
    }

    public System.Windows.Forms.DialogResult ExtendShowDialog(bool fTrialWelcome = false) {
      if (fTrialWelcome) {
        this.buttonBuy.Visibility = Visibility.Collapsed;
        // The welcome action replaces the constructor's action and is run at once, so the texts
        // are in place before ShowDialog.
        this.ApplyTranslationsAction = null;
        this.ApplyTranslationsAction = () => {
          this.Title = ProductInfo.DialogCaption + "functionality-limited-version".Translate("Limited Functionality");
          this.labelVersionType.Text = "limited-version".Translate("Free version. Limited Contacts synchronization.");

          string sMainText = "trial-text-request".Translate("Currently RalneLia runs in limited Contacts sync mode.");
          // Only the first tag pair becomes a bold run; the text left after removing it follows as
          // a plain run.
          if (sMainText.Contains("<Bold>") && sMainText.Contains("</Bold>")) {
            // Split the main text by parts with and without Bold 
            this.MainText.Inlines.Clear();
            if (sMainText.IndexOf("<Bold>") > 0) {
              this.MainText.Inlines.Add(sMainText.Substring(0, sMainText.IndexOf("<Bold>")));
              sMainText = sMainText.Remove(0, sMainText.IndexOf("<Bold>"));
            }

            // For "Hi <Bold>free</Bold> now", the prefix "Hi " was already added and removed
            // above. Here the tag starts at 0 and the closing tag at 10, so the length is 10 + 7
            // and the part is "<Bold>free</Bold>". That leaves " now" as the rest and "free" once
            // the tags are stripped.
            string sBoldPart = sMainText.Substring(sMainText.IndexOf("<Bold>"), sMainText.IndexOf("</Bold>") - sMainText.IndexOf("<Bold>") + string.Format("</Bold>").Length);
            sMainText = sMainText.Replace(sBoldPart, string.Empty);

            sBoldPart = sBoldPart.Replace("<Bold>", string.Empty);
            sBoldPart = sBoldPart.Replace("</Bold>", string.Empty);

            this.MainText.Inlines.Add(new System.Windows.Documents.Run(sBoldPart) {FontWeight = FontWeights.Bold});
            this.MainText.Inlines.Add(new System.Windows.Documents.Run(sMainText));

          }
          else {
            this.MainText.Text = sMainText;
          }
          this.buttonTrial.Content = "request-trial-key".Translate("Request Full Trial");
          this.buttonClose.Content = "skip".Translate("Skip");
        };
        this.ApplyTranslationsAction?.Invoke();
      }

      this.ShowDialog();

      // ShowDialog blocks until the window closes, so this returns the result set by whichever
      // button closed it.
      return extendedRDialogresult;
    }

    private void checkBoxDoNotShow_CheckedChanged(object sender, RoutedEventArgs e) {
    }

    private void buttonClose_Click(object sender, RoutedEventArgs e) {
      this.extendedRDialogresult = System.Windows.Forms.DialogResult.Ignore;
      this.Close();
      // Skipping is the only button here that updates the license info, and it does so after the
      // window has closed.
      Settings.Instance.UpdateLicenseInfo(true, false);
    }

    private void buttonTrial_Click(object sender, RoutedEventArgs e) {
      this.extendedRDialogresult = System.Windows.Forms.DialogResult.Yes;
      this.Close();
    }

    private void buttonBuy_Click(object sender, RoutedEventArgs e) {
      // Opens the purchase link through the shell before closing with No.
      System.Diagnostics.Process.Start(Licensing.uriPurchase);
      this.extendedRDialogresult = System.Windows.Forms.DialogResult.No;
      this.Close();
    }
    /// <summary>
    /// Uses the same text order as the constructor's translation action, but inserts the valid-till
    /// date with string.Format.
    /// </summary>
    private void ApplyVersionTypeText() {
      this.labelVersionType.Text = "product-is-limited-to-use-free-features".Translate();
      if (vLicensed) {
        if (Licensing.LicenseType == Licensing.eType.etTRIAL) {
          this.labelVersionType.Text = string.Format("The product in trial mode".Translate(), Licensing.ValidTill);
        }
      }
      else {
        if (Licensing.LastError == Licensing.LicenseError.lerAfterBuyDate) {
          this.labelVersionType.Text = "Evaluation license has expired Only free features are available".Translate();
        }
      }
      this.labelVersionType.Text += System.Environment.NewLine + "request-7-days-trial-product-key".Translate();
    }
  }
}
