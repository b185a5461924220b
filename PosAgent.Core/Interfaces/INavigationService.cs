namespace PosAgent.Core.Interfaces;

/// <summary>프레임 간 페이지 이동.</summary>
public interface INavigationService
{
    /// <summary>
    /// frameName 프레임에 pageName 페이지를 표시합니다.
    /// </summary>
    void Navigate(string frameName, string pageName, bool hasToReload = false);
}
