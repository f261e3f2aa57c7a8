/*
 * Runs a Google OAuth authorization-code sign-in inside a window and ends with a refresh token and
 * account name in public properties. The constructor builds the authorization URL and shows it in
 * an embedded browser, in a text box and behind a button that opens the system browser. A code
 * reaches GetTokens in two ways: wb_LoadCompleted finds an input with id "code" on a loaded page,
 * or the user pastes the code and presses OK. GetTokens posts the code to the token endpoint
 * asynchronously, and client_UploadValuesCompleted stores the refresh token, resolves the account
 * through the supplied callback and closes the window. Each step runs inside DoSafe, so any
 * exception is logged, shown to the user and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using WPFControls.Templates;
using Newtonsoft.Json.Linq;
using Shared.Core;
using Shared.Extensions;


namespace Addin.Common.DialogsWPF
{
    public partial class GoogleAuthDialog : MultiLangCustomWindow
    {
        private string client_id = Licensing.GglClientID();
		private string client_secret = Licensing.GglGroundString();
        /// <summary>
        /// Fallback caption for ShowLoading when it gets no text; the constructor replaces it
        /// before the first navigation.
        /// </summary>
        private string loading_text = "Loading...";
        /// <summary>
        /// Joined with single spaces into the scope query parameter.
        /// </summary>
        private List<string> scopes = new List<string> { 
            "https://www.google.com/m8/feeds",
            "https://www.googleapis.com/auth/calendar",
            "https://www.googleapis.com/auth/userinfo.email"
        };
        private object statusLockObj = new object();
        /// <summary>
        /// Stays null unless the token response contains a refresh_token field.
        /// </summary>
        public string RefreshToken { get; set; }
        /// <summary>
        /// Receives the refresh token and returns the account name stored in Account; if it is
        /// null, the completion handler throws.
        /// </summary>
        Func<string, string> getUserEmail;
        public string Account { get; set; }
        private SyncSettings SyncSettings { get; set; }
        /// <summary>
        /// Set to true by DoSafe whenever a wrapped action throws.
        /// </summary>
        public Boolean IsErrorHappened { get; set; }

        public GoogleAuthDialog(SyncSettings settings, Func<string, string> getUserEmail) {
            this.IsErrorHappened = false;
            this.SyncSettings = settings;
            this.RefreshToken = null;
            this.Account = null;
            this.getUserEmail = getUserEmail;

            DoSafe(() => {
                this.InitializeComponent();
                string url = GetAuthorizationCodeURL();
                googleUrlTextBox.Text = url;

                openBrowserButton.Click += (s, e) => {
                    Process.Start(url);
                };

                okButton.Click += (s, e) => {
                    ShowLoading("Retrieving tokens...");
                    this.GetTokens(googleCodeTextBox.Text);                    
                };

                loading_text = "Loading Google authorization page...";
                wb.Navigate(url);
                wb.LoadCompleted += new LoadCompletedEventHandler(wb_LoadCompleted);
                wb.Navigating += new NavigatingCancelEventHandler(wb_Navigating); 
                
                // Detaches the browser handlers so page events raised while the window closes no
                // longer reach this dialog.
                this.Closing += (s, e) => {
                    wb.LoadCompleted -= wb_LoadCompleted;
                    wb.Navigating -= wb_Navigating;
                };

                this.ShowLoading();
                // Unchecking calls HideLoading, which moves the browser back to column 0.
                this.manualCheckBox.Checked += (s, e) => {
                    manualCheckBox.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF5A816");
                    this.ShowManualAuth();
                };

                this.manualCheckBox.Unchecked += (s, e) => {
                    manualCheckBox.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#F4D9A6");
                    this.HideLoading();
                };

                this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            });
        }


        /// <summary>
        /// Runs an action and turns any exception into a log entry, an error dialog and closing the
        /// window. The dialog and Close go through the dispatcher because GetTokens can run on a
        /// thread-pool thread. Exceptions thrown later inside lambdas queued with BeginInvoke are
        /// not caught here, because BeginInvoke returns before they run.
        /// </summary>
        private void DoSafe(Action action) {
            try {
                action();
            } catch (Exception ex) {
                this.IsErrorHappened = true;
                // The lock is static, so log writes from all instances and threads are serialized.
                lock (writeExceptionLockObject) {
                    SharedUtility.WriteExceptionLogFile(this.SyncSettings.SettingsFolderPath, ex, null);
                }

                this.Dispatcher.BeginInvoke(new Action(() => {
                    ErrorDialog.ShowError(String.Format("some errors occurred please see errors log for more details2".Translate(), ex.Message));  
                    this.Close();
                }));
            }
        }

        /// <summary>
        /// Each navigation shows the loading view until wb_LoadCompleted hides it again.
        /// </summary>
        private void wb_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            ShowLoading();
        }

        /// <summary>
        /// ShowManualAuth, ShowLoading and HideLoading each give the three elements distinct
        /// columns 0, 1 and 2; they differ only in which element gets column 0.
        /// </summary>
        private void ShowManualAuth() {
            DoSafe(() => {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    Grid.SetColumn(manualAuthGrid, 0);
                    Grid.SetColumn(wb, 2);
                    Grid.SetColumn(loading_animation, 1);
                }));
            });
        }

        private void ShowLoading(String text = null) {
            DoSafe(() => {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    loading_animation_text.Text = (text == null) ? loading_text : text;
                    Grid.SetColumn(manualAuthGrid, 2);
                    Grid.SetColumn(wb, 1);
                    Grid.SetColumn(loading_animation, 0);
                }));
            });
        }

        private void HideLoading() {
            DoSafe(() => {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    Grid.SetColumn(wb, 0);
                    Grid.SetColumn(loading_animation, 1);
                    Grid.SetColumn(manualAuthGrid, 2);
                }));
            });
        }


        /// <summary>
        /// Produces the authorization URL as key=value pairs joined with '&amp;'. The out-of-band
        /// redirect_uri matches the one GetTokens sends, as the token exchange requires.
        /// </summary>
        private String GetAuthorizationCodeURL()
        {
            var dict = new Dictionary<string, string> {
                            {"response_type", "code"},
                            {"client_id", this.client_id},
                            {"redirect_uri", "urn:ietf:wg:oauth:2.0:oob"},
                            {"scope", String.Join(" ", scopes)},
                            {"include_granted_scopes", "true"}
                        };

			// login_hint is added only when Account already has a value.
			if (this.Account != null)
			{
				dict["login_hint"] = this.Account;
			}

            return String.Format("https://accounts.google.com/o/oauth2/auth?{0}",
                dict.Select(x => "{0}={1}".Apply(x.Key, x.Value)).Join("&")
            );
        }

        /// <summary>
        /// After every page load, checks for an input element with id "code" and uses its value as
        /// the authorization code. GetTokens is started through the delegate's BeginInvoke, so the
        /// token request is set up off the UI thread.
        /// </summary>
        private void wb_LoadCompleted(object sender, NavigationEventArgs e) {
            DoSafe(() => {
                this.HideLoading();
                mshtml.HTMLDocument doc = wb.Document as mshtml.HTMLDocument;
                mshtml.HTMLInputElement container = doc.getElementById("code") as mshtml.HTMLInputElement;

                if (container != null)
                {
                    ShowLoading("Retrieving tokens...");
                    GetTokens_Delegate stub = new GetTokens_Delegate(GetTokens);
                    stub.BeginInvoke((string)container.value, null, null);
                }
            }); 
        }

        private delegate void GetTokens_Delegate(string s);

        private static Object writeExceptionLockObject = new Object();

        /// <summary>
        /// Posts an authorization_code grant form; the result arrives in
        /// client_UploadValuesCompleted, and this method does not wait for it.
        /// </summary>
        private void GetTokens(string code) {
            DoSafe(() => {
                WebClient client = new WebClient();
                var reqparm = new NameValueCollection();
                reqparm["code"] = code;
                reqparm["client_id"] = client_id;
                reqparm["client_secret"] = client_secret;
                reqparm["redirect_uri"] = "urn:ietf:wg:oauth:2.0:oob";
                reqparm["grant_type"] = "authorization_code";
                client.UploadValuesCompleted += new UploadValuesCompletedEventHandler(client_UploadValuesCompleted);
                client.UploadValuesAsync(new Uri("https://accounts.google.com/o/oauth2/token"), reqparm);
            }); 
        }

        private void client_UploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            DoSafe(() => {
                // Reading e.Result throws when the request failed, and DoSafe handles that
                // exception.
                string result = Encoding.Default.GetString(e.Result);
                JObject o = JObject.Parse(result);
                JValue refresh_token = o["refresh_token"] as JValue;
                // Without a refresh_token field, RefreshToken keeps its previous value, null by
                // default, and getUserEmail receives that value.
                if (refresh_token != null)
                {
                    RefreshToken = (string)refresh_token.Value;
                }

                if (getUserEmail != null) {
                    ShowLoading("Retrieving user info...");
                    this.Account = getUserEmail(RefreshToken);
                } else {
                    throw new Exception("Can't get User Email");
                }

                // Close is queued on the dispatcher because this handler may not run on the UI
                // thread.
                this.Dispatcher.BeginInvoke(new Action(() => {
                    this.Close();
                }));
            });

        }
    }
}
