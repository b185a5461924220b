/*
 * Shows a rider-assigned notice built from OrderId and ReadyTime and offers a close button. Any
 * change to either property raises PropertyChanged for the computed FullMessage, so a binding to
 * it re-reads the text. Closing is handed to the bound CloseCommand.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PosAgent.UI.Controls;

/// <summary>
/// PopupDeliveryAllocated.xaml에 대한 상호 작용 논리
/// </summary>
public partial class PopupDeliveryAllocated : UserControl, INotifyPropertyChanged
{
	// ✅ OrderId 의존객체
	public static readonly DependencyProperty OrderIdProperty =
		DependencyProperty.Register(nameof(OrderId), typeof(string), typeof(PopupDeliveryAllocated),
			new PropertyMetadata(string.Empty, OnDataChanged));

	// ✅ ReadyTime 의존객체
	public static readonly DependencyProperty ReadyTimeProperty =
		DependencyProperty.Register(nameof(ReadyTime), typeof(string), typeof(PopupDeliveryAllocated),
			new PropertyMetadata(string.Empty, OnDataChanged));

	// ✅ Close 시 실행할 커맨드 의존객체
	public static readonly DependencyProperty CloseCommandProperty =
		DependencyProperty.Register(nameof(CloseCommand), typeof(ICommand), typeof(PopupDeliveryAllocated), new PropertyMetadata(null));

	public PopupDeliveryAllocated()
	{
		InitializeComponent();
	}

	public string OrderId
	{
		get => (string)GetValue(OrderIdProperty);
		set => SetValue(OrderIdProperty, value);
	}

	public string ReadyTime
	{
		get => (string)GetValue(ReadyTimeProperty);
		set => SetValue(ReadyTimeProperty, value);
	}

	public ICommand CloseCommand
	{
		get => (ICommand)GetValue(CloseCommandProperty);
		set => SetValue(CloseCommandProperty, value);
	}

	/// <summary>
	/// Built fresh on every read with no backing field; both parts default to empty strings, so the
	/// sentence is still produced with blanks.
	/// </summary>
	public string FullMessage
	{
		get => $"{OrderId} 주문건의 라이더 배차가 완료되었어요.{Environment.NewLine}{ReadyTime}까지 상품을 준비해 주세요";
	}

	/// <summary>
	/// Shared change callback for both text properties.
	/// </summary>
	private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		if (d is PopupDeliveryAllocated popup)
		{
			popup.OnPropertyChanged(nameof(FullMessage));
		}
	}

	public event PropertyChangedEventHandler PropertyChanged;
	protected void OnPropertyChanged(string propertyName) =>
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

	private void CloseButton_Click(object sender, RoutedEventArgs e)
	{
		// Does nothing when no command is bound or CanExecute returns false.
		if (CloseCommand?.CanExecute(null) == true)
			CloseCommand.Execute(null);
	}
}
