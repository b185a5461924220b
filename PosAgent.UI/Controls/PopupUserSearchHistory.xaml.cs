/*
 * Popup listing previously searched users. On load it reads a JSON array from a value under the
 * current user's registry key, deserializes it into ViewSearchedUser items and fills
 * SearchedUserList for the view to bind. Cancelling is exposed as a bindable command property.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;

using Microsoft.Win32;
using Newtonsoft.Json;
using PosAgent.Core.Utils;
using PosAgent.Models.View;

namespace PosAgent.UI.Controls
{
    /// <summary>
    /// PopupUserSearchHistory.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PopupUserSearchHistory : UserControl
    {
        /// <summary>
        /// Getter-only, so bindings keep the same instance; loads replace its contents in place.
        /// </summary>
        public ObservableCollection<ViewSearchedUser> SearchedUserList { get; } = new();


        public PopupUserSearchHistory()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every Loaded event reloads from the registry, so reopening the popup picks up a newer
        /// saved list.
        /// </summary>
        public void PopupUserSearchHistory_Loaded(object sender, RoutedEventArgs e) => LoadFromRegistry();

        // 사용자 검색 취소
        public static readonly DependencyProperty CancelPopupUserSearchHistoryCommandProperty =
            DependencyProperty.Register("CancelPopupUserSearchHistoryCommand", typeof(ICommand), typeof(PopupUserSearchHistory), new PropertyMetadata(null));

        public ICommand CancelPopupUserSearchHistoryCommand
        {
            get => (ICommand)GetValue(CancelPopupUserSearchHistoryCommandProperty);
            set => SetValue(CancelPopupUserSearchHistoryCommandProperty, value);
        }

        private void LoadFromRegistry()
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Norvovex\PosAgent");
                var json = key?.GetValue("searched_user_list_json") as string;

                // A missing key, a missing value or a blank string leaves the current list
                // unchanged.
                if (string.IsNullOrWhiteSpace(json)) return;

                var list = JsonConvert.DeserializeObject<ViewSearchedUser[]>(json);

                // A JSON null deserializes to null and also leaves the list unchanged; otherwise
                // the list is cleared first so entries are not duplicated across loads.
                if (list != null)
                {
                    SearchedUserList.Clear();
                    foreach (var user in list)
                        SearchedUserList.Add(user);
                }
            }
            catch (Exception ex)
            {
                // Errors such as malformed JSON are logged and swallowed, leaving the earlier
                // contents in place.
                Logger.WriteLog("Registry load failed: " + ex.Message, nameof(LoadFromRegistry));
            }
        }


    }
}
