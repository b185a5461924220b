/*
 * Stores app settings as strings in the registry through RegistryUtil, mostly as JSON written with
 * Json.NET, and sends printer settings on to the POS service. The constructor blocks on loading
 * the saved printer list and passes it to IPosService, so the POS service has the saved printers
 * before any other call arrives. Every printer method uses the same key, "setting_printer_json",
 * which may hold one object or a list. The list loader turns a single object into a one-element
 * list and writes it back. Each Save...Async method serializes its argument and overwrites its
 * key, and the printer saves also update the POS service.
 */
using Newtonsoft.Json;
using PosAgent.Core.Utils;
using PosAgent.Models.Setting;
using PosAgent.Services.Pos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PosAgent.Services.Setting.Facade
{
    public class SettingFacade : ISettingFacade
    {
        private readonly IPosService _posService;

        /// <summary>
        /// _posService must be assigned before loading, because loading a single stored printer
        /// saves it back through SavePrinterSettingsAsync, which calls SetPrinters. In that case
        /// SetPrinters runs twice with the same list.
        /// </summary>
        public SettingFacade(IPosService posService)
        {
            _posService = posService;
            // 起動時に保存済みのプリンタ設定を POS サービスへ渡す。
            _posService.SetPrinters(LoadPrinterSettingsAsync().Result);
        }

        /// <summary>
        /// A key that is absent returns null; otherwise the stored string is returned as is.
        /// </summary>
        public string? GetValue(string key)
        {
            if (RegistryUtil.TryGetValue(key, out string? value))
            {
                return value;
            }

            return null;
        }

        public void SetValue(string key, string value)
        {
            RegistryUtil.SetValue(key, value);
        }

        public Task<PrinterSetting> LoadPrinterSettingAsync()
        {
            // A missing or empty key gives null, and so does an empty stored list, through
            // FirstOrDefault. There is no try block here, so malformed JSON throws straight from
            // the call and not through the returned task.
            RegistryUtil.TryGetValue("setting_printer_json", out string? json);
            // A stored list gives its first printer.
            if (json?.TrimStart().StartsWith("[") == true) return Task.FromResult(JsonConvert.DeserializeObject<List<PrinterSetting>>(json)?.FirstOrDefault());
            return Task.FromResult(string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<PrinterSetting>(json));
        }

        /// <summary>
        /// This writes one object, not a list, to the shared key. The next LoadPrinterSettingsAsync
        /// sees the leading "{" and rewrites it as a one-element list.
        /// </summary>
        public Task SavePrinterSettingAsync(PrinterSetting setting)
        {
            string json = JsonConvert.SerializeObject(setting);
            RegistryUtil.SetValue("setting_printer_json", json);
            _posService.SetPrinter(setting);
            return Task.CompletedTask;
        }

        /// <summary>
        /// A stored "{...}" comes back as a list of one and is saved back as "[{...}]". Any
        /// exception, including one from that save, or a null result gives an empty list.
        /// </summary>
        public async Task<List<PrinterSetting>> LoadPrinterSettingsAsync()
        {
            RegistryUtil.TryGetValue("setting_printer_json", out string? json);
            if (string.IsNullOrEmpty(json)) return new List<PrinterSetting>();
            
            try
            {
                // TrimStart lets leading whitespace before the brace still be treated as a single
                // object.
                if (json.TrimStart().StartsWith("{"))
                {
                    var singleSetting = JsonConvert.DeserializeObject<PrinterSetting>(json);
                    if (singleSetting != null)
                    {
                        var list = new List<PrinterSetting> { singleSetting };
                        await SavePrinterSettingsAsync(list);
                        return list;
                    }
                    return new List<PrinterSetting>();
                }

                return JsonConvert.DeserializeObject<List<PrinterSetting>>(json) ?? new List<PrinterSetting>();
            }
            catch
            {
                return new List<PrinterSetting>();
            }
        }

        public Task SavePrinterSettingsAsync(List<PrinterSetting> settings)
        {
            string json = JsonConvert.SerializeObject(settings);
            RegistryUtil.SetValue("setting_printer_json", json);
            _posService.SetPrinters(settings);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The type is placed into the key, so type "order" reads "notification_sound_order_json".
        /// A missing key gives null, and malformed JSON throws because there is no try block.
        /// </summary>
        public Task<NotificationSoundSetting> LoadNotificationSoundAsync(string type)
        {
            string key = $"notification_sound_{type}_json";
            RegistryUtil.TryGetValue(key, out string? json);
            return Task.FromResult(string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<NotificationSoundSetting>(json));
        }

        public Task SaveNotificationSoundAsync(string type, NotificationSoundSetting setting)
        {
            string key = $"notification_sound_{type}_json";
            string json = JsonConvert.SerializeObject(setting);
            RegistryUtil.SetValue(key, json);
            return Task.CompletedTask;
        }

        /// <summary>
        /// A missing key and unparsable JSON both give null.
        /// </summary>
        public Task<PickupSetting> LoadPickupSettingAsync()
        {
            RegistryUtil.TryGetValue("setting_pickup_json", out string? json);
            if (string.IsNullOrEmpty(json)) return Task.FromResult<PickupSetting>(null);
            try
            {
                return Task.FromResult(JsonConvert.DeserializeObject<PickupSetting>(json));
            }
            catch
            {
                return Task.FromResult<PickupSetting>(null);
            }
        }

        public Task SavePickupSettingAsync(PickupSetting setting)
        {
            string json = JsonConvert.SerializeObject(setting);
            RegistryUtil.SetValue("setting_pickup_json", json);
            return Task.CompletedTask;
        }

        // === Machine Setting Methods ===
        public Task<MachineSetting> LoadMachineSettingAsync()
        {
            // Follows the same pattern as the pickup loader: a missing or unparsable value gives
            // null.
            RegistryUtil.TryGetValue("setting_machine_json", out string? json);
            if (string.IsNullOrEmpty(json)) return Task.FromResult<MachineSetting>(null);
            try
            {
                return Task.FromResult(JsonConvert.DeserializeObject<MachineSetting>(json));
            }
            catch
            {
                return Task.FromResult<MachineSetting>(null);
            }
        }

        public Task SaveMachineSettingAsync(MachineSetting setting)
        {
            string json = JsonConvert.SerializeObject(setting);
            RegistryUtil.SetValue("setting_machine_json", json);
            return Task.CompletedTask;
        }

        // === UP Cloud Setting Methods ===
        public Task<UPCloudSetting> LoadUPCloudSettingAsync()
        {
            RegistryUtil.TryGetValue("setting_upcloud_json", out string? json);
            // There is no try block here, so malformed JSON throws from the call, unlike the
            // pickup and machine loaders.
            return Task.FromResult(string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<UPCloudSetting>(json));
        }

        public Task SaveUPCloudSettingAsync(UPCloudSetting setting)
        {
            string json = JsonConvert.SerializeObject(setting);
            RegistryUtil.SetValue("setting_upcloud_json", json);
            return Task.CompletedTask;
        }

        /// <summary>
        /// This only updates the POS service. Nothing is written to the registry.
        /// </summary>
        public void SetPrinter(PrinterSetting setting)
        {
            _posService.SetPrinter(setting);
        }

        public void PrintTest()
        {
            _posService.PrintTest();
        }
    }
}
