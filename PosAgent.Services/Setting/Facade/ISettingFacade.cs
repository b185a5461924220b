namespace PosAgent.Services.Setting.Facade
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using PosAgent.Models.Setting;

    /// <summary>
    /// Setting Facade 인터페이스
    /// </summary>
    public interface ISettingFacade
    {
        /// <summary>
        /// 설정값을 가져옵니다.
        /// </summary>
        string GetValue(string key);

        /// <summary>
        /// 설정값을 저장합니다.
        /// </summary>
        void SetValue(string key, string value);

        /// <summary>
        /// 프린터 설정을 비동기로 로드합니다.
        /// </summary>
        Task<PrinterSetting> LoadPrinterSettingAsync();

        /// <summary>
        /// 프린터 설정을 비동기로 저장합니다.
        /// </summary>
        Task SavePrinterSettingAsync(PrinterSetting setting);

        /// <summary>
        /// 프린터 설정 목록을 비동기로 로드합니다.
        /// </summary>
        Task<List<PrinterSetting>> LoadPrinterSettingsAsync();

        /// <summary>
        /// 프린터 설정 목록을 비동기로 저장합니다.
        /// </summary>
        Task SavePrinterSettingsAsync(List<PrinterSetting> settings);

        /// <summary>
        /// 기기사운드 설정
        /// </summary>
        Task<NotificationSoundSetting> LoadNotificationSoundAsync(string type);
        /// <summary>
        /// Saves sound settings under the same type key used by LoadNotificationSoundAsync, so each
        /// notification type keeps its own setting.
        /// </summary>
        Task SaveNotificationSoundAsync(string type, NotificationSoundSetting setting);

        /// <summary>
        /// 픽업게시판 설정
        /// </summary>
        Task<PickupSetting> LoadPickupSettingAsync();
        /// <summary>
        /// Pairs with LoadPickupSettingAsync; a value saved here is what the next load returns.
        /// </summary>
        Task SavePickupSettingAsync(PickupSetting setting);

        /// <summary>
        /// 기기 설정
        /// </summary>
        Task<MachineSetting> LoadMachineSettingAsync();
        /// <summary>
        /// Pairs with LoadMachineSettingAsync; both work on one machine setting object, not a list.
        /// </summary>
        Task SaveMachineSettingAsync(MachineSetting setting);

        /// <summary>
        /// UP-Cloud 설정
        /// </summary>
        Task<UPCloudSetting> LoadUPCloudSettingAsync();
        /// <summary>
        /// Pairs with LoadUPCloudSettingAsync; these settings are separate from the socket
        /// connection arguments.
        /// </summary>
        Task SaveUPCloudSettingAsync(UPCloudSetting setting);

        /// <summary>
        /// 프린터를 설정합니다.
        /// </summary>
        void SetPrinter(PrinterSetting setting);

        /// <summary>
        /// 출력 테스트 실행
        /// </summary>
        void PrintTest();
    }
}
