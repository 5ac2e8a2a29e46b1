using System;
using System.Windows.Forms;
using RelojChecador.DataAccess.Entities;
using RelojChecador.DataAccess.IRepository;
using RelojChecador.DataAccess.Repository;

namespace RelojChecador.Sync.App.Views
{
    /// <summary>
    /// Dialog that links an account: the email and the cliente id are saved as the
    /// _CurrentAccountInfo row of the local database. The caller reloads the account when it
    /// closes.
    /// </summary>
    public class AsociarCuentaView : Form
    {
        private _ICurrentAccountInfoRepository _repository = new _CurrentAccountInfoRepository();
        private TextBox txtEmail;
        private TextBox txtClienteId;
        private Button aceptarButton;

        public AsociarCuentaView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Refuses an empty email or an id that is not a Guid; otherwise saves and closes.
        /// Returns the saved row's id, or 0 when nothing was saved.
        /// </summary>
        public int Asociar(string email, string clienteId)
        {
            Guid id;
            if (string.IsNullOrWhiteSpace(email) || !Guid.TryParse(clienteId, out id))
            {
                MessageBox.Show("Escriba el correo y un id de cliente válido.", "Asociar Cuenta", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return 0;
            }
            var cuenta = new _CurrentAccountInfo()
            {
                Email = email.Trim(),
                ClienteId = id,
                RegistrationDate = DateTime.Now,
                LocalConnectionString = Properties.Settings.Default.ConnectionString
            };
            // Run off the UI thread: waiting here for a continuation posted to it would block.
            var result = System.Threading.Tasks.Task.Run(() => _repository.SaveAsync(cuenta)).Result;
            if (result == 0)
            {
                MessageBox.Show("No fue posible asociar la cuenta.", "Asociar Cuenta", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 0;
            }
            this.Close();
            return result;
        }

        private void aceptarButton_Click(object sender, EventArgs e)
        {
            Asociar(txtEmail.Text, txtClienteId.Text);
        }

        private void InitializeComponent()
        {
            var label1 = new Label() { Text = "Correo:", Location = new System.Drawing.Point(12, 15), AutoSize = true };
            var label2 = new Label() { Text = "Id de cliente:", Location = new System.Drawing.Point(12, 45), AutoSize = true };
            this.txtEmail = new TextBox() { Name = "txtEmail", Location = new System.Drawing.Point(100, 12), Size = new System.Drawing.Size(260, 20) };
            this.txtClienteId = new TextBox() { Name = "txtClienteId", Location = new System.Drawing.Point(100, 42), Size = new System.Drawing.Size(260, 20) };
            this.aceptarButton = new Button() { Name = "aceptarButton", Text = "Aceptar", Location = new System.Drawing.Point(285, 75), Size = new System.Drawing.Size(75, 23) };
            this.aceptarButton.Click += new EventHandler(this.aceptarButton_Click);
            this.ClientSize = new System.Drawing.Size(375, 110);
            this.Controls.AddRange(new Control[] { label1, label2, this.txtEmail, this.txtClienteId, this.aceptarButton });
            this.AcceptButton = this.aceptarButton;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AsociarCuentaView";
            this.Text = "Asociar Cuenta";
        }
    }
}
