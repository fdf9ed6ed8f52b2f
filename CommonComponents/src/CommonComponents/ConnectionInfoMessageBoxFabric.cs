using System.Windows.Forms;

namespace CommonComponents
{
    /// <summary>
    /// Message boxes with the result of a connection check.
    /// </summary>
    public class ConnectionInfoMessageBoxFabric
    {
        private const string Caption = "Проверка соединения";

        public void CreateInfo(string message)
        {
            MessageBox.Show(message, Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public void CreateError(string message)
        {
            MessageBox.Show(message, Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
