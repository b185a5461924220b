using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PosAgent.UI.Converters;

/// <summary>
/// 리소스 키 문자열 (예: LeftMenuViewModel.IconResourceKey)을 App.xaml의 리소스로 바꿉니다. 없는 키는 null.
/// </summary>
public class ResourceKeyConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture) => Application.Current.TryFindResource(value);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
