using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace LANVIRIA.ViewModels
{
    public class LoginViewModel
    {
        /// <summary>Opens the URL given as the command's parameter.</summary>
        public ICommand TapCommand { get; } = new Command<string>(url => Device.OpenUri(new Uri(url)));
    }
}
