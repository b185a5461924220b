/*
 * Keeps Frames by name and shows pages in them, resolving the page type from its name at call time
 * and taking the instance from the app's service provider.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using PosAgent.Core.Interfaces;

namespace PosAgent.UI.Services
{
    /// <summary>
    /// 이름으로 등록된 Frame에 "폴더.클래스" 페이지(PosAgent.UI.Views.폴더.클래스)를 표시합니다.
    /// 페이지는 App.ServiceProvider에서 가져오고, hasToReload이면 새 인스턴스를 만듭니다.
    /// </summary>
    public class NavigationService : INavigationService
    {
        public static NavigationService Instance { get; } = new NavigationService();

        private readonly Dictionary<string, Frame> _frames = new();

        public void RegisterFrame(string frameName, Frame frame)
        {
            // Registering an existing name replaces the earlier Frame.
            _frames[frameName] = frame;
        }

        public void Navigate(string frameName, string pageName, bool hasToReload = false)
        {
            // Throws when no type named "PosAgent.UI.Views." plus pageName exists in this
            // assembly; "Login.LoginPage", for example, resolves to
            // PosAgent.UI.Views.Login.LoginPage.
            var pageType = typeof(NavigationService).Assembly.GetType($"PosAgent.UI.Views.{pageName}", true)!;
            var page = hasToReload
                ? ActivatorUtilities.CreateInstance(App.ServiceProvider, pageType)
                : App.ServiceProvider.GetRequiredService(pageType);
            // An unregistered frameName throws KeyNotFoundException.
            _frames[frameName].Navigate(page);
        }
    }
}
