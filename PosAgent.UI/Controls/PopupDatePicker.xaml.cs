/*
 * Draws a month calendar grid of day buttons and records the day the user picks. GenerateCalendar
 * rebuilds the grid from the shared _currentMonth and _selectedDate fields. It runs on load, on
 * each month step and after each pick. Only past or current days of the shown month can be
 * clicked. After each rebuild, UpdateMonthButtonVisualState limits browsing to the range between
 * twelve months back and the current month.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace PosAgent.UI.Controls;

public partial class PopupDatePicker : UserControl
{
    public static readonly DependencyProperty SelectedDateProperty =
        DependencyProperty.Register("SelectedDate", typeof(DateTime?), typeof(PopupDatePicker), new PropertyMetadata(null));

    public static readonly DependencyProperty SubmitPopupCommandProperty =
        DependencyProperty.Register("SubmitPopupCommand", typeof(ICommand), typeof(PopupDatePicker), new PropertyMetadata(null));

    public static readonly DependencyProperty ClosePopupCommandProperty =
        DependencyProperty.Register("ClosePopupCommand", typeof(ICommand), typeof(PopupDatePicker), new PropertyMetadata(null));

    /// <summary>
    /// Month being shown; only its Year and Month are read when the grid is built, so the day part
    /// does not matter.
    /// </summary>
    private DateTime _currentMonth;
    /// <summary>
    /// Day picked inside this control; the calendar reads this field, not the SelectedDate
    /// property, when deciding which cell to highlight.
    /// </summary>
    private DateTime? _selectedDate;

    public PopupDatePicker()
    {
        InitializeComponent();
        Loaded += PopupDatePicker_Loaded;
    }

    private void PopupDatePicker_Loaded(object sender, RoutedEventArgs e)
    {
        // ✅ 기준 날짜는 선택된 날짜, 없으면 Today
        _currentMonth = _selectedDate?.Date ?? DateTime.Today;
        GenerateCalendar();
    }

    public DateTime? SelectedDate
    {
        get => (DateTime?)GetValue(SelectedDateProperty);
        set => SetValue(SelectedDateProperty, value);
    }

    public ICommand SubmitPopupCommand
    {
        get => (ICommand)GetValue(SubmitPopupCommandProperty);
        set => SetValue(SubmitPopupCommandProperty, value);
    }

    public ICommand ClosePopupCommand
    {
        get => (ICommand)GetValue(ClosePopupCommandProperty);
        set => SetValue(ClosePopupCommandProperty, value);
    }

    // 이전 달
    private void OnPrevMonth(object sender, RoutedEventArgs e)
    {
        _currentMonth = _currentMonth.AddMonths(-1);
        GenerateCalendar();
    }

    // 다음 달
    private void OnNextMonth(object sender, RoutedEventArgs e)
    {
        _currentMonth = _currentMonth.AddMonths(1);
        GenerateCalendar();
    }

    // 날짜 클릭
    private void DateButton_Click(object sender, RoutedEventArgs e)
    {
        // Tag carries the DateTime that GenerateCalendar stored on the cell, so the button text
        // never has to be parsed back.
        if (sender is Button btn && btn.Tag is DateTime date)
        {
            _selectedDate = date;
            // The field drives the highlight, and the dependency property exposes the pick to
            // bindings; both must be set.
            SelectedDate = date;
            // A rebuild is needed to move the circle highlight and refresh the date text and
            // submit button.
            GenerateCalendar();
        }
    }

    // 달력 생성
    private void GenerateCalendar()
    {
        // Guards calls made before the named grid is available.
        if (CalendarGrid == null) return;

        // Header 이후 Child 제거 (7일 부터 제거)
        CalendarGrid.Children.RemoveRange(7, CalendarGrid.Children.Count - 7);

        var firstDayOfMonth = new DateTime(_currentMonth.Year, _currentMonth.Month, 1);
        int daysInMonth = DateTime.DaysInMonth(_currentMonth.Year, _currentMonth.Month);
        // Example: a month whose 1st is a Wednesday gives offset 3, so the grid starts 3 days
        // earlier, on the preceding Sunday.
        int firstDayOffset = (int)firstDayOfMonth.DayOfWeek; // Sunday = 0, Monday = 1, ...

        // 달력 시작 날짜 (그 달의 첫 주 일요일)
        var startDate = firstDayOfMonth.AddDays(-firstDayOffset);

        // 42칸 버튼 생성 (7열 × 6행)
        for (int i = 0; i < 42; i++)
        {
            var date = startDate.AddDays(i);
            bool isCurrentMonth = date.Month == _currentMonth.Month;

            var button = new Button
            {
                Content = date.Day.ToString(),
                Tag = date,
                Background = Brushes.Transparent,
                Foreground = (Brush)FindResource("GR800Brush"),
                FontFamily = (FontFamily)FindResource("PretendardSemiBold"),
                Width = 44,
                Height = 44,
                FontSize = 16,
                BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand
            };

            // Cell dates are at midnight, so today itself is not in the future and stays
            // clickable; this check runs before the other-month check.
            if (date > DateTime.Today)
            {
                // ❌ 오늘 이후 날짜: 비활성화 + GR300 색상
                button.Foreground = (Brush)FindResource("GR300Brush");
                button.IsHitTestVisible = false; // 클릭 불가
            }
            else if (!isCurrentMonth)
            {
                // ❌ 현재 달과 다른 달: 비활성화 + GR300
                button.Foreground = (Brush)FindResource("GR300Brush");
                button.IsHitTestVisible = false;
            }
            else
            {
                // ✅ 현재 달 & 오늘 이전
                if (_selectedDate.HasValue && _selectedDate.Value.Date == date)
                {
                    // 선택 날짜만 원형 배경 + 글자색 변경
                    button.Template = CreateCircleButtonTemplate();
                    button.Width = 44;
                    button.Height = 44;
                    button.Background = (Brush)FindResource("GR800Brush");
                    button.Foreground = (Brush)FindResource("WhiteBrush");
                    button.FontFamily = (FontFamily)FindResource("PretendardSemiBold");
                    button.FontSize = 16;

                    // ✅ 날짜 텍스트 갱신 (형식 "yy.MM.dd")
                    DateText.Text = $"{_selectedDate.Value:yy.MM.dd}";
                    SubmitButton.Background = (Brush)FindResource("GR800Brush");
                    SubmitButton.IsHitTestVisible = true;
                }

                // Disabled cells get no Click handler and also ignore hit tests, so only these
                // cells can change the selection.
                button.Click += DateButton_Click;
            }

            CalendarGrid.Children.Add(button);
        }

        // ✅ 월 표시 갱신
        YearMonthText.Text = $"{_currentMonth:yyyy년 M월}";

        // ✅ 이전/다음달 버튼 상태 업데이트 (오늘 기준 12개월 이전 제한)
        UpdateMonthButtonVisualState();
    }

    /// <summary>
    /// 선택된 날짜에만 동그란 배경을 줄 템플릿정의
    /// </summary>
    private ControlTemplate CreateCircleButtonTemplate()
    {
        var template = new ControlTemplate(typeof(Button));

        // Border (배경)
        var border = new FrameworkElementFactory(typeof(Border));
        border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
        // Integer 44 / 2 gives a radius of 22, half the 44-pixel size, which turns the border into
        // a full circle.
        border.SetValue(Border.CornerRadiusProperty, new CornerRadius(44 / 2)); // 원형
        border.SetValue(WidthProperty, 44.0);
        border.SetValue(HeightProperty, 44.0);
        border.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        border.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

        // ContentPresenter (숫자 표시)
        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        content.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        content.SetValue(MarginProperty, new Thickness(0));
        border.AppendChild(content);

        template.VisualTree = border;
        return template;
    }

    #region Methods
    // ✅ 이전/다음달 버튼 활성 상태
    private void UpdateMonthButtonVisualState()
    {
        DateTime today = DateTime.Today;
        // Example: with current month M, the previous button works while the shown month is M-11
        // (prev equals the minimum), and it turns off at M-12, where prev falls below the minimum.
        DateTime minAllowedMonth = today.AddMonths(-12);
        DateTime nextMonth = _currentMonth.AddMonths(1);
        DateTime prevMonth = _currentMonth.AddMonths(-1);

        // 다음달 버튼 (오늘을 넘어가면 비활성화)
        bool isNextDisabled = nextMonth.Year > today.Year ||
                              (nextMonth.Year == today.Year && nextMonth.Month > today.Month);
        NextMonthButton.Opacity = isNextDisabled ? 0.5 : 1.0;
        NextMonthButton.IsHitTestVisible = !isNextDisabled;

        // 이전달 버튼 (현재 달이 minAllowedMonth 이전이면 비활성화)
        bool isPrevDisabled = prevMonth.Year < minAllowedMonth.Year ||
                              (prevMonth.Year == minAllowedMonth.Year && prevMonth.Month < minAllowedMonth.Month);
        // Disabled buttons are dimmed and made click-through rather than set IsEnabled false.
        PrevMonthButton.Opacity = isPrevDisabled ? 0.5 : 1.0;
        PrevMonthButton.IsHitTestVisible = !isPrevDisabled;
    }
    #endregion
}
