/*
 * Holds a navigation service supplied at construction and, when asked, has it show the login page
 * in the main frame.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using PosAgent.Core;
using PosAgent.Core.Interfaces;

namespace PosAgent.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;

        /// <summary>
        /// The service is stored without a null check, so a null argument fails only when
        /// NavigateToLogin runs.
        /// </summary>
        public MainViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public void NavigateToLogin()
        {
            _navigationService.Navigate("MainFrame", "Login.LoginPage", false);
        }
    }
}
