/*
 * Each setter goes through Set, which stores the value and raises PropertyChanged with the
 * property's name only when the value actually differs. Bound controls then refresh without a
 * change bouncing back and forth.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Configuration;

namespace WsVsto.Forms.Components.Model
{
    /// <summary>
    /// The account settings shown by AccountSettingsControl; every change is announced.
    /// </summary>
    public class SettingsVm : INotifyPropertyChanged
    {
        private SolutionType _solutionType;
        private bool _useSso;
        private string _calDavAddress;
        private string _cardDavAddress;
        private string _webDavAddress;
        private string _graphQlAddress;
        private string _email;
        private string _password;

        public event PropertyChangedEventHandler PropertyChanged;

        public SolutionType SolutionType { get => _solutionType; set => Set(ref _solutionType, value); }

        public bool UseSso { get => _useSso; set => Set(ref _useSso, value); }

        public string CalDavAddress { get => _calDavAddress; set => Set(ref _calDavAddress, value); }

        public string CardDavAddress { get => _cardDavAddress; set => Set(ref _cardDavAddress, value); }

        public string WebDavAddress { get => _webDavAddress; set => Set(ref _webDavAddress, value); }

        public string GraphQlAddress { get => _graphQlAddress; set => Set(ref _graphQlAddress, value); }

        public string Email { get => _email; set => Set(ref _email, value); }

        public string Password { get => _password; set => Set(ref _password, value); }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, e.g. "Email" from the Email
        /// setter. Equals compares strings by value and bools and enums after boxing, so assigning
        /// the same value again raises nothing.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
                return;
            field = value;
            // The null-conditional call does nothing when there are no subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
