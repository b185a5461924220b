/*
 * Top bar of the order screen. The icon and command of its more-button are dependency properties
 * that a host can set or bind, and a bell icon is shown on request.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PosAgent.UI.Views.Common;

/// <summary>
/// 주문 화면 상단: 더보기(메뉴/뒤로가기) 버튼과 신규 주문 벨 아이콘
/// </summary>
public partial class HeaderControl : UserControl
{
    /// <summary>
    /// Both properties are registered on HeaderControl with a null default, so the icon and command
    /// stay unset until the host assigns or binds them.
    /// </summary>
    public static readonly DependencyProperty MoreButtonIconProperty =
        DependencyProperty.Register(nameof(MoreButtonIcon), typeof(ImageSource), typeof(HeaderControl), new PropertyMetadata(null));

    public ImageSource MoreButtonIcon
    {
        get => (ImageSource)GetValue(MoreButtonIconProperty);
        set => SetValue(MoreButtonIconProperty, value);
    }

    public static readonly DependencyProperty MoreCommandProperty =
        DependencyProperty.Register(nameof(MoreCommand), typeof(ICommand), typeof(HeaderControl), new PropertyMetadata(null));

    public ICommand MoreCommand
    {
        get => (ICommand)GetValue(MoreCommandProperty);
        set => SetValue(MoreCommandProperty, value);
    }

    public HeaderControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// 신규 주문 시 벨 아이콘 표시
    /// </summary>
    public void HasNewOrder()
    {
        // Only sets the bell to Visible; calling it again while the bell is shown changes nothing.
        NewOrderBell.Visibility = Visibility.Visible;
    }
}
