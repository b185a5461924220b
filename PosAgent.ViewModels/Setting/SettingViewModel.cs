using PosAgent.Core;
using PosAgent.Models.Setting;
using PosAgent.Models.View;
using PosAgent.Services.Setting;
using PosAgent.Services.Setting.Facade;

namespace PosAgent.ViewModels.Setting
{
    /// <summary>
    /// The "pickup" alert sound (file, volume, repeat count), saved through ISettingFacade on every
    /// change, and the stored texts the page's three counters start from.
    /// </summary>
    public class SettingViewModel : BaseViewModel
    {
        private const string SoundType = "pickup";
        private readonly ISettingFacade _settingFacade;
        private readonly NotificationSoundSetting _sound;

        public event Action<ViewToastMessageInfo>? SetToastMessage;

        public SettingViewModel(ISettingFacade settingFacade)
        {
            _settingFacade = settingFacade;
            // Login stores the default (alert-sound1, 1.0, 3) when none exists; the same default
            // stands in until then.
            _sound = _settingFacade.LoadNotificationSoundAsync(SoundType).Result
                ?? new NotificationSoundSetting { FileName = "alert-sound1", Volume = 1.0, RepeatCount = 3 };
        }

        public bool IsSelectedSound1 { get => !IsSelectedSound2 && !IsSelectedSound3; set { if (value) SelectSound("alert-sound1"); } }
        public bool IsSelectedSound2 { get => _sound.FileName == "alert-sound2"; set { if (value) SelectSound("alert-sound2"); } }
        public bool IsSelectedSound3 { get => _sound.FileName == "alert-sound3"; set { if (value) SelectSound("alert-sound3"); } }

        /// <summary>0.2 to 1.0; the page sets level / 5.0.</summary>
        public double SoundVolume
        {
            get => _sound.Volume;
            set { _sound.Volume = value; OnPropertyChanged(); OnPropertyChanged(nameof(SoundVolumeLevel)); Save(); }
        }

        /// <summary>The 1-5 step of SoundVolume, e.g. 0.6 gives 3.</summary>
        public int SoundVolumeLevel => Math.Clamp((int)Math.Round(SoundVolume * 5), 1, 5);

        public int RepeatCount
        {
            get => _sound.RepeatCount;
            set { _sound.RepeatCount = value; OnPropertyChanged(); Save(); }
        }

        // Initial counter texts, in the page's own "N분" / "N장" forms; minutes read either "N분" or "Nm".
        public string AutoOrderPickupMinute => $"{PickupMinuteSetting.ResolveAutoOrderPickupMinutes(_settingFacade)}분";
        public string DefaultDeliveryPickupMinute => $"{PickupMinuteSetting.Parse(_settingFacade.GetValue("default_delivery_pickup_minute"))}분";
        public string OrderSheetPrintCount => _settingFacade.GetValue("order_sheet_print_count") ?? "1장";

        private void SelectSound(string fileName)
        {
            _sound.FileName = fileName;
            OnPropertyChanged(nameof(IsSelectedSound1));
            OnPropertyChanged(nameof(IsSelectedSound2));
            OnPropertyChanged(nameof(IsSelectedSound3));
            Save();
        }

        private void Save()
        {
            _settingFacade.SaveNotificationSoundAsync(SoundType, _sound).Wait();
            SetToastMessage?.Invoke(new ViewToastMessageInfo { MessageType = "CheckmarkGreenIcon", Message = "Alert sound saved." });
        }
    }
}
