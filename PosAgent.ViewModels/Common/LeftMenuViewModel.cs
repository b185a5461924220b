/*
 * Menu entry data: title, icon resource key and page name, each defaulting to empty.
 */
using PosAgent.Core;

namespace PosAgent.ViewModels.Common
{
    public class LeftMenuViewModel : BaseViewModel
    {
        public string Title { get; set; } = string.Empty;
        public string IconResourceKey { get; set; } = string.Empty;
        public string PageName { get; set; } = string.Empty;
    }
}
