/*
 * Runs a WPF VPN client window. The sign-in, sign-up and forgot-password forms build URL-encoded
 * form strings and send them to a ServerConnector on new background threads, and each result comes
 * back to the UI thread through the Dispatcher. A successful login fills the main container from
 * the LoginResponse with plans, servers, account type and remaining time. It then saves the
 * credentials in a Remember object, serialized next to the executable with the password
 * AES-encrypted. Connect requests go through DalvoNiaConnection, which reports status back to
 * setConnectionStatus; that call updates the button, icon and tray. Tray events, the settings
 * check boxes and window closing all write to the same Remember instance, and the constructor
 * reads it back at the next start.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace TordaZo
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Built with setConnectionStatus as its status callback. Its globalConnection value
        /// decides what the connect button does in Button_Click_1.
        /// </summary>
        private DalvoNiaConnection connection;
        /// <summary>
        /// Assigned on the worker thread in doLogin and read later by goToMainContainer and
        /// connectToVPN. It stays null until a login attempt has returned, and connectToVPN treats
        /// null as not signed in.
        /// </summary>
        private LoginResponse loginResponse;
        /// <summary>
        /// The application base directory; Path.Combine with an empty second part returns it
        /// unchanged. The saved-state file is path + "\\remember.osl".
        /// </summary>
        private String path;
        /// <summary>
        /// Shared saved state, loaded in the constructor. deSerialize returns a new Remember
        /// instead of failing, so this is null only when the constructor returned early for a
        /// second instance.
        /// </summary>
        private Remember remember;
        private ServerConnector serverConnector;
        private SystemTrayHandler trayHandler;
        private Navigator navigator;
        /// <summary>
        /// Counts the plan radio buttons registered in controls under the keys "plan0", "plan1",
        /// and so on. It is not reset when setPlans clears the panel, so a later call keeps
        /// numbering from where it stopped.
        /// </summary>
        private int planIndex;
        /// <summary>
        /// Maps "plan" + index to the plan radio buttons created in createPlanBox. getSelectedPlan
        /// walks these keys in index order.
        /// </summary>
        private Dictionary<String,System.Windows.Controls.RadioButton> controls
            = new Dictionary<string, System.Windows.Controls.RadioButton>();
        /// <summary>
        /// Name of the system-wide mutex that detects a running instance.
        /// </summary>
        private static String appGuid = "c0a76b5a-12ab-45c5-b9d9-d693faa6e7b9";
        /// <summary>
        /// Static, so the Mutex object stays referenced for as long as the process runs and later
        /// instances see it as held.
        /// </summary>
        private static Mutex mutex;

        /// <summary>
        /// Opens or creates the named mutex without asking for ownership, then WaitOne(0) tries to
        /// take it without waiting. The method returns true (another instance) only when that
        /// immediate wait fails because another process owns the mutex.
        /// </summary>
        [STAThread]
        private Boolean isOpen()
        {
            mutex = new Mutex(false, appGuid);
            return !mutex.WaitOne(0, false);
        }

        public MainWindow()
        {
            // A second instance returns before InitializeComponent, so its window has no content
            // and every other field stays null. showMessage only queues the message box on the
            // dispatcher.
            if (isOpen())
            {
                showMessage("Another instance of this application is already running");
                return;
            }
            InitializeComponent();
            // Order matters from here on. path must be set before deSerialize reads the file, and
            // connection must exist before handleSavedData. An auto-login can reach
            // goToMainContainer and then connectToVPN, which uses connection.
            serverConnector = new ServerConnector();
            path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"");
            trayHandler = new SystemTrayHandler(this,new Action<TrayEvent>(handleTrayEvents),path);
            navigator = new Navigator(this);
            remember = deSerialize();
            connection = new DalvoNiaConnection(new Action<ConnectionStatus>(setConnectionStatus));
            handleSavedData();
        }

        /// <summary>
        /// Auto-login: when the saved state says the user was logged in, it fills the sign-in
        /// fields with the stored credentials and starts the same flow as the sign-in button.
        /// </summary>
        private void handleSavedData()
        {
            if (remember == null)
            {
                return;
            }
            if (remember.isLogin)
            {
                username.Text = remember.username;
                password.Password = remember.password;
                startLoggingIn();
            }
        }

        /// <summary>
        /// Runs after login, once the main container has been built. It restores the check boxes,
        /// and when auto-connect was saved it connects straight away using the server selection
        /// that setServers has just restored.
        /// </summary>
        private void handleMainContainerSavedData()
        {
            if (remember == null)
            {
                return;
            }
            if (remember.startup)
            {
                startupCheckBox.IsChecked = true;
            }
            if (remember.autoConnect)
            {
                autoConnectCheckBox.IsChecked = true;
                connectToVPN();
            }
        }

        /// <summary>
        /// Restores the saved server by rebuilding each list entry's id the same way
        /// getSelectedServerID builds it, location + "-" + premium. For example, location "us" with
        /// premium 1 gives "us-1". It returns false when there is no saved state or no match, and
        /// setServers then falls back to setDefaultServer.
        /// </summary>
        private bool setSelectedServer()
        {
            if (remember == null)
            {
                return false;
            }
            string selectedServer = remember.selectedServer;
            for(int i = 0; i < serversList.Items.Count; i++)
            {
                // The casts rely on every item being a DockPanel whose Tag is a Server, which is
                // how addToServers builds them.
                DockPanel itemPanel = ((DockPanel)serversList.Items[i]);
                Server server = ((Server)itemPanel.Tag);
                if( server.location+"-"+server.premium == selectedServer)
                {
                    serversList.SelectedItem = itemPanel;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// FileMode.Create replaces any existing file. The password is encrypted only while it is
        /// written and then decrypted again, so the in-memory Remember keeps the plain password
        /// that connectToVPN and the purchase token read later.
        /// </summary>
        private void serialize(Remember rem)
        {
            using (Stream stream = File.Open(path + "\\remember.osl", FileMode.Create))
            {
                System.Runtime.Serialization.DataContractSerializer serializer = new
                System.Runtime.Serialization.DataContractSerializer(typeof(Remember));
                rem.password = Crypto.EncryptStringAES(rem.password, "YOUR_STORAGE_KEY");
                serializer.WriteObject(stream, rem);
                rem.password = Crypto.DecryptStringAES(rem.password, "YOUR_STORAGE_KEY");
            }
        }

        /// <summary>
        /// Any failure returns a fresh Remember with default values: a missing file on first run,
        /// unreadable content, or a decryption error. The app then behaves as if nothing had been
        /// saved. Decryption runs after the stream is closed.
        /// </summary>
        private Remember deSerialize()
        {
            try
            {
                Remember rem = null;
                using (Stream stream = File.Open(path + "\\remember.osl", FileMode.Open))
                {
                    System.Runtime.Serialization.DataContractSerializer serializer = new
                    System.Runtime.Serialization.DataContractSerializer(typeof(Remember));
                    rem = (Remember)serializer.ReadObject(stream);
                }
                rem.password = Crypto.DecryptStringAES(rem.password, "YOUR_STORAGE_KEY");
                return rem;
            }
            catch (Exception e)
            {
                return new Remember();
            }
        }

        /// <summary>
        /// The forgot-password, sign-in and sign-up spinners use Hidden rather than Collapsed, so
        /// they keep their layout space while invisible.
        /// </summary>
        private void showForgotPasswordLoading()
        {
            this.submitLoading.Visibility = System.Windows.Visibility.Visible;
        }

        private void hideForgotPasswordLoading()
        {
            this.submitLoading.Visibility = System.Windows.Visibility.Hidden;
        }

        private void showSignInLoading()
        {
           this.signInLoading.Visibility = System.Windows.Visibility.Visible;
        }

        private void hideSignInLoading()
        {
           this.signInLoading.Visibility = System.Windows.Visibility.Hidden;
        }

        private void showSignUpLoading()
        {
            this.signUpLoading.Visibility = System.Windows.Visibility.Visible;
        }

        private void hideSignUpLoading()
        {
            this.signUpLoading.Visibility = System.Windows.Visibility.Hidden;
        }

        private void signIn_Click(object sender, RoutedEventArgs e)
        {
            startLoggingIn();
        }

        private void startLoggingIn()
        {
            String postData = "";
            string username = this.username.Text;
            string password = this.password.Password;
            if (username == "" || password == "")
            {
                this.showMessage("Please fill the fields");
                return;
            }
            this.showSignInLoading();
            username = System.Web.HttpUtility.UrlEncode(username);
            password = System.Web.HttpUtility.UrlEncode(password);
            postData = "username=" + username;
            postData += "&password=";
            postData += password;

            // The lambda captures postData after it is fully built. The worker thread sees only
            // the final string and never reads the text boxes.
            System.Threading.ThreadStart threadStart = new System.Threading.ThreadStart (() => {
                this.doLogin(postData);
            });
            System.Threading.Thread thread = new Thread(threadStart);
            thread.Start();
        }

        /// <summary>
        /// Hashes the ASCII bytes of the input; Encoding.ASCII turns characters outside ASCII into
        /// '?' before hashing. The result is always 32 lowercase hex characters.
        /// </summary>
        private string md5(string input)
        {
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString().ToLower();
        }

        /// <summary>
        /// Checks run in order: both fields filled, username in email form, password at least six
        /// characters. Only then does doRegister build and send the request on a new thread.
        /// </summary>
        private void startSigningUp()
        {
            String username = this.registerUsername.Text;
            String password = this.registerPassword.Password;
            if (username == "" || password == "")
            {
                this.showMessage("Please fill the fields");
                return;
            }
            if (!checkEmail(username))
            {
                this.showMessage("Email format is not valid");
                return;
            }
            if (password.Length < 6)
            {
                this.showMessage("Password must be at least 6 characters");
                return;
            }
            this.showSignUpLoading();
            System.Threading.ThreadStart threadStart = new System.Threading.ThreadStart(() =>
            {
                this.doRegister(username,password);
            });
            System.Threading.Thread thread = new Thread(threadStart);
            thread.Start();
        }

        /// <summary>
        /// The verifier is the md5 of the email after URL-encoding, plus a salt, so "@" enters the
        /// hash as "%40". Whatever checks the verifier must hash the same encoded form.
        /// </summary>
        private void startSubmitting()
        {
            String postData = "";
            string username = forgotUsername.Text;
            if (username == "")
            {
                this.showMessage("Please fill the fields");
                return;
            }
            this.showForgotPasswordLoading();
            username = System.Web.HttpUtility.UrlEncode(username);
            postData = "email=" + username;
            postData += "&verifier=";
            postData += md5(username + "YOUR_VERIFIER_SALT");

            System.Threading.ThreadStart threadStart = new System.Threading.ThreadStart(() =>
            {
                this.doSubmit(postData);
            });
            System.Threading.Thread thread = new Thread(threadStart);
            thread.Start();
        }

        /// <summary>
        /// Runs on the worker thread. The spinner is hidden in every outcome. A null response means
        /// the server was not reached. Only the literal status "failed" counts as a rejection, so
        /// any other status, null included, leads to goToMainContainer on the UI thread.
        /// </summary>
        private void doLogin(String postData)
        {
            loginResponse = this.serverConnector.login(postData);
            // This only queues the call; the UI change waits until the dispatcher is free.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action( hideSignInLoading));
            if (loginResponse == null)
            {
                showMessage("Could not connect to server");
                return;
            }
            if (loginResponse.status == "failed")
            {
                showMessage("Invalid username or password");
                return;
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(goToMainContainer));
            }
        }

        /// <summary>
        /// Runs on the worker thread; the response, null or not, is handed to the UI thread for
        /// handling.
        /// </summary>
        private void doSubmit(String postData)
        {
            ForgotPasswordResponse forgotPasswordResponse = this.serverConnector.submitForgotPassword(postData);
            this.Dispatcher.BeginInvoke(new Action(() => {
                this.handleForgotPasswordResponse(forgotPasswordResponse);
            }));
        }

        /// <summary>
        /// Runs on the worker thread. The password is sent both as password and as
        /// confirm_password. hashID is the md5 of the raw username plus a salt; unlike
        /// startSubmitting, it is not URL-encoded before hashing. The identifier comes from
        /// DeviceIDGenerator.
        /// </summary>
        private void doRegister(string username, string password)
        {
            String postData = "username=" + System.Web.HttpUtility.UrlEncode(username);
            postData += "&password=";
            postData += System.Web.HttpUtility.UrlEncode(password);
            postData += "&confirm_password=";
            postData += System.Web.HttpUtility.UrlEncode(password);
            postData += "&device=";
            postData += "desktopwindows";
            postData += "&hashID=";
            postData += md5(username + "YOUR_REGISTER_SALT");
            postData += "&identifier=" + DeviceIDGenerator.generate();
            RegisterResponse registerResponse = this.serverConnector.register(postData);
            this.Dispatcher.BeginInvoke(new Action(() => {
                this.handleRegisterResponse(registerResponse);
            }));
        }

        /// <summary>
        /// Can be called from worker threads because it queues MessageBox.Show on this window's
        /// dispatcher. It returns before the box appears, so callers keep going without waiting for
        /// the user.
        /// </summary>
        private void showMessage(String message)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                System.Windows.MessageBox.Show(message);
            }));
        }

        private bool checkEmail(string EmailAddress)
        {
            string strRegex = @"^([0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$";
            return System.Text.RegularExpressions.Regex.IsMatch(EmailAddress, strRegex);
        }

        /// <summary>
        /// Runs on the UI thread. The spinner is hidden first so it disappears whatever the
        /// outcome.
        /// </summary>
        private void handleForgotPasswordResponse(ForgotPasswordResponse forgotPasswordResponse)
        {
            this.hideForgotPasswordLoading();
            if (forgotPasswordResponse == null)
            {
                this.showMessage("Unable to connect to server");
                return;
            }
            if (forgotPasswordResponse.status == "failed")
            {
                this.showMessage("Email Address invalid");
                return;
            }
            this.showMessage("Check your mail to find the new password");
        }

        private void handleRegisterResponse(RegisterResponse registerResponse)
        {
            this.hideSignUpLoading();
            if (registerResponse == null)
            {
                this.showMessage("Unable to connect to server");
                return;
            }
            // On "failed", recordFound separates an email already in use from any other rejection.
            if (registerResponse.status == "failed")
            {
                if (registerResponse.recordFound)
                {
                    this.showMessage("This email address is already taken");
                }
                else
                {
                    this.showMessage("Registration failed");
                }
            }
            else
            {
                this.handleSuccessfulRegister();
            }
        }

        /// <summary>
        /// MessageBox.Show blocks until the user clicks OK. The new credentials are then moved into
        /// the sign-in fields, the sign-up fields are cleared, and a normal login starts; a
        /// successful login saves those credentials through goToMainContainer.
        /// </summary>
        private void handleSuccessfulRegister()
        {
            System.Windows.MessageBox.Show("Your registration is completed, Click OK to login to the app");
            this.signUpContainer.Visibility = System.Windows.Visibility.Collapsed;
            this.signInContainer.Visibility = System.Windows.Visibility.Visible;
            this.username.Text = this.password.Password = "";
            this.username.Text = this.registerUsername.Text;
            this.password.Password = this.registerPassword.Password;
            this.registerUsername.Text = "";
            this.registerPassword.Password = "";
            this.startLoggingIn();
        }

        /// <summary>
        /// setMainContainer must run first so the server list and its selection exist before
        /// handleMainContainerSavedData can auto-connect. The credentials saved here come from the
        /// sign-in fields as typed, not URL-encoded, with isLogin set so the next start logs in on
        /// its own.
        /// </summary>
        private void goToMainContainer()
        {
            this.setMainContainer(this.loginResponse);
            this.startingPagesContainer.Visibility = System.Windows.Visibility.Collapsed;
            this.signInContainer.Visibility = System.Windows.Visibility.Collapsed;
            this.mainContainer.Visibility = System.Windows.Visibility.Visible;
            remember.username = username.Text;
            remember.password = password.Password;
            remember.isLogin = true;
            serialize(remember);
            handleMainContainerSavedData();
            this.hideAll();
            this.showDashboard();
        }

        /// <summary>
        /// Each part of the login response must be present, because every helper called here
        /// dereferences it.
        /// </summary>
        private void setMainContainer(LoginResponse loginResponse)
        {
            this.setPremiumPage(loginResponse.plans, loginResponse.discount);
            this.setServers(loginResponse.getTotalServers());
            this.handleAccountType(loginResponse.account);
            this.setUsername(loginResponse.account.username);
            this.setRemaining(loginResponse.planInUse);
        }
        private void setRemaining(planInUse planInUse)
        {
            this.remaining.Text = planInUse.evaluateRemaining();
        }
        private void setUsername(String username)
        {
            settingsUsername.Text = username;
        }
        /// <summary>
        /// Only the string "1" counts as premium; any other value shows the free label, free icon
        /// and free dashboard section.
        /// </summary>
        private void handleAccountType(Account account)
        {
            Boolean isPremium = account.is_premium=="1";
            this.accountType.Text = (isPremium) ? "Premium" : "Free";
            this.accountTypeImage.Source = new BitmapImage(new System.Uri((isPremium) ? "/images/premium-account-icon.png" : "/images/free-account-icon.png", UriKind.RelativeOrAbsolute));
            if (isPremium)
            {
                dashboardPremiumSection.Visibility = Visibility.Visible;
                dashboardFreeSection.Visibility = Visibility.Collapsed;
            }
            else
            {
                dashboardFreeSection.Visibility = Visibility.Visible;
                dashboardPremiumSection.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Rebuilds the list from scratch, then prefers the saved selection and otherwise falls
        /// back to setDefaultServer.
        /// </summary>
        private void setServers(Server[] servers)
        {
            this.serversList.Items.Clear();
            foreach (Server server in servers)
            {
                this.addToServers(server);
            }
            if (!this.setSelectedServer())
            {
                this.setDefaultServer(servers);
            }
        }

        /// <summary>
        /// Selects the list row at index 1, the second row.
        /// </summary>
        private void setDefaultServer(Server[] servers)
        {
            this.serversList.SelectedIndex = 1;
        }

        /// <summary>
        /// Servers with a null title are left out of the list. Each row holds a flag image, the
        /// title and, for premium servers, a "Premium" label with the row width set to 200. The
        /// Server is stored in the row's Tag, where getSelectedServer and setSelectedServer read it
        /// back.
        /// </summary>
        private void addToServers(Server server)
        {
            if (server.title == null)
            {
                return;
            }
            DockPanel dockPanel = new DockPanel();
            dockPanel.Background = Brushes.Red;
            TextBlock title = new TextBlock();
            title.Text = server.title;
            title.VerticalAlignment = VerticalAlignment.Center;
            Image flag = this.getFlag(server);
            dockPanel.Children.Add(flag);
            dockPanel.Children.Add(title);
            if (server.isPremium())
            {
                dockPanel.Width = 200;
                 TextBlock premium = new TextBlock();
                premium.Text = "Premium";
                premium.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                dockPanel.Children.Add(premium);
            }
            dockPanel.Tag = server;
            dockPanel.Background = System.Windows.Media.Brushes.Transparent;
            title.Background = System.Windows.Media.Brushes.Transparent;
            this.serversList.Items.Add(dockPanel);
        }

        /// <summary>
        /// Marks the mouse-up as handled so it goes no further along the event route.
        /// </summary>
        private void stackPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
        private void stackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }
        /// <summary>
        /// With nothing selected, SelectedItem is null and reading Tag throws a
        /// NullReferenceException. The catch turns that, or a failed cast, into a null return,
        /// which connectToVPN reports as "Please select a server".
        /// </summary>
        private Server getSelectedServer()
        {
            try
            {
                DockPanel selectedItem = ((DockPanel)this.serversList.SelectedItem);
                return (Server)selectedItem.Tag;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// The title "Random" gets a shared image. Any other server gets its image from its
        /// location, so location "fr" gives "/images/flag/fr.png". Every flag is 20 by 20 with a
        /// 10-pixel gap on its right.
        /// </summary>
        private Image getFlag(Server server)
        {
            Image flag = new Image();
            if (server.title == "Random")
            {
                flag.Source = new BitmapImage(new System.Uri("/images/flag/random-server.png", UriKind.RelativeOrAbsolute));
            }
            else
            {
                flag.Source = new BitmapImage(new System.Uri("/images/flag/" + server.location + ".png", UriKind.RelativeOrAbsolute));
            }
            flag.Margin = new Thickness(0, 0, 10, 0);
            flag.Height = flag.Width = 20;
            return flag;
        }

        private void setPremiumPage(Plans plans, Discount discount)
        {
            this.setPlans(plans);
            this.setDiscountMessage(discount);
        }

        /// <summary>
        /// Adds one box per monthly plan, and the last plan is checked by default. With three
        /// plans, the one at index 2 starts selected.
        /// </summary>
        private void setPlans(Plans plans)
        {
            this.plansList.Children.Clear();
            for(int i = 0; i < plans.Monthly.Length; ++i)
            {
                this.addPlan(plans.Monthly[i], i == plans.Monthly.Length-1);
            }
        }

        private void addPlan(Monthly monthly,Boolean isDefault)
        {
            this.plansList.Children.Add(this.createPlanBox(monthly,isDefault));
        }
        
        /// <summary>
        /// Shown only for a non-empty message. Nothing here hides it again, so once shown it stays
        /// visible until something else changes it.
        /// </summary>
        private void setDiscountMessage(Discount discount)
        {
            if (discount != null && discount.message != null && discount.message != "")
            {
                this.discountMessage.Visibility = Visibility.Visible;
                this.discountMessage.Text = discount.message;
            }
        }

        /// <summary>
        /// Builds one plan row: a radio button carrying the Monthly in its Tag on the left, and the
        /// old and current prices on the right. The shared GroupName "group" makes every plan radio
        /// button in the window exclusive with the others. The old-price text gets side padding
        /// only when it has text, and it always gets the image background.
        /// </summary>
        private Border createPlanBox(Monthly monthly,Boolean isDefault)
        {
            Border planContainer = new Border();
            planContainer.BorderThickness = new Thickness(0, 0, 0, 1);
            planContainer.Padding = new Thickness(0, 10, 0, 10);
            BrushConverter bc = new BrushConverter();
            planContainer.BorderBrush = bc.ConvertFromString("#FFBCC7D8") as Brush;
            planContainer.SnapsToDevicePixels = true;
            
            DockPanel planPanel = new DockPanel();
            System.Windows.Controls.RadioButton planRadioButton = new System.Windows.Controls.RadioButton();
            // The key must follow planIndex so getSelectedPlan can find the button by walking
            // indices from 0.
            this.controls.Add("plan" + this.planIndex,planRadioButton);
            this.planIndex++;
            if (isDefault)
            {
                planRadioButton.IsChecked = true;
            }
            planRadioButton.Content = monthly.plan_title;
            planRadioButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            planRadioButton.GroupName = "group";
            planRadioButton.Tag = monthly;

            StackPanel priceStackPanel = new StackPanel();
            priceStackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            priceStackPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            
            TextBlock priceOff = new TextBlock();
            priceOff.FontWeight = FontWeights.Bold;
            priceOff.Margin = new Thickness(0, 0, 10, 0);
            if (monthly.plan_price_off != null && monthly.plan_price_off != "")
            {
                priceOff.Padding = new Thickness(6, 0, 6, 0);
            }
                ImageBrush imgBrush = new ImageBrush(new BitmapImage(new Uri(BaseUriHelper.GetBaseUri(this), "Images/line.png")));
                imgBrush.Stretch = Stretch.Uniform;
                priceOff.Background = imgBrush;
            TextBlock price = new TextBlock();
            price.FontWeight = FontWeights.Bold;
            priceOff.Foreground = bc.ConvertFromString("#777777") as Brush;
            priceOff.Text = monthly.plan_price_off;
            price.Text = monthly.plan_price;
            priceStackPanel.Children.Add(priceOff);
            priceStackPanel.Children.Add(price);
            planPanel.Children.Add(planRadioButton);
            planPanel.Children.Add(priceStackPanel);
            planContainer.Child = planPanel;
            return planContainer;
        }

        /// <summary>
        /// Every side-menu action calls this before showing one section, so exactly one panel and
        /// one selection arrow are visible afterwards.
        /// </summary>
        private void hideAll()
        {
            this.dashboardBox.Visibility = Visibility.Collapsed;
            this.settingsBox.Visibility = Visibility.Collapsed;
            this.premiumBox.Visibility = Visibility.Collapsed;
            this.dashboardSelectedArrow.Visibility = Visibility.Collapsed;
            this.settingsSelectedArrow.Visibility = Visibility.Collapsed;
            this.upgradeSelectedArrow.Visibility = Visibility.Collapsed;
        }

        private void showDashboard()
        {
            this.dashboardSelectedArrow.Visibility = System.Windows.Visibility.Visible;
            this.dashboardBox.Visibility = Visibility.Visible;
        }

        private void showSettings()
        {
            this.settingsSelectedArrow.Visibility = System.Windows.Visibility.Visible;
            this.settingsBox.Visibility = Visibility.Visible;
        }

        private void showUpgrade()
        {
            this.upgradeSelectedArrow.Visibility = System.Windows.Visibility.Visible;
            this.premiumBox.Visibility = Visibility.Visible;
        }

        private void sideSettings_MouseDown(object sender, MouseButtonEventArgs e)
        {
            hideAll();
            showSettings();
        }

        private void sideDashboard_MouseDown(object sender, MouseButtonEventArgs e)
        {
            hideAll();
            showDashboard();
        }

        private void sideUpgrade_MouseDown(object sender, MouseButtonEventArgs e)
        {
             hideAll();
             showUpgrade();
        }

        /// <summary>
        /// The connect button acts on the current status: disconnected connects, connected
        /// disconnects, and connecting interrupts the attempt.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            switch (this.connection.globalConnection)
            {
                case ConnectionStatus.DISCONNECTED: this.connectToVPN(); break;
                case ConnectionStatus.CONNECTED: this.disconnectFromVPN(); break;
                case ConnectionStatus.CONNECTING: this.connection.interruptConnection(); break;
            }
        }

        private void disconnectFromVPN()
        {
            this.connection.disconnect();
        }

        /// <summary>
        /// The guards run in order: signed in, not expired, device limit not reached, a server
        /// selected, and premium rights for a premium server. The first failing guard shows its
        /// message and nothing connects. Tray Connect and auto-connect use the same path.
        /// </summary>
        private void connectToVPN()
        {
            if (loginResponse == null)
            {
                showMessage("Please sign in first");
                return;
            }
            if (loginResponse.isExpired())
            {
                showMessage("Your account has expired");
                return;
            }
            if (loginResponse.isMaxDeviceReached())
            {
                showMessage("Maximum device reached");
                return;
            }
            Server selectedServer = this.getSelectedServer();
            if (selectedServer == null)
            {
                showMessage("Please select a server");
                return;
            }
            if (!loginResponse.isPremium() && selectedServer.isPremium())
            {
                showMessage("You need to upgrade for connecting to premium servers");
                return;
            }
            // Uses the saved username rather than the text box. A premium server gets the saved
            // password; a free server gets a fixed password string shared by free accounts.
            this.connection.connectToL2TP(selectedServer, this.remember.username, selectedServer.isPremium() ? this.remember.password : "YOUR_FREE_ACCOUNT_PASSWORD");
        }

        private void showLoading()
        {
            this.connectionStatusImage.Visibility = Visibility.Collapsed;
            this.loading.Visibility = Visibility.Visible;
        }

        private void hideLoading()
        {
            this.connectionStatusImage.Visibility = Visibility.Visible;
            this.loading.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Called by SystemTrayHandler, which received this method as its callback in the
        /// constructor.
        /// </summary>
        private void handleTrayEvents(TrayEvent trayEvent)
        {
            switch (trayEvent)
            {
                case TrayEvent.Connect : this.connectToVPN(); break;
                case TrayEvent.Disconnect : this.disconnectFromVPN(); break;
                case TrayEvent.Exit : this.exitApp(); break;
            }
        }

        private void exitApp()
        {
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Raised by DalvoNiaConnection. It touches WPF controls directly, so it works only when
        /// the connection raises it on the UI thread.
        /// </summary>
        private void setConnectionStatus(ConnectionStatus connectionStatus)
        {
            switch (connectionStatus)
            {
                case ConnectionStatus.CONNECTED: this.doConnectedStatus(); break;
                case ConnectionStatus.CONNECTING: this.doConnectingStatus(); break;
                case ConnectionStatus.DISCONNECTED: this.doDisconnectedStatus(); break;
            }
        }

        /// <summary>
        /// Each status handler updates the spinner, status text, connect button, status icon and
        /// tray in the same order.
        /// </summary>
        private void doDisconnectedStatus()
        {
            this.hideLoading();
            this.setConnectionStatusText("Disconnected");
            this.setConnectButton(ConnectionStatus.DISCONNECTED);
            this.setConnectionStatusImage("/Images/disconnected-icon.png");
            this.trayHandler.handleConnectionStatus(ConnectionStatus.DISCONNECTED);
        }

        private void doConnectedStatus()
        {
            this.hideLoading();
            this.setConnectionStatusText("Connected");
            this.setConnectButton(ConnectionStatus.CONNECTED);
            this.setConnectionStatusImage("/Images/connected-icon.png");
            this.trayHandler.handleConnectionStatus(ConnectionStatus.CONNECTED);
        }

        private void doConnectingStatus()
        {
            this.showLoading();
            this.setConnectionStatusText("Connecting");
            this.setConnectButton(ConnectionStatus.CONNECTING);
            this.setConnectionStatusImage("/images/flag/disconnected-icon.png");
            this.trayHandler.handleConnectionStatus(ConnectionStatus.CONNECTING);
        }

        /// <summary>
        /// CONNECTED and CONNECTING both show "Disconnect", matching Button_Click_1, which
        /// disconnects or interrupts in those states. DISCONNECTED and any other value fall to
        /// default. The image path resolves against this window's base URI.
        /// </summary>
        private void setConnectButton(ConnectionStatus status)
        {
            string text;
            string buttonImage;
            Brush foreground;
            switch (status)
            {
                case ConnectionStatus.CONNECTED:
                    text = "Disconnect";
                    buttonImage = "Images/disconnected-button.png";
                     foreground = Brushes.Black;
                    break;
                case ConnectionStatus.CONNECTING:
                    text = "Disconnect";
                    buttonImage = "Images/disconnected-button.png";
                     foreground = Brushes.Black;
                    break;
                default:
                    text = "Connect";
                    buttonImage = "Images/connected-button.png";
                    foreground = Brushes.White;
                    break;
            }
            ImageBrush imgBrush = new ImageBrush(
                new BitmapImage(
                                new Uri(BaseUriHelper.GetBaseUri(this), buttonImage)
                               ));
            this.connectButton.Background = imgBrush;
            this.connectButton.Content = text;
            this.connectButton.Foreground = foreground;
        }

        private void setConnectionStatusImage(string imagePath)
        {
            connectionStatusImage.Source = new BitmapImage(new Uri(imagePath, UriKind.RelativeOrAbsolute));
        }

        private void setConnectionStatusText(string text)
        {
            connectionStatusText.Text = text;
        }

        private void supportLink_Click(object sender, RoutedEventArgs e)
        {
            openMailClient("", "");
        }

        /// <summary>
        /// Opens the support page in the default browser. If that throws, it retries by starting
        /// Internet Explorer with the same address.
        /// </summary>
        private void openMailClient(string subject,string body)
        {
            try
            {
                System.Diagnostics.Process.Start("http://support.provider.example");
            }
            catch (Exception w)
            {
                System.Diagnostics.Process.Start("IExplore.exe", "http://support.provider.example");
            }
        }

        /// <summary>
        /// Saves the check-box states and the selected server id on close. The id is null when
        /// nothing is selected, and setSelectedServer then finds no match on the next start.
        /// </summary>
        private void mainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(this.remember == null)
            {
                this.remember = new Remember();
            }
            this.remember.autoConnect = this.autoConnectCheckBox.IsChecked.Value;
            this.remember.startup = this.startupCheckBox.IsChecked.Value;
            this.remember.selectedServer = this.getSelectedServerID();
            this.serialize(remember);
            
        }

        /// <summary>
        /// With no selection, getSelectedServer returns null, so reading location throws. The catch
        /// returns null instead.
        /// </summary>
        private String getSelectedServerID()
        {
            try
            {
                Server server = this.getSelectedServer();
                return server.location + "-" + server.premium;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        private void signOutButton_Click(object sender, RoutedEventArgs e)
        {
            signOut();
        }

        /// <summary>
        /// Only clears isLogin; the stored username and password stay in the file, but the next
        /// start no longer logs in automatically.
        /// </summary>
        private void signOut()
        {
            if (this.remember == null)
            {
                this.remember = new Remember();
            }
            this.remember.isLogin = false;
            serialize(this.remember);
            navigator.goToLoginPage();
        }

        private void Image_MouseUp_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.trayHandler.sendToTray();
        }

        /// <summary>
        /// Lets the user drag the window by this panel while the left button is held.
        /// </summary>
        private void DockPanel_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        private void signUp_Click(object sender, RoutedEventArgs e)
        {
            startSigningUp();
        }

        private void registeredBefore_Click(object sender, RoutedEventArgs e)
        {
            navigator.goToLoginPage();
        }

        private void createAccount_Click(object sender, RoutedEventArgs e)
        {
            navigator.goToSignUpPage();
        }

        private void forgotPassword_Click(object sender, RoutedEventArgs e)
        {
            navigator.goToForgotPassword();
        }

        private void submit_Click(object sender, RoutedEventArgs e)
        {
            startSubmitting();
        }

        private void startingPagesContainer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        private void backToLogin_Click(object sender, RoutedEventArgs e)
        {
            this.forgotUsername.Text = "";
            navigator.goToLoginPage();
        }

        /// <summary>
        /// Updates the registry first, then saves both check-box states, because the file always
        /// holds the pair together.
        /// </summary>
        private void startupCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.handleStartup(true);
            this.remember.autoConnect = this.autoConnectCheckBox.IsChecked.Value;
            this.remember.startup = this.startupCheckBox.IsChecked.Value;
            this.serialize(this.remember);
        }

        private void startupCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.handleStartup(false);
            this.remember.autoConnect = this.autoConnectCheckBox.IsChecked.Value;
            this.remember.startup = this.startupCheckBox.IsChecked.Value;
            this.serialize(this.remember);
        }

        /// <summary>
        /// Builds the executable path from the base directory and the app domain name, and removes
        /// ".vshost" from it. It then adds or removes a value under the current user's Run key,
        /// which Windows starts at logon. DeleteValue with false does nothing when the value is
        /// absent.
        /// </summary>
        private void handleStartup(Boolean runOnStartup)
        {
            string AppPath = AppDomain.CurrentDomain.BaseDirectory + AppDomain.CurrentDomain.FriendlyName;
            if (AppPath.IndexOf(".vshost") != -1)
            {
                AppPath = AppPath.Replace(".vshost", "");
            }
            string AppName = "VPN in Touch";
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
            {
                if (runOnStartup)
                {
                    rk.SetValue(AppName, AppPath);
                    return;
                }
                rk.DeleteValue(AppName, false);
            }
        }

        /// <summary>
        /// Opens the invite page in the default browser and falls back to Internet Explorer if that
        /// throws.
        /// </summary>
        private void goToInvitePage(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://panel.provider.example/invite");
            }
            catch (Exception w)
            {
                System.Diagnostics.Process.Start("IExplore.exe", "http://panel.provider.example/invite");
            }
        }

        private void goToUpgradePage(object sender, RoutedEventArgs e)
        {
            this.hideAll();
             showUpgrade();
        }

        /// <summary>
        /// Marks every key as handled so later handlers on the route do not act on it.
        /// </summary>
        private void serversListKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Return submits the sign-in form; every other key is ignored. The sign-up and
        /// forgot-password containers below follow the same pattern.
        /// </summary>
        private void signInContainer_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Return)
            {
                return;
            }
            startLoggingIn();
        }

        private void signUpContainer_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Return)
            {
                return;
            }
            startSigningUp();
        }

        private void forgotPasswordContainer_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Return)
            {
                return;
            }
            startSubmitting();
        }

        /// <summary>
        /// Walks the keys "plan0" up to "plan" + (planIndex - 1) and returns the first checked
        /// button's Monthly. It returns null when none is checked.
        /// </summary>
        private Monthly getSelectedPlan()
        {
            for (int i = 0; i < this.planIndex; ++i)
            {
                System.Windows.Controls.RadioButton radioButton = this.controls["plan" + i];
                Monthly monthly = (Monthly)radioButton.Tag;
                if (radioButton.IsChecked == true)
                {
                    return monthly;
                }
            }
            return null;
        }

        /// <summary>
        /// Opens the purchase page in the browser with the username, the plan name and a token. The
        /// token is md5 of the sha512 hex of the saved password plus a salt, always 32 hex
        /// characters. If starting the default browser throws, Internet Explorer opens the same
        /// URL.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            Monthly monthly = this.getSelectedPlan();
            if (monthly == null)
            {
                this.showMessage("Please select a plan");
                return;
            }
            String keyToken = md5(sha512(remember.password));
            try
            {
                System.Diagnostics.Process.Start("http://panel.provider.example/purchase/directbuy/username/" + this.remember.username + "/plan/" + monthly.plan_name + "/token/" + keyToken);
            }
            catch (Exception w)
            {
                System.Diagnostics.Process.Start("IExplore.exe", "http://panel.provider.example/purchase/directbuy/username/" + this.remember.username + "/plan/" + monthly.plan_name + "/token/" + keyToken);
            }

        }

        /// <summary>
        /// Appends a salt to the input and hashes its UTF-8 bytes with SHA-512. BitConverter gives
        /// "AB-CD-..."; removing the dashes and lowercasing yields 128 hex characters for the
        /// 64-byte hash.
        /// </summary>
        public string sha512(string password)
        {

            System.Security.Cryptography.SHA512Managed HashTool = new System.Security.Cryptography.SHA512Managed();

            Byte[] PasswordAsByte = System.Text.Encoding.UTF8.GetBytes(string.Concat(password, "YOUR_TOKEN_SALT"));

            Byte[] hashBytes = HashTool.ComputeHash(PasswordAsByte);

            // Releases the hash object's resources once the bytes are computed.
            HashTool.Clear();

            return System.BitConverter.ToString(hashBytes).Replace("-", "").ToLower();

        }

        /// <summary>
        /// Like the startup handlers, both auto-connect handlers save the two flags together and
        /// expect remember to be non-null.
        /// </summary>
        private void autoConnectCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.remember.autoConnect = this.autoConnectCheckBox.IsChecked.Value;
            this.remember.startup = this.startupCheckBox.IsChecked.Value;
            this.serialize(this.remember);
        }

        private void autoConnectCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.remember.autoConnect = this.autoConnectCheckBox.IsChecked.Value;
            this.remember.startup = this.startupCheckBox.IsChecked.Value;
            this.serialize(this.remember);
        }
    }
}
