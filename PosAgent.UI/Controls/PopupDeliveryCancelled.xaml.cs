/*
 * Shows a rider-assignment-failed notice for OrderId, with close and check-order buttons. Changes
 * to OrderId or DeliveryCancelledReason both raise PropertyChanged for the computed FullMessage,
 * so a bound text control refreshes. Each button forwards to its own bound command and runs it
 * only if CanExecute allows it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PosAgent.UI.Controls;

/// <summary>
/// PopupDeliveryCancelled.xaml에 대한 상호 작용 논리
/// </summary>
public partial class PopupDeliveryCancelled : UserControl, INotifyPropertyChanged
{
	// ✅ OrderId 의존객체
	public static readonly DependencyProperty OrderIdProperty =
		DependencyProperty.Register(nameof(OrderId), typeof(string), typeof(PopupDeliveryCancelled),
			new PropertyMetadata(string.Empty, OnDataChanged));

	// ✅ DeliveryCancelledReason 의존객체
	public static readonly DependencyProperty DeliveryCancelledReasonProperty =
		DependencyProperty.Register(nameof(DeliveryCancelledReason), typeof(string), typeof(PopupDeliveryCancelled),
			new PropertyMetadata(string.Empty, OnDataChanged));

	// ✅ Close 시 실행할 커맨드 의존객체
	public static readonly DependencyProperty CloseCommandProperty =
		DependencyProperty.Register(nameof(CloseCommand), typeof(ICommand), typeof(PopupDeliveryCancelled), new PropertyMetadata(null));

	// ✅ CheckOrder 시 실행할 커맨드 의존객체
	public static readonly DependencyProperty CheckOrderCommandProperty =
		DependencyProperty.Register(nameof(CheckOrderCommand), typeof(ICommand), typeof(PopupDeliveryCancelled), new PropertyMetadata(null));

	// ✅ CheckOrder Command Parameter 의존객체
 	public static readonly DependencyProperty CheckOrderCommandParameterProperty =
        DependencyProperty.Register(nameof(CheckOrderCommandParameter), typeof(string), typeof(PopupDeliveryCancelled), new PropertyMetadata(null));

	public PopupDeliveryCancelled()
	{
		InitializeComponent();
	}

	public string OrderId
	{
		get => (string)GetValue(OrderIdProperty);
		set => SetValue(OrderIdProperty, value);
	}

	public string DeliveryCancelledReason
	{
		get => (string)GetValue(DeliveryCancelledReasonProperty);
		set => SetValue(DeliveryCancelledReasonProperty, value);
	}

	public ICommand CloseCommand
	{
		get => (ICommand)GetValue(CloseCommandProperty);
		set => SetValue(CloseCommandProperty, value);
	}

	public ICommand CheckOrderCommand
	{
		get => (ICommand)GetValue(CheckOrderCommandProperty);
		set => SetValue(CheckOrderCommandProperty, value);
	}

    public object CheckOrderCommandParameter
    {
        get => GetValue(CheckOrderCommandParameterProperty);
        set => SetValue(CheckOrderCommandParameterProperty, value);
    }

    /// <summary>
    /// Recomputed on each read; only OrderId appears in the text, with a line break before the
    /// second sentence.
    /// </summary>
    public string FullMessage
	{
		get => $"{OrderId} 주문건의 라이더 배차가 실패했어요.{Environment.NewLine}주문건을 다시 확인해 주세요.";
	}

	/// <summary>
	/// Registered as the change callback of both OrderId and DeliveryCancelledReason.
	/// </summary>
	private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		if (d is PopupDeliveryCancelled popup)
		{
			popup.OnPropertyChanged(nameof(FullMessage));
		}
	}

	public event PropertyChangedEventHandler PropertyChanged;
	protected void OnPropertyChanged(string propertyName) =>
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

	private void CloseButton_Click(object sender, RoutedEventArgs e)
	{
		// A null command or a false CanExecute leaves the click without effect.
		if (CloseCommand?.CanExecute(null) == true)
			CloseCommand.Execute(null);
	}

	private void CheckOrderButton_Click(object sender, RoutedEventArgs e)
	{
		// Passes OrderId as the command parameter to both CanExecute and Execute, so the handler
		// learns which order to open; the CheckOrderCommandParameter property is not read here.
		if (CheckOrderCommand?.CanExecute(OrderId) == true)
			CheckOrderCommand.Execute(OrderId);
	}
}
