/*
 * A WinForms user control for editing account settings: connection type, SSO flag, CalDAV,
 * CardDAV, WebDAV and GraphQL addresses, email and password, each bound to a settings view model.
 * The parameterless constructor fills the connection-type list before the view-model constructor
 * adds bindings, so the bound SelectedValue has items to match. The view model's PropertyChanged
 * events keep the SSO box in step with the connection type. The check button starts four service
 * checks at once, each with its own timeout, and reports which services failed in a message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using AuthManager;
using CommonComponents;
using CommonComponents.Animations;
using GraphQL;
using GraphQL.URL;
using Sync;

namespace WsVsto.Forms.Components
{
    public class AccountSettingsControl : UserControl
    {
        /// <summary>
        /// Null until InitToolTip runs.
        /// </summary>
        private PasswordToolTip _passwordToolTip;

        private System.ComponentModel.IContainer components;
        private Panel accountPanel;
        private CheckBox chbUseSso;
        private TextBox tbAccountPassword;
        private TextBox tbEmailAddress;
        private TextBox tbCardDavAddress;
        private Label label5;
        private Label label4;
        private Label label3;
        private Label label2;
        private ComboBox cbTypeConnection;
        private Button checkConnection;
        private TextBox tbCalDavAddress;
        private Label label1;
        private TextBox tbGraphQLAddress;
        private Label label6;
        private TextBox tbWebDavAddress;
        private Label label7;
        private Panel panelToolTip;

        /// <summary>
        /// Static, so one list is used by every instance. Each entry pairs an enum value with its
        /// display text, which the constructor maps through DisplayMember "Value" and ValueMember
        /// "Key".
        /// </summary>
        private static readonly BindingSource
            SolutionTypesBindingSource = new BindingSource
            {
                new KeyValuePair<Configuration.SolutionType, string>(
                    Configuration.SolutionType.OnPrem,
                    "On-Prem"),
                new KeyValuePair<Configuration.SolutionType, string>(
                    Configuration.SolutionType.Saas,
                    "Saas")
            };

        /// <summary>
        /// Only the view-model constructor sets this. RefreshSsoCheckBoxState and TestConnection
        /// read it, so they need a view model to be set.
        /// </summary>
        public Model.SettingsVm ViewModel { get; set; }
        public AccountSettingsControl()
        {
            InitializeComponent();
            
            cbTypeConnection.DisplayMember = "Value";
            cbTypeConnection.ValueMember = "Key";
            cbTypeConnection.DataSource = SolutionTypesBindingSource;
        }

        public void InitToolTip(Form parentForm)
        {
            // The tooltip is attached to the small panel placed beside the password box, and the
            // parent form is passed along with it.
            _passwordToolTip = new PasswordToolTip(panelToolTip, parentForm, "Пароль учетной записи или пароль приложения для авторизации компонента календарей (CalDAV).");
        }
        public void Reset()
        {
            // InitToolTip must have run first, or the tooltip field is still null.
            _passwordToolTip.Hide();
        }

        public AccountSettingsControl(Model.SettingsVm vm)
            : this()
        {
            ViewModel = vm;

            // OnPropertyChanged writes the new value to the view model as soon as the selection or
            // check state changes, rather than when the control is validated. That write is what
            // lets Vm_PropertyChanged react at once.
            cbTypeConnection.Bind(c => c.SelectedValue, vm, x => x.SolutionType, DataSourceUpdateMode.OnPropertyChanged);
            chbUseSso.Bind(c => c.Checked, vm, x => x.UseSso, DataSourceUpdateMode.OnPropertyChanged);
            // These text bindings pass no update mode, so they use Bind's default.
            tbCalDavAddress.Bind(c => c.Text, vm, x => x.CalDavAddress);
            tbCardDavAddress.Bind(c => c.Text, vm, x => x.CardDavAddress);
            tbWebDavAddress.Bind(c => c.Text, vm, x => x.WebDavAddress);
            tbGraphQLAddress.Bind(c => c.Text, vm, x => x.GraphQlAddress);
            tbEmailAddress.Bind(c => c.Text, vm, x => x.Email);
            tbAccountPassword.Bind(c => c.Text, vm, x => x.Password);

            // Applies the SSO rule to the initial values before later changes are tracked.
            RefreshSsoCheckBoxState();
            vm.PropertyChanged += Vm_PropertyChanged;

        }

        private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes to any other property are ignored.
            if (e.PropertyName == nameof(Model.SettingsVm.UseSso) || e.PropertyName == nameof(Model.SettingsVm.SolutionType))
            {
                RefreshSsoCheckBoxState();
            }
        }

        private void RefreshSsoCheckBoxState()
        {
            // Saas forces SSO off and locks the box. Switching back to on-prem re-enables it but
            // leaves it unchecked.
            if (ViewModel.SolutionType == Configuration.SolutionType.Saas)
            {
                // This write goes through the OnPropertyChanged binding on Checked, so UseSso in
                // the view model is cleared too.
                chbUseSso.Checked = false;
                chbUseSso.Enabled = false;
            }
            else
            {
                chbUseSso.Enabled = true;
            }
        }

        /// <summary>
        /// timeOut is in seconds.
        /// </summary>
        private async Task<bool> CheckWebDavService(string address, string passwordOrToken, bool useBasicAuth = false, float timeOut = 2.0f)
        {
            // The view model's email is sent with every check, whatever address is being tested.
            var asyncCheckTask = SyncModule.CheckConnection(ViewModel.Email, address, passwordOrToken, useBasicAuth);
            
            // A timed-out check counts as a failure. The check task is not cancelled and keeps
            // running; its result is discarded.
            if (await Task.WhenAny(asyncCheckTask, Task.Delay(TimeSpan.FromSeconds(timeOut))) != asyncCheckTask)
            {
                return false;
            }

            // If the check faulted, awaiting it rethrows the exception to the caller.
            return await asyncCheckTask;
        }

        private async Task<bool> CheckGraphQLConnection(IAuthServiceVM authService, float timeOut = 2.0f)
        {
            // The address is read from the text box's current text rather than from the view
            // model. Example: with the default timeOut of 2.0f, TimeSpan.FromSeconds gives a
            // two-second limit.
            var asyncCheckTask = new GraphQLService(authService, new StaticAddressProvider(tbGraphQLAddress.Text)).CheckConnection();

            if (await Task.WhenAny(asyncCheckTask, Task.Delay(TimeSpan.FromSeconds(timeOut))) != asyncCheckTask)
            {
                return false;
            }

            // Only the IsConnected flag of the result is used.
            return (await asyncCheckTask).IsConnected;
        }

        private async Task TestConnection(float timeOut = 2.0f)
        {
            // The animator drives the check button's loading animation, and the finally block
            // stops it.
            var animator = new ButtonLoadAnimator(checkConnection);

            try
            {
                // Disabling the button stops a second run from starting while one is in progress.
                // The finally block always re-enables it.
                checkConnection.Enabled = false;
                animator.StartAnimation();
                var messageBox = new ConnectionInfoMessageBoxFabric();
                var authService = new AuthServiceVM();
                // The token is fetched before any check starts, so a failure here skips every
                // check.
                var accessToken = await authService.GetAccessToken();
                var checkCalDavUrl = $"{ViewModel.CalDavAddress}/.well-known/caldav";
                // Only on-prem gets the well-known CardDAV suffix; a Saas address is checked
                // exactly as entered.
                var checkCardDavUrl = ViewModel.SolutionType == Configuration.SolutionType.Saas ? ViewModel.CardDavAddress : $"{ViewModel.CardDavAddress}/.well-known/carddav";
                // All four checks start here, as the dictionary is built, so they run at the same
                // time. A non-empty password means basic auth with that password for CalDAV and
                // CardDAV; otherwise the access token is sent. WebDAV and GraphQL always use the
                // token.
                var tasks = new Dictionary<string, Task<bool>>
                {
                    {
                        "CalDAV", !string.IsNullOrEmpty(ViewModel.Password)
                            ? CheckWebDavService(checkCalDavUrl, ViewModel.Password, true, timeOut)
                            : CheckWebDavService(checkCalDavUrl, accessToken, false, timeOut)
                    }, {
                        "CardDAV", !string.IsNullOrEmpty(ViewModel.Password)
                            ? CheckWebDavService(checkCardDavUrl, ViewModel.Password, true, timeOut)
                            : CheckWebDavService(checkCardDavUrl, accessToken, false, timeOut)
                    }, {
                        "WebDAV", CheckWebDavService(ViewModel.WebDavAddress, accessToken, false, timeOut)
                    }, {
                        "GraphQL", CheckGraphQLConnection(authService, timeOut)
                    }
                };
                // Each check returns false once its timeout passes, so this waits about timeOut
                // seconds at most, unless a check throws. An exception from any check is rethrown
                // here and ends up in the catch below.
                await Task.WhenAll(tasks.Select(a => a.Value));

                // Reading Result cannot block, because every task finished in WhenAll above. The
                // query is lazy and is evaluated again for the error text.
                var wrongConnections = tasks.Where(a => a.Value.Result == false);
                // The first evaluation of the lazy query.
                if (wrongConnections.Count() == 0)
                {
                    messageBox.CreateInfo(
                        "Проверка сервисов CalDAV, CardDAV, WebDAV, GraphQL прошла успешно");
                    
                    return;
                }

                // Example: if CalDAV and GraphQL fail, the keys are joined with ", " and both
                // service names appear in the message.
                messageBox.CreateError(
                    $"Не удалось установить соединение с {string.Join(", ", wrongConnections.Select(a => a.Key))}");
                }
            catch (Exception exception)
            {
                // An exception from the token request or from any check is shown here with its
                // message text.
                MessageBox.Show(exception.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Also runs after the early return on success, so the button is re-enabled on
                // every path.
                animator.StopAnimation();
                checkConnection.Enabled = true;
            }
        }

        /// <summary>
        /// Errors are handled inside TestConnection, which keeps this async void handler from
        /// throwing.
        /// </summary>
        private async void CheckConnectionClick(object sender, EventArgs e)
        {
            // Called with TestConnection's default timeout of two seconds per check.
            await TestConnection();
        }

        /// <summary>
        /// Disposes the designer's component container when disposing is true, then the base
        /// control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout, tab order and label texts. It also masks the password box and wires
        /// the check button's Click event to CheckConnectionClick. The constructor sets the combo's
        /// data source only after this method has created the combo.
        /// </summary>
        private void InitializeComponent()
        {
            this.accountPanel = new Panel();
            this.panelToolTip = new Panel();
            this.tbWebDavAddress = new TextBox();
            this.label7 = new Label();
            this.tbGraphQLAddress = new TextBox();
            this.label6 = new Label();
            this.tbCardDavAddress = new TextBox();
            this.tbCalDavAddress = new TextBox();
            this.chbUseSso = new CheckBox();
            this.tbAccountPassword = new TextBox();
            this.tbEmailAddress = new TextBox();
            this.label5 = new Label();
            this.label4 = new Label();
            this.label3 = new Label();
            this.label2 = new Label();
            this.cbTypeConnection = new ComboBox();
            this.checkConnection = new Button();
            this.label1 = new Label();
            this.accountPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // accountPanel
            // 
            this.accountPanel.Controls.Add(this.panelToolTip);
            this.accountPanel.Controls.Add(this.tbWebDavAddress);
            this.accountPanel.Controls.Add(this.label7);
            this.accountPanel.Controls.Add(this.tbGraphQLAddress);
            this.accountPanel.Controls.Add(this.label6);
            this.accountPanel.Controls.Add(this.tbCardDavAddress);
            this.accountPanel.Controls.Add(this.tbCalDavAddress);
            this.accountPanel.Controls.Add(this.chbUseSso);
            this.accountPanel.Controls.Add(this.tbAccountPassword);
            this.accountPanel.Controls.Add(this.tbEmailAddress);
            this.accountPanel.Controls.Add(this.label5);
            this.accountPanel.Controls.Add(this.label4);
            this.accountPanel.Controls.Add(this.label3);
            this.accountPanel.Controls.Add(this.label2);
            this.accountPanel.Controls.Add(this.cbTypeConnection);
            this.accountPanel.Controls.Add(this.checkConnection);
            this.accountPanel.Controls.Add(this.label1);
            this.accountPanel.Dock = DockStyle.Fill;
            this.accountPanel.Location = new Point(8, 7);
            this.accountPanel.Margin = new Padding(3, 2, 3, 2);
            this.accountPanel.Name = "accountPanel";
            this.accountPanel.Size = new Size(516, 435);
            this.accountPanel.TabIndex = 13;
            // 
            // panelToolTip
            // 
            this.panelToolTip.Location = new Point(52, 331);
            this.panelToolTip.Name = "panelToolTip";
            this.panelToolTip.Size = new Size(19, 23);
            this.panelToolTip.TabIndex = 14;
            // 
            // tbWebDavAddress
            // 
            this.tbWebDavAddress.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbWebDavAddress.Location = new Point(7, 192);
            this.tbWebDavAddress.Margin = new Padding(3, 2, 3, 2);
            this.tbWebDavAddress.Name = "tbWebDavAddress";
            this.tbWebDavAddress.Size = new Size(505, 22);
            this.tbWebDavAddress.TabIndex = 15;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(3, 174);
            this.label7.Name = "label7";
            this.label7.Size = new Size(277, 16);
            this.label7.TabIndex = 14;
            this.label7.Text = "URL адрес WebDAV сервера GALDELIX WorkSpace:";
            // 
            // tbGraphQLAddress
            // 
            this.tbGraphQLAddress.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbGraphQLAddress.Location = new Point(7, 249);
            this.tbGraphQLAddress.Margin = new Padding(3, 2, 3, 2);
            this.tbGraphQLAddress.Name = "tbGraphQLAddress";
            this.tbGraphQLAddress.Size = new Size(505, 22);
            this.tbGraphQLAddress.TabIndex = 13;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(3, 230);
            this.label6.Name = "label6";
            this.label6.Size = new Size(274, 16);
            this.label6.TabIndex = 12;
            this.label6.Text = "URL адрес GraphQL сервера GALDELIX WorkSpace:";
            // 
            // tbCardDavAddress
            // 
            this.tbCardDavAddress.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbCardDavAddress.Location = new Point(7, 135);
            this.tbCardDavAddress.Margin = new Padding(3, 2, 3, 2);
            this.tbCardDavAddress.Name = "tbCardDavAddress";
            this.tbCardDavAddress.Size = new Size(505, 22);
            this.tbCardDavAddress.TabIndex = 6;
            // 
            // tbCalDavAddress
            // 
            this.tbCalDavAddress.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbCalDavAddress.Location = new Point(7, 78);
            this.tbCalDavAddress.Margin = new Padding(3, 2, 3, 2);
            this.tbCalDavAddress.Name = "tbCalDavAddress";
            this.tbCalDavAddress.Size = new Size(505, 22);
            this.tbCalDavAddress.TabIndex = 4;
            // 
            // chbUseSso
            // 
            this.chbUseSso.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.chbUseSso.AutoSize = true;
            this.chbUseSso.Location = new Point(368, 5);
            this.chbUseSso.Margin = new Padding(3, 2, 3, 2);
            this.chbUseSso.Name = "chbUseSso";
            this.chbUseSso.Size = new Size(146, 20);
            this.chbUseSso.TabIndex = 2;
            this.chbUseSso.Text = "SSO авторизация";
            this.chbUseSso.UseVisualStyleBackColor = true;
            // 
            // tbAccountPassword
            // 
            this.tbAccountPassword.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.tbAccountPassword.Location = new Point(231, 336);
            this.tbAccountPassword.Margin = new Padding(3, 2, 3, 2);
            this.tbAccountPassword.Name = "tbAccountPassword";
            this.tbAccountPassword.Size = new Size(281, 22);
            this.tbAccountPassword.TabIndex = 10;
            this.tbAccountPassword.UseSystemPasswordChar = true;
            // 
            // tbEmailAddress
            // 
            this.tbEmailAddress.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.tbEmailAddress.Location = new Point(231, 306);
            this.tbEmailAddress.Margin = new Padding(3, 2, 3, 2);
            this.tbEmailAddress.Name = "tbEmailAddress";
            this.tbEmailAddress.Size = new Size(281, 22);
            this.tbEmailAddress.TabIndex = 8;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(3, 339);
            this.label5.Name = "label5";
            this.label5.Size = new Size(80, 16);
            this.label5.TabIndex = 9;
            this.label5.Text = "Пароль       :";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(3, 310);
            this.label4.Name = "label4";
            this.label4.Size = new Size(86, 16);
            this.label4.TabIndex = 7;
            this.label4.Text = "Email адрес:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(3, 116);
            this.label3.Name = "label3";
            this.label3.Size = new Size(277, 16);
            this.label3.TabIndex = 5;
            this.label3.Text = "URL адрес CardDAV сервера GALDELIX WorkSpace:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(3, 58);
            this.label2.Name = "label2";
            this.label2.Size = new Size(268, 16);
            this.label2.TabIndex = 3;
            this.label2.Text = "URL адрес CalDAV сервера GALDELIX WorkSpace:";
            // 
            // cbTypeConnection
            // 
            this.cbTypeConnection.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbTypeConnection.FormattingEnabled = true;
            this.cbTypeConnection.Location = new Point(127, 2);
            this.cbTypeConnection.Margin = new Padding(3, 2, 3, 2);
            this.cbTypeConnection.Name = "cbTypeConnection";
            this.cbTypeConnection.Size = new Size(121, 24);
            this.cbTypeConnection.TabIndex = 1;
            // 
            // checkConnection
            // 
            this.checkConnection.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.checkConnection.Location = new Point(376, 365);
            this.checkConnection.Margin = new Padding(3, 2, 3, 2);
            this.checkConnection.Name = "checkConnection";
            this.checkConnection.Size = new Size(137, 28);
            this.checkConnection.TabIndex = 11;
            this.checkConnection.Text = "Проверить адрес";
            this.checkConnection.UseVisualStyleBackColor = true;
            this.checkConnection.Click += new EventHandler(this.CheckConnectionClick);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(3, 6);
            this.label1.Name = "label1";
            this.label1.Size = new Size(116, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "Тип соединения:";
            // 
            // AccountSettingsControl
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.accountPanel);
            this.Margin = new Padding(4);
            this.Name = "AccountSettingsControl";
            this.Padding = new Padding(8, 7, 8, 7);
            this.Size = new Size(532, 449);
            this.accountPanel.ResumeLayout(false);
            this.accountPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
