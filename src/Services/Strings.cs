/*
 * Supplies every user-visible text of the app in six languages from one in-memory table that is
 * built when the type is first used. Each language is one Strings instance whose required
 * init-only properties hold one text apiece, so any locale entry that leaves a property unset
 * fails to compile. Callers read Strings.Current, which looks up the language code stored in
 * App.Settings.Data on every access and falls back to the English entry for codes the table lacks,
 * so a changed setting shows up on the next read without any reload. Texts containing {0} or {1}
 * are composite-format templates that callers fill in with matching arguments.
 */
namespace Calvotec.Services;

/// <summary>
/// An instance is one complete locale. No constructor is declared, so every instance comes from an
/// object initializer, and that initializer must assign every required property. After construction
/// the texts cannot change, because all setters are init-only.
/// </summary>
public class Strings
{
    /// <summary>
    /// Re-evaluated on each read rather than cached, so a caller that keeps the returned instance
    /// stays on the old language after the setting changes. The lookup uses the dictionary's
    /// default ordinal, case-sensitive string comparison. A stored "de" finds German, while "DE",
    /// "de-DE" or "pt" all miss and fall through to All["en"]. That fallback indexer needs the "en"
    /// key to exist; without it, any unlisted code would throw KeyNotFoundException here.
    /// </summary>
    public static Strings Current =>
        All.TryGetValue(App.Settings.Data.Language, out var s) ? s : All["en"];

    /// <summary>The language codes a set of texts exists for.</summary>
    public static IEnumerable<string> Languages => All.Keys;

    /// <summary>
    /// Labels for the tray icon's menu and its hover text. Like every property below, required
    /// makes each object initializer in All assign it. Adding a new property therefore means
    /// writing its text into all six locale entries, or the code does not compile.
    /// </summary>
    public required string TrayCapture { get; init; }
    public required string TrayDashboard { get; init; }
    /// <summary>
    /// The tray's PRO entry. StorageBuyPro further down uses the same wording in every locale but
    /// is a separate property, so the two can be changed independently.
    /// </summary>
    public required string TrayGetPro { get; init; }
    public required string TraySettings { get; init; }
    public required string TrayExit { get; init; }
    /// <summary>
    /// Hover text for the tray icon. Every locale begins it with the product name, followed by a
    /// dash and a list of the three features.
    /// </summary>
    public required string TrayTooltip { get; init; }

    /// <summary>
    /// Tray entry for the screen rulers. The Ruler* texts that follow label the ruler controls and
    /// its unit choices.
    /// </summary>
    public required string TrayRulers { get; init; }
    public required string RulerAdd { get; init; }
    /// <summary>
    /// The number 4 is typed into each locale's text rather than passed in as a format argument. If
    /// the number of rulers allowed at once changes, all six texts have to be edited by hand to
    /// match.
    /// </summary>
    public required string RulerLimit { get; init; }
    public required string RulerUnits { get; init; }
    /// <summary>
    /// Unit choices for rulers. Pixels are exact, while the inch and centimetre labels carry an "≈"
    /// in every locale to mark them as approximate. The custom unit's label says it comes from
    /// calibration.
    /// </summary>
    public required string RulerUnitPx { get; init; }
    public required string RulerUnitIn { get; init; }
    public required string RulerUnitCm { get; init; }
    public required string RulerUnitCustom { get; init; }
    /// <summary>
    /// The three calibration texts go together. The prompt asks for the real length of the
    /// measurement currently shown, and the unit-name label asks what to call the result, with "mm"
    /// as the example in each locale.
    /// </summary>
    public required string RulerCalibrate { get; init; }
    public required string RulerCalibPrompt { get; init; }
    public required string RulerCalibUnitName { get; init; }
    /// <summary>
    /// Toggle label for holding a ruler at its current angle.
    /// </summary>
    public required string RulerLockAngle { get; init; }
    /// <summary>
    /// Action labels on a ruler: copy its measured value, or close it.
    /// </summary>
    public required string RulerCopyValue { get; init; }
    public required string RulerClose { get; init; }

    /// <summary>
    /// Buttons of the screenshot editor, followed by one label per drawing tool.
    /// </summary>
    public required string EditorSave { get; init; }
    public required string EditorUpload { get; init; }
    public required string EditorCopy { get; init; }
    public required string EditorCancel { get; init; }
    public required string ToolArrow { get; init; }
    public required string ToolLine { get; init; }
    public required string ToolRect { get; init; }
    public required string ToolEllipse { get; init; }
    public required string ToolPen { get; init; }
    public required string ToolMarker { get; init; }
    public required string ToolText { get; init; }
    public required string ToolBlur { get; init; }
    /// <summary>
    /// ToolThickness and ToolColor name the line-width and colour pickers. ToolColorCustom ends in
    /// an ellipsis in every locale, like the other texts here that lead to a further step.
    /// </summary>
    public required string ToolThickness { get; init; }
    public required string ToolColor { get; init; }
    public required string ToolColorCustom { get; init; }
    /// <summary>
    /// Entry for text recognition on the screenshot. OcrEmpty is the message for a recognition run
    /// that found no text.
    /// </summary>
    public required string ToolOcr { get; init; }
    public required string OcrEmpty { get; init; }
    /// <summary>
    /// The three OCR language choices: Russian, English, and both together. Each locale's Mixed
    /// label spells out the pair, as in "Mixed (Rus+Eng)" in English.
    /// </summary>
    public required string ToolOcrRu { get; init; }
    public required string ToolOcrEn { get; init; }
    public required string ToolOcrMixed { get; init; }
    /// <summary>
    /// OcrNoLang and OcrNoTessdata are separate messages: one for a missing language pack, one for
    /// a missing tessdata folder. OcrNoTessdata names Calvotec.exe and the tessdata folder
    /// literally in every locale, so renaming the executable or the folder means updating all six
    /// strings.
    /// </summary>
    public required string OcrNoLang { get; init; }
    /// <summary>
    /// The Tesseract and tessdata names stay untranslated inside each locale's sentence, since they
    /// name a library and a folder on disk.
    /// </summary>
    public required string OcrNoTessdata { get; init; }
    /// <summary>
    /// Labels for stepping back and forward through editor changes. They are separate from
    /// EditorCancel, even where a locale uses similar wording.
    /// </summary>
    public required string EditorUndo { get; init; }
    public required string EditorRedo { get; init; }

    /// <summary>
    /// Short status messages shown after an action ends. Uploaded also says that the link is now on
    /// the clipboard.
    /// </summary>
    public required string Uploaded { get; init; }
    /// <summary>
    /// UploadFailed is a generic failure, while UploadUnavailable is a separate, longer message
    /// that calls the outage temporary and asks the user to retry later.
    /// </summary>
    public required string UploadFailed { get; init; }
    public required string UploadUnavailable { get; init; }
    /// <summary>
    /// Saved reports a local save and Copied reports a clipboard copy. Both are distinct from
    /// Uploaded, which is about the link rather than the image.
    /// </summary>
    public required string Saved { get; init; }
    public required string Copied { get; init; }

    /// <summary>
    /// Settings window title and the labels of its general fields.
    /// </summary>
    public required string SettingsTitle { get; init; }
    public required string SettingsLanguage { get; init; }
    /// <summary>
    /// SettingsHotkeyWarn explains in words that Windows 11 gives PrintScreen to its own capture
    /// tool, and gives a settings path joined by → separators. Each locale words that path in its
    /// own language, so it is display text only and not something to parse.
    /// </summary>
    public required string SettingsHotkey { get; init; }
    public required string SettingsHotkeyWarn { get; init; }
    /// <summary>
    /// Label for the server address field.
    /// </summary>
    public required string SettingsApiUrl { get; init; }
    /// <summary>
    /// Checkbox label for starting with Windows. The StartupWarn* texts that follow belong to the
    /// question asked when it is turned off.
    /// </summary>
    public required string SettingsRunAtStartup { get; init; }
    /// <summary>
    /// Five texts for one confirmation: a title, the question, a button that turns autostart off,
    /// one that keeps it on, and a don't-ask-again option. The question warns that PrintScreen
    /// stays inactive until the app is launched by hand.
    /// </summary>
    public required string StartupWarnTitle { get; init; }
    public required string StartupWarnText { get; init; }
    public required string StartupWarnDisable { get; init; }
    public required string StartupWarnKeep { get; init; }
    public required string StartupWarnDontAsk { get; init; }
    /// <summary>
    /// Toggle label for sound effects.
    /// </summary>
    public required string SettingsSounds { get; init; }
    /// <summary>
    /// Prompt for picking a screen region. SelectAreaVideo further down is the variant for choosing
    /// a region to record.
    /// </summary>
    public required string SelectArea { get; init; }
    public required string ModeVideo { get; init; }
    /// <summary>
    /// Screenshot option. SettingsOpenVideoInBrowser is its video counterpart, so each kind of
    /// upload has its own label.
    /// </summary>
    public required string SettingsOpenInBrowser { get; init; }
    /// <summary>
    /// Login form labels and the signed-in states of the account panel.
    /// </summary>
    public required string SettingsAccount { get; init; }
    public required string SettingsEmail { get; init; }
    public required string SettingsPassword { get; init; }
    public required string SettingsLogin { get; init; }
    public required string SettingsLoggedIn { get; init; }
    /// <summary>
    /// Label for the state without a login. The ru, fr and de texts keep "device token" in English
    /// inside the parentheses, while zh and ja translate it.
    /// </summary>
    public required string SettingsAnonymous { get; init; }
    /// <summary>
    /// A template with one argument placed after a line break. String.Format(SettingsLoggedInAs,
    /// "user") yields "Logged in as" on the first line and "user" on the second, so the label that
    /// shows it needs room for two lines in every locale.
    /// </summary>
    public required string SettingsLoggedInAs { get; init; }
    /// <summary>
    /// Plan label for a free account. SettingsProUntil is the one for a paid account.
    /// </summary>
    public required string SettingsFreeAccount { get; init; }
    /// <summary>
    /// Takes one argument, the end of the PRO period, already as text. The template applies no date
    /// format of its own, so how the date reads depends entirely on the string the caller passes
    /// in.
    /// </summary>
    public required string SettingsProUntil { get; init; }
    /// <summary>
    /// Every locale's label promises both saving and closing in one action.
    /// </summary>
    public required string SettingsSave { get; init; }
    /// <summary>
    /// Button text for signing out of the account.
    /// </summary>
    public required string SettingsLogout { get; init; }
    /// <summary>
    /// Names of the five settings sections: account and PRO, general, screenshots, video recording
    /// and rulers.
    /// </summary>
    public required string SettingsNavAccount { get; init; }
    public required string SettingsNavGeneral { get; init; }
    public required string SettingsNavScreenshots { get; init; }
    public required string SettingsNavVideo { get; init; }
    public required string SettingsNavRulers { get; init; }
    /// <summary>
    /// Label for the folder setting and its picker button. The picker label ends in an ellipsis in
    /// every locale.
    /// </summary>
    public required string SettingsSaveFolder { get; init; }
    public required string SettingsBrowse { get; init; }
    /// <summary>
    /// Label for the pixels-per-unit number behind the calibrated ruler unit.
    /// </summary>
    public required string SettingsRulerPxPerUnit { get; init; }
    /// <summary>
    /// The English text names a launcher, ru, zh and ja name a button, and fr and de say only
    /// "position". All six label the same reset action.
    /// </summary>
    public required string SettingsRulerResetPos { get; init; }

    // Video recording
    public required string RecStart { get; init; }
    /// <summary>
    /// Recording controls. RecDiscard is separate from RecStop and labels throwing a recording away
    /// rather than finishing it.
    /// </summary>
    public required string RecStop { get; init; }
    public required string RecPause { get; init; }
    public required string RecResume { get; init; }
    public required string RecDiscard { get; init; }
    public required string SelectAreaVideo { get; init; }
    /// <summary>
    /// Tooltips for the system-sound and microphone pickers.
    /// </summary>
    public required string AudioSystemTip { get; init; }
    public required string AudioMicTip { get; init; }
    /// <summary>
    /// The three states a picker entry can show: off, the default device, and not connected.
    /// </summary>
    public required string AudioOff { get; init; }
    public required string AudioDefault { get; init; }
    public required string AudioNotConnected { get; init; }
    /// <summary>
    /// Video counterpart of SettingsOpenInBrowser.
    /// </summary>
    public required string SettingsOpenVideoInBrowser { get; init; }
    /// <summary>
    /// Failure message for recording and progress text for a video upload. The progress text ends
    /// in an ellipsis in every locale.
    /// </summary>
    public required string RecFailed { get; init; }
    public required string VideoUploading { get; init; }
    /// <summary>
    /// The 200 MB limit is written literally into each of the six texts and is not a placeholder. A
    /// change to the size limit therefore needs all six edited to match.
    /// </summary>
    public required string VideoTooLarge { get; init; }
    /// <summary>
    /// Texts for the full-storage dialogs: one title, two messages and three buttons.
    /// </summary>
    public required string StorageFullTitle { get; init; }
    /// <summary>
    /// Two arguments: {0} is the amount in use and {1} the total, both passed as ready-made text.
    /// The Japanese text writes {1} before {0} ("{1}中 {0}"). Because the indexes, not their
    /// positions in the text, pick the argument, callers pass the same order for every locale.
    /// </summary>
    public required string StorageFullPro { get; init; }
    /// <summary>
    /// {0} is the number of oldest files that will be deleted, and {1} is shown in parentheses
    /// after them. The Russian text moves the count after a colon as "{0} шт." but keeps the same
    /// argument order, so one String.Format call fits all six locales.
    /// </summary>
    public required string StorageConfirm { get; init; }
    /// <summary>
    /// Buttons of the storage dialog: delete and upload, get PRO, or cancel.
    /// </summary>
    public required string StorageDeleteUpload { get; init; }
    public required string StorageBuyPro { get; init; }
    public required string StorageCancel { get; init; }

    // Updates
    public required string SettingsUpdates { get; init; }
    /// <summary>
    /// Texts for the update section and the update notices. UpdatesCurrent takes one version as
    /// {0}.
    /// </summary>
    public required string UpdatesCheckOnStartup { get; init; }
    public required string UpdatesCurrent { get; init; }
    /// <summary>
    /// Starts with a ⚠ sign in every locale. The sign is part of the text itself, not a separate
    /// icon. It takes the newer version as {0}.
    /// </summary>
    public required string UpdatesNewFound { get; init; }
    /// <summary>
    /// Button labels for a manual check and for installing right away.
    /// </summary>
    public required string UpdatesCheckNow { get; init; }
    public required string UpdatesUpdateNow { get; init; }
    /// <summary>
    /// Results of a manual check: already on the newest version, or the check could not be made.
    /// </summary>
    public required string UpdatesUpToDate { get; init; }
    public required string UpdatesCheckFailed { get; init; }
    /// <summary>
    /// UpdatesFoundText takes two arguments with fixed meanings: {0} is the available version and
    /// {1} the installed one. For example, String.Format with "NEW" and "OLD" gives "Version NEW is
    /// available (you have OLD). Update now?" in English.
    /// </summary>
    public required string UpdatesFoundTitle { get; init; }
    public required string UpdatesFoundText { get; init; }
    /// <summary>
    /// Progress text while the installer downloads, and the message if that download fails.
    /// </summary>
    public required string UpdatesDownloading { get; init; }
    public required string UpdatesFailed { get; init; }
    /// <summary>
    /// Takes the version now installed as {0}. The Russian text says "the application" where the
    /// other five name the product.
    /// </summary>
    public required string UpdatesInstalled { get; init; }

    /// <summary>
    /// One entry per language, keyed by two-letter code: en, ru, fr, de, zh and ja. The entries use
    /// indexer initializers, so a repeated key silently replaces the earlier entry instead of
    /// throwing. The "en" entry must stay present because Current falls back to it. Any new entry
    /// must assign every required property. The reference is readonly and the field private, so
    /// only this class reads the table.
    /// </summary>
    private static readonly Dictionary<string, Strings> All = new()
    {
        ["en"] = new()
        {
            TrayCapture = "Take screenshot", TrayDashboard = "My screenshots", TrayGetPro = "Get PRO",
            TraySettings = "Settings", TrayExit = "Exit", TrayTooltip = "Calvotec — Screenshots, video recording, rulers",
            TrayRulers = "Screen rulers", RulerAdd = "Add ruler", RulerLimit = "Up to 4 rulers at once",
            RulerUnits = "Units", RulerUnitPx = "Pixels", RulerUnitIn = "Inches (≈)", RulerUnitCm = "Centimeters (≈)",
            RulerUnitCustom = "Custom (calibrated)", RulerCalibrate = "Calibrate units…",
            RulerCalibPrompt = "Real length of the current measurement", RulerCalibUnitName = "Unit name (e.g. mm)",
            RulerLockAngle = "Lock angle", RulerCopyValue = "Copy value", RulerClose = "Close",
            EditorSave = "Save", EditorUpload = "Upload", EditorCopy = "Copy", EditorCancel = "Cancel", ToolArrow = "Arrow", ToolLine = "Line", ToolRect = "Rectangle",
            ToolEllipse = "Ellipse", ToolPen = "Pen", ToolMarker = "Marker", ToolText = "Text",
            ToolBlur = "Blur", ToolThickness = "Line thickness", ToolColor = "Line color",
            ToolColorCustom = "Custom color…", ToolOcr = "Recognize text", OcrEmpty = "No text recognized",
            ToolOcrRu = "Russian", ToolOcrEn = "English", ToolOcrMixed = "Mixed (Rus+Eng)",
            OcrNoLang = "OCR language pack is not installed",
            OcrNoTessdata = "Tesseract data not found — put the tessdata folder next to Calvotec.exe",
            EditorUndo = "Undo", EditorRedo = "Redo",
            Uploaded = "Link copied to clipboard", UploadFailed = "Upload failed", UploadUnavailable = "The service is temporarily unavailable — please try again later", Saved = "Saved locally",
            Copied = "Copied to clipboard",
            SettingsTitle = "Calvotec settings", SettingsLanguage = "Language",
            SettingsHotkey = "Hotkey", SettingsHotkeyWarn = "Windows 11 routes PrintScreen to Snipping Tool — this hotkey won't fire. Disable it: Settings → Accessibility → Keyboard.",
            SettingsApiUrl = "Server URL", SettingsRunAtStartup = "Run at Windows startup",
            StartupWarnTitle = "Autostart will be off",
            StartupWarnText = "Calvotec won't start with Windows — PrintScreen won't fire until you launch the app manually. Turn autostart off?",
            StartupWarnDisable = "Turn off autostart", StartupWarnKeep = "Keep it on", StartupWarnDontAsk = "Don't ask again",
            SettingsSounds = "Sound effects",
            SelectArea = "Select an area", ModeVideo = "Record video", SettingsOpenInBrowser = "Open screenshot in browser after upload",
            SettingsAccount = "Account", SettingsEmail = "Email", SettingsPassword = "Password",
            SettingsLogin = "Log in", SettingsLoggedIn = "Logged in", SettingsAnonymous = "Anonymous (device token)",
            SettingsLoggedInAs = "Logged in as\n{0}", SettingsFreeAccount = "Free account", SettingsProUntil = "PRO account — until {0}",
            SettingsSave = "Save and close", SettingsLogout = "Log out", SettingsNavAccount = "Account & PRO",
            SettingsNavGeneral = "General", SettingsNavScreenshots = "Screenshots", SettingsNavVideo = "Video recording",
            SettingsNavRulers = "Rulers", SettingsSaveFolder = "Save folder", SettingsBrowse = "Browse…",
            SettingsRulerPxPerUnit = "Pixels per unit", SettingsRulerResetPos = "Reset launcher position",
            RecStart = "Record", RecStop = "Stop", RecPause = "Pause", RecResume = "Resume", RecDiscard = "Discard recording",
            SelectAreaVideo = "Select an area to record",
            AudioSystemTip = "Choose system sound source", AudioMicTip = "Choose microphone",
            AudioOff = "Off", AudioDefault = "Default device", AudioNotConnected = "Not connected",
            SettingsOpenVideoInBrowser = "Open video in browser after upload",
            RecFailed = "Recording failed", VideoUploading = "Uploading video…",
            VideoTooLarge = "The video is too large to upload (limit: 200 MB).",
            StorageFullTitle = "Storage is full",
            StorageFullPro = "Your storage is full ({0} of {1}). Delete some files in your dashboard to free up space. The video stays in the temp folder.",
            StorageConfirm = "Not enough storage space. To upload this video, the {0} oldest file(s) ({1}) will be deleted.",
            StorageDeleteUpload = "Delete and upload", StorageBuyPro = "Get PRO", StorageCancel = "Cancel",
            SettingsUpdates = "Updates", UpdatesCheckOnStartup = "Check for updates on startup", UpdatesCurrent = "Current version: {0}",
            UpdatesNewFound = "⚠ New version available: {0}", UpdatesCheckNow = "Check for updates", UpdatesUpdateNow = "Update now",
            UpdatesUpToDate = "You're on the latest version", UpdatesCheckFailed = "Couldn't check for updates — try again later",
            UpdatesFoundTitle = "Update available", UpdatesFoundText = "Version {0} is available (you have {1}). Update now?",
            UpdatesDownloading = "Downloading update…", UpdatesFailed = "Update failed — couldn't download the installer",
            UpdatesInstalled = "Calvotec was updated to version {0}"
        },
        ["ru"] = new()
        {
            TrayCapture = "Сделать скриншот", TrayDashboard = "Мои скриншоты", TrayGetPro = "Купить PRO",
            TraySettings = "Настройки", TrayExit = "Выход", TrayTooltip = "Calvotec — Скриншоты, запись видео, линейки",
            TrayRulers = "Экранные линейки", RulerAdd = "Добавить линейку", RulerLimit = "Не более 4 линеек одновременно",
            RulerUnits = "Единицы", RulerUnitPx = "Пиксели", RulerUnitIn = "Дюймы (≈)", RulerUnitCm = "Сантиметры (≈)",
            RulerUnitCustom = "Своя (калибровка)", RulerCalibrate = "Калибровать единицы…",
            RulerCalibPrompt = "Реальная длина текущего замера", RulerCalibUnitName = "Название единицы (например, мм)",
            RulerLockAngle = "Блокировать угол", RulerCopyValue = "Копировать значение", RulerClose = "Закрыть",
            EditorSave = "Сохранить", EditorUpload = "Загрузить", EditorCopy = "Копировать", EditorCancel = "Отмена", ToolArrow = "Стрелка", ToolLine = "Линия", ToolRect = "Прямоугольник",
            ToolEllipse = "Овал", ToolPen = "Карандаш", ToolMarker = "Маркер", ToolText = "Текст",
            ToolBlur = "Размытие", ToolThickness = "Толщина линии", ToolColor = "Цвет линии",
            ToolColorCustom = "Свой цвет…", ToolOcr = "Распознать текст", OcrEmpty = "Текст не распознан",
            ToolOcrRu = "Русский", ToolOcrEn = "Английский", ToolOcrMixed = "Смешанный (Рус+Англ)",
            OcrNoLang = "Языковой пакет OCR не установлен",
            OcrNoTessdata = "Не найдены данные Tesseract — положите папку tessdata рядом с Calvotec.exe",
            EditorUndo = "Отменить действие", EditorRedo = "Повторить действие",
            Uploaded = "Ссылка скопирована в буфер обмена", UploadFailed = "Ошибка загрузки", UploadUnavailable = "Сервис временно недоступен — попробуйте ещё раз позже", Saved = "Сохранено локально",
            Copied = "Скопировано в буфер обмена",
            SettingsTitle = "Настройки Calvotec", SettingsLanguage = "Язык",
            SettingsHotkey = "Горячая клавиша", SettingsHotkeyWarn = "Windows 11 отдаёт PrintScreen «Ножницам» — хоткей не сработает. Отключите: Параметры → Специальные возможности → Клавиатура.",
            SettingsApiUrl = "Адрес сервера", SettingsRunAtStartup = "Запускать с Windows",
            StartupWarnTitle = "Автозапуск будет выключен",
            StartupWarnText = "Calvotec не будет запускаться с Windows — PrintScreen не сработает до ручного запуска. Точно выключить?",
            StartupWarnDisable = "Выключить автозапуск", StartupWarnKeep = "Оставить включённым", StartupWarnDontAsk = "Больше не спрашивать",
            SettingsSounds = "Звуковые эффекты",
            SelectArea = "Выделите область", ModeVideo = "Записать видео", SettingsOpenInBrowser = "Открывать скриншот в браузере после загрузки",
            SettingsAccount = "Аккаунт", SettingsEmail = "Email", SettingsPassword = "Пароль", SettingsLogin = "Войти",
            SettingsLoggedIn = "Вы вошли", SettingsAnonymous = "Анонимно (device token)",
            SettingsLoggedInAs = "Вы вошли как\n{0}", SettingsFreeAccount = "Бесплатный аккаунт", SettingsProUntil = "PRO аккаунт — до {0}",
            SettingsSave = "Сохранить и закрыть", SettingsLogout = "Выйти", SettingsNavAccount = "Аккаунт и PRO",
            SettingsNavGeneral = "Общие", SettingsNavScreenshots = "Скриншоты", SettingsNavVideo = "Запись видео",
            SettingsNavRulers = "Линейки", SettingsSaveFolder = "Папка сохранения", SettingsBrowse = "Обзор…",
            SettingsRulerPxPerUnit = "Пикселей на единицу", SettingsRulerResetPos = "Сбросить позицию кнопки",
            RecStart = "Запись", RecStop = "Стоп", RecPause = "Пауза", RecResume = "Продолжить", RecDiscard = "Отменить запись",
            SelectAreaVideo = "Выделите область для записи",
            AudioSystemTip = "Выбрать источник системного звука", AudioMicTip = "Выбрать микрофон",
            AudioOff = "Отключен", AudioDefault = "Устройство по умолчанию", AudioNotConnected = "Не подключен",
            SettingsOpenVideoInBrowser = "Открывать видео в браузере после загрузки",
            RecFailed = "Ошибка записи", VideoUploading = "Загрузка видео…",
            VideoTooLarge = "Видео слишком большое для загрузки (лимит: 200 МБ).",
            StorageFullTitle = "Хранилище заполнено",
            StorageFullPro = "Хранилище заполнено ({0} из {1}). Удалите ненужные файлы в личном кабинете. Видео осталось во временной папке.",
            StorageConfirm = "Недостаточно места в хранилище. Чтобы загрузить видео, будут удалены самые старые файлы: {0} шт. ({1}).",
            StorageDeleteUpload = "Удалить и загрузить", StorageBuyPro = "Купить PRO", StorageCancel = "Отмена",
            SettingsUpdates = "Обновление", UpdatesCheckOnStartup = "Проверять обновления при запуске", UpdatesCurrent = "Текущая версия: {0}",
            UpdatesNewFound = "⚠ Обнаружена новая версия: {0}", UpdatesCheckNow = "Проверить обновления", UpdatesUpdateNow = "Обновить сейчас",
            UpdatesUpToDate = "У вас последняя версия", UpdatesCheckFailed = "Не удалось проверить обновления — попробуйте позже",
            UpdatesFoundTitle = "Найдено обновление", UpdatesFoundText = "Доступна версия {0} (у вас {1}). Обновить сейчас?",
            UpdatesDownloading = "Скачивание обновления…", UpdatesFailed = "Не удалось скачать установщик обновления",
            UpdatesInstalled = "Приложение обновлено до версии {0}"
        },
        ["fr"] = new()
        {
            TrayCapture = "Capturer l'écran", TrayDashboard = "Mes captures", TrayGetPro = "Obtenir PRO",
            TraySettings = "Paramètres", TrayExit = "Quitter", TrayTooltip = "Calvotec — Captures d'écran, enregistrement vidéo, règles",
            TrayRulers = "Règles à l'écran", RulerAdd = "Ajouter une règle", RulerLimit = "Jusqu'à 4 règles à la fois",
            RulerUnits = "Unités", RulerUnitPx = "Pixels", RulerUnitIn = "Pouces (≈)", RulerUnitCm = "Centimètres (≈)",
            RulerUnitCustom = "Personnalisée (calibrée)", RulerCalibrate = "Calibrer les unités…",
            RulerCalibPrompt = "Longueur réelle de la mesure actuelle", RulerCalibUnitName = "Nom de l'unité (ex. mm)",
            RulerLockAngle = "Verrouiller l'angle", RulerCopyValue = "Copier la valeur", RulerClose = "Fermer",
            EditorSave = "Enregistrer", EditorUpload = "Envoyer", EditorCopy = "Copier", EditorCancel = "Annuler", ToolArrow = "Flèche", ToolLine = "Ligne",
            ToolRect = "Rectangle", ToolEllipse = "Ellipse", ToolPen = "Crayon", ToolMarker = "Marqueur", ToolText = "Texte",
            ToolBlur = "Flou", ToolThickness = "Épaisseur du trait", ToolColor = "Couleur du trait",
            ToolColorCustom = "Couleur personnalisée…", ToolOcr = "Reconnaître le texte", OcrEmpty = "Aucun texte reconnu",
            ToolOcrRu = "Russe", ToolOcrEn = "Anglais", ToolOcrMixed = "Mixte (rus+angl)",
            OcrNoLang = "Module linguistique OCR non installé",
            OcrNoTessdata = "Données Tesseract introuvables — placez le dossier tessdata à côté de Calvotec.exe",
            EditorUndo = "Annuler", EditorRedo = "Rétablir",
            Uploaded = "Lien copié dans le presse-papiers", UploadFailed = "Échec de l'envoi", UploadUnavailable = "Le service est temporairement indisponible — réessayez plus tard", Saved = "Enregistré localement",
            Copied = "Copié dans le presse-papiers",
            SettingsTitle = "Paramètres Calvotec", SettingsLanguage = "Langue", SettingsHotkey = "Raccourci",
            SettingsHotkeyWarn = "Windows 11 envoie Impr. écran à l'Outil Capture — ce raccourci ne fonctionnera pas. À désactiver : Paramètres → Accessibilité → Clavier.",
            SettingsApiUrl = "URL du serveur", SettingsRunAtStartup = "Lancer au démarrage",
            StartupWarnTitle = "Démarrage automatique désactivé",
            StartupWarnText = "Calvotec ne démarrera plus avec Windows — Impr. écran ne fonctionnera qu'après un lancement manuel. Vraiment désactiver ?",
            StartupWarnDisable = "Désactiver le démarrage", StartupWarnKeep = "Laisser activé", StartupWarnDontAsk = "Ne plus demander",
            SettingsSounds = "Effets sonores",
            SelectArea = "Sélectionnez une zone", ModeVideo = "Enregistrer une vidéo", SettingsOpenInBrowser = "Ouvrir la capture dans le navigateur après l'envoi",
            SettingsAccount = "Compte", SettingsEmail = "E-mail", SettingsPassword = "Mot de passe", SettingsLogin = "Se connecter",
            SettingsLoggedIn = "Connecté", SettingsAnonymous = "Anonyme (device token)",
            SettingsLoggedInAs = "Connecté en tant que\n{0}", SettingsFreeAccount = "Compte gratuit", SettingsProUntil = "Compte PRO — jusqu'au {0}",
            SettingsSave = "Enregistrer et fermer", SettingsLogout = "Se déconnecter", SettingsNavAccount = "Compte et PRO",
            SettingsNavGeneral = "Général", SettingsNavScreenshots = "Captures", SettingsNavVideo = "Enregistrement vidéo",
            SettingsNavRulers = "Règles", SettingsSaveFolder = "Dossier de sauvegarde", SettingsBrowse = "Parcourir…",
            SettingsRulerPxPerUnit = "Pixels par unité", SettingsRulerResetPos = "Réinitialiser la position",
            RecStart = "Enregistrer", RecStop = "Arrêter", RecPause = "Pause", RecResume = "Reprendre", RecDiscard = "Annuler l'enregistrement",
            SelectAreaVideo = "Sélectionnez la zone à enregistrer",
            AudioSystemTip = "Choisir la source du son système", AudioMicTip = "Choisir le microphone",
            AudioOff = "Désactivé", AudioDefault = "Périphérique par défaut", AudioNotConnected = "Non connecté",
            SettingsOpenVideoInBrowser = "Ouvrir la vidéo dans le navigateur après l'envoi",
            RecFailed = "Échec de l'enregistrement", VideoUploading = "Envoi de la vidéo…",
            VideoTooLarge = "La vidéo est trop volumineuse pour être envoyée (limite : 200 Mo).",
            StorageFullTitle = "Stockage plein",
            StorageFullPro = "Votre stockage est plein ({0} sur {1}). Supprimez des fichiers dans votre espace pour libérer de la place. La vidéo reste dans le dossier temporaire.",
            StorageConfirm = "Espace de stockage insuffisant. Pour envoyer cette vidéo, les {0} plus anciens fichiers ({1}) seront supprimés.",
            StorageDeleteUpload = "Supprimer et envoyer", StorageBuyPro = "Obtenir PRO", StorageCancel = "Annuler",
            SettingsUpdates = "Mise à jour", UpdatesCheckOnStartup = "Rechercher des mises à jour au démarrage", UpdatesCurrent = "Version actuelle : {0}",
            UpdatesNewFound = "⚠ Nouvelle version disponible : {0}", UpdatesCheckNow = "Rechercher des mises à jour", UpdatesUpdateNow = "Mettre à jour maintenant",
            UpdatesUpToDate = "Vous avez la dernière version", UpdatesCheckFailed = "Impossible de vérifier les mises à jour — réessayez plus tard",
            UpdatesFoundTitle = "Mise à jour disponible", UpdatesFoundText = "La version {0} est disponible (vous avez {1}). Mettre à jour maintenant ?",
            UpdatesDownloading = "Téléchargement de la mise à jour…", UpdatesFailed = "Échec du téléchargement de l'installateur",
            UpdatesInstalled = "Calvotec a été mis à jour vers la version {0}"
        },
        ["de"] = new()
        {
            TrayCapture = "Screenshot aufnehmen", TrayDashboard = "Meine Screenshots", TrayGetPro = "PRO holen",
            TraySettings = "Einstellungen", TrayExit = "Beenden", TrayTooltip = "Calvotec — Screenshots, Videoaufnahme, Lineale",
            TrayRulers = "Bildschirmlineale", RulerAdd = "Lineal hinzufügen", RulerLimit = "Bis zu 4 Lineale gleichzeitig",
            RulerUnits = "Einheiten", RulerUnitPx = "Pixel", RulerUnitIn = "Zoll (≈)", RulerUnitCm = "Zentimeter (≈)",
            RulerUnitCustom = "Benutzerdefiniert (kalibriert)", RulerCalibrate = "Einheiten kalibrieren…",
            RulerCalibPrompt = "Reale Länge der aktuellen Messung", RulerCalibUnitName = "Einheitenname (z. B. mm)",
            RulerLockAngle = "Winkel sperren", RulerCopyValue = "Wert kopieren", RulerClose = "Schließen",
            EditorSave = "Speichern", EditorUpload = "Hochladen", EditorCopy = "Kopieren", EditorCancel = "Abbrechen", ToolArrow = "Pfeil", ToolLine = "Linie", ToolRect = "Rechteck",
            ToolEllipse = "Ellipse", ToolPen = "Stift", ToolMarker = "Marker", ToolText = "Text",
            ToolBlur = "Weichzeichner", ToolThickness = "Linienstärke", ToolColor = "Linienfarbe",
            ToolColorCustom = "Eigene Farbe…", ToolOcr = "Text erkennen", OcrEmpty = "Kein Text erkannt",
            ToolOcrRu = "Russisch", ToolOcrEn = "Englisch", ToolOcrMixed = "Gemischt (rus+eng)",
            OcrNoLang = "OCR-Sprachpaket nicht installiert",
            OcrNoTessdata = "Tesseract-Daten nicht gefunden — Ordner tessdata neben Calvotec.exe legen",
            EditorUndo = "Rückgängig", EditorRedo = "Wiederholen",
            Uploaded = "Link in Zwischenablage kopiert", UploadFailed = "Upload fehlgeschlagen", UploadUnavailable = "Der Dienst ist vorübergehend nicht verfügbar — bitte später erneut versuchen", Saved = "Lokal gespeichert",
            Copied = "In Zwischenablage kopiert",
            SettingsTitle = "Calvotec-Einstellungen", SettingsLanguage = "Sprache", SettingsHotkey = "Hotkey",
            SettingsHotkeyWarn = "Windows 11 leitet Druck an das Snipping Tool — dieser Hotkey funktioniert nicht. Deaktivieren unter Einstellungen → Barrierefreiheit → Tastatur.",
            SettingsApiUrl = "Server-URL", SettingsRunAtStartup = "Mit Windows starten",
            StartupWarnTitle = "Autostart wird deaktiviert",
            StartupWarnText = "Calvotec startet nicht mehr mit Windows — Druck funktioniert erst nach einem manuellen Start. Wirklich deaktivieren?",
            StartupWarnDisable = "Autostart deaktivieren", StartupWarnKeep = "Aktiviert lassen", StartupWarnDontAsk = "Nicht mehr fragen",
            SettingsSounds = "Soundeffekte",
            SelectArea = "Bereich auswählen", ModeVideo = "Video aufnehmen", SettingsOpenInBrowser = "Screenshot nach dem Hochladen im Browser öffnen",
            SettingsAccount = "Konto", SettingsEmail = "E-Mail", SettingsPassword = "Passwort", SettingsLogin = "Anmelden",
            SettingsLoggedIn = "Angemeldet", SettingsAnonymous = "Anonym (device token)",
            SettingsLoggedInAs = "Angemeldet als\n{0}", SettingsFreeAccount = "Kostenloses Konto", SettingsProUntil = "PRO-Konto — bis {0}",
            SettingsSave = "Speichern und schließen", SettingsLogout = "Abmelden", SettingsNavAccount = "Konto und PRO",
            SettingsNavGeneral = "Allgemein", SettingsNavScreenshots = "Screenshots", SettingsNavVideo = "Videoaufnahme",
            SettingsNavRulers = "Lineale", SettingsSaveFolder = "Speicherordner", SettingsBrowse = "Durchsuchen…",
            SettingsRulerPxPerUnit = "Pixel pro Einheit", SettingsRulerResetPos = "Position zurücksetzen",
            RecStart = "Aufnahme", RecStop = "Stopp", RecPause = "Pause", RecResume = "Fortsetzen", RecDiscard = "Aufnahme verwerfen",
            SelectAreaVideo = "Bereich für die Aufnahme auswählen",
            AudioSystemTip = "Quelle für Systemton wählen", AudioMicTip = "Mikrofon wählen",
            AudioOff = "Deaktiviert", AudioDefault = "Standardgerät", AudioNotConnected = "Nicht verbunden",
            SettingsOpenVideoInBrowser = "Video nach dem Hochladen im Browser öffnen",
            RecFailed = "Aufnahme fehlgeschlagen", VideoUploading = "Video wird hochgeladen…",
            VideoTooLarge = "Das Video ist zu groß zum Hochladen (Limit: 200 MB).",
            StorageFullTitle = "Speicher voll",
            StorageFullPro = "Ihr Speicher ist voll ({0} von {1}). Löschen Sie Dateien in Ihrem Dashboard, um Platz zu schaffen. Das Video bleibt im temporären Ordner.",
            StorageConfirm = "Nicht genug Speicherplatz. Um dieses Video hochzuladen, werden die {0} ältesten Dateien ({1}) gelöscht.",
            StorageDeleteUpload = "Löschen und hochladen", StorageBuyPro = "PRO holen", StorageCancel = "Abbrechen",
            SettingsUpdates = "Update", UpdatesCheckOnStartup = "Beim Start nach Updates suchen", UpdatesCurrent = "Aktuelle Version: {0}",
            UpdatesNewFound = "⚠ Neue Version verfügbar: {0}", UpdatesCheckNow = "Nach Updates suchen", UpdatesUpdateNow = "Jetzt aktualisieren",
            UpdatesUpToDate = "Sie haben die neueste Version", UpdatesCheckFailed = "Update-Prüfung fehlgeschlagen — später erneut versuchen",
            UpdatesFoundTitle = "Update verfügbar", UpdatesFoundText = "Version {0} ist verfügbar (Sie haben {1}). Jetzt aktualisieren?",
            UpdatesDownloading = "Update wird heruntergeladen…", UpdatesFailed = "Update fehlgeschlagen — Installer konnte nicht geladen werden",
            UpdatesInstalled = "Calvotec wurde auf Version {0} aktualisiert"
        },
        ["zh"] = new()
        {
            TrayCapture = "截图", TrayDashboard = "我的截图", TrayGetPro = "获取 PRO", TraySettings = "设置", TrayExit = "退出", TrayTooltip = "Calvotec — 截图、视频录制、标尺",
            TrayRulers = "屏幕标尺", RulerAdd = "添加标尺", RulerLimit = "最多同时 4 个标尺",
            RulerUnits = "单位", RulerUnitPx = "像素", RulerUnitIn = "英寸（≈）", RulerUnitCm = "厘米（≈）",
            RulerUnitCustom = "自定义（已校准）", RulerCalibrate = "校准单位…",
            RulerCalibPrompt = "当前测量的实际长度", RulerCalibUnitName = "单位名称（如 mm）",
            RulerLockAngle = "锁定角度", RulerCopyValue = "复制数值", RulerClose = "关闭",
            EditorSave = "保存", EditorUpload = "上传", EditorCopy = "复制", EditorCancel = "取消", ToolArrow = "箭头", ToolLine = "直线", ToolRect = "矩形",
            ToolEllipse = "椭圆", ToolPen = "画笔", ToolMarker = "记号笔", ToolText = "文字",
            ToolBlur = "模糊", ToolThickness = "线条粗细", ToolColor = "线条颜色",
            ToolColorCustom = "自定义颜色…", ToolOcr = "识别文字", OcrEmpty = "未识别到文字",
            ToolOcrRu = "俄语", ToolOcrEn = "英语", ToolOcrMixed = "混合 (俄+英)",
            OcrNoLang = "未安装 OCR 语言包",
            OcrNoTessdata = "未找到 Tesseract 数据 — 请将 tessdata 文件夹放在 Calvotec.exe 旁边",
            EditorUndo = "撤销", EditorRedo = "重做",
            Uploaded = "链接已复制到剪贴板", UploadFailed = "上传失败", UploadUnavailable = "服务暂时不可用 — 请稍后再试", Saved = "已保存到本地",
            Copied = "已复制到剪贴板",
            SettingsTitle = "Calvotec 设置", SettingsLanguage = "语言",
            SettingsHotkey = "热键", SettingsHotkeyWarn = "Windows 11 会将 PrintScreen 交给截图工具——此热键不会触发。请在 设置 → 辅助功能 → 键盘 中关闭。",
            SettingsApiUrl = "服务器地址", SettingsRunAtStartup = "开机自启",
            StartupWarnTitle = "开机自启将关闭",
            StartupWarnText = "Calvotec 将不会随 Windows 启动——手动启动前 PrintScreen 不会生效。确定关闭吗？",
            StartupWarnDisable = "关闭开机自启", StartupWarnKeep = "保持开启", StartupWarnDontAsk = "不再询问",
            SettingsSounds = "音效",
            SelectArea = "请框选区域", ModeVideo = "录制视频", SettingsOpenInBrowser = "上传后在浏览器中打开截图",
            SettingsAccount = "账户", SettingsEmail = "邮箱", SettingsPassword = "密码", SettingsLogin = "登录",
            SettingsLoggedIn = "已登录", SettingsAnonymous = "匿名（设备令牌）",
            SettingsLoggedInAs = "已登录为\n{0}", SettingsFreeAccount = "免费账户", SettingsProUntil = "PRO 账户 — 有效期至 {0}",
            SettingsSave = "保存并关闭", SettingsLogout = "退出登录", SettingsNavAccount = "账户与 PRO",
            SettingsNavGeneral = "常规", SettingsNavScreenshots = "截图", SettingsNavVideo = "视频录制",
            SettingsNavRulers = "标尺", SettingsSaveFolder = "保存文件夹", SettingsBrowse = "浏览…",
            SettingsRulerPxPerUnit = "每单位像素数", SettingsRulerResetPos = "重置按钮位置",
            RecStart = "录制", RecStop = "停止", RecPause = "暂停", RecResume = "继续", RecDiscard = "放弃录制",
            SelectAreaVideo = "请框选要录制的区域",
            AudioSystemTip = "选择系统声音来源", AudioMicTip = "选择麦克风",
            AudioOff = "已关闭", AudioDefault = "默认设备", AudioNotConnected = "未连接",
            SettingsOpenVideoInBrowser = "上传后在浏览器中打开视频",
            RecFailed = "录制失败", VideoUploading = "正在上传视频…",
            VideoTooLarge = "视频过大，无法上传（上限：200 MB）。",
            StorageFullTitle = "存储空间已满",
            StorageFullPro = "您的存储空间已满（{0} / {1}）。请在个人中心删除部分文件以释放空间。视频保留在临时文件夹中。",
            StorageConfirm = "存储空间不足。为上传此视频，将删除最旧的 {0} 个文件（{1}）。",
            StorageDeleteUpload = "删除并上传", StorageBuyPro = "获取 PRO", StorageCancel = "取消",
            SettingsUpdates = "更新", UpdatesCheckOnStartup = "启动时检查更新", UpdatesCurrent = "当前版本：{0}",
            UpdatesNewFound = "⚠ 发现新版本：{0}", UpdatesCheckNow = "检查更新", UpdatesUpdateNow = "立即更新",
            UpdatesUpToDate = "您已是最新版本", UpdatesCheckFailed = "无法检查更新——请稍后重试",
            UpdatesFoundTitle = "发现更新", UpdatesFoundText = "新版本 {0} 可用（当前 {1}）。现在更新吗？",
            UpdatesDownloading = "正在下载更新…", UpdatesFailed = "更新失败——无法下载安装程序",
            UpdatesInstalled = "Calvotec 已更新至版本 {0}"
        },
        ["ja"] = new()
        {
            TrayCapture = "スクリーンショット", TrayDashboard = "マイスクリーンショット", TrayGetPro = "PROを入手",
            TraySettings = "設定", TrayExit = "終了", TrayTooltip = "Calvotec — スクリーンショット、動画録画、定規",
            TrayRulers = "画面定規", RulerAdd = "定規を追加", RulerLimit = "同時に最大4本まで",
            RulerUnits = "単位", RulerUnitPx = "ピクセル", RulerUnitIn = "インチ（≈）", RulerUnitCm = "センチメートル（≈）",
            RulerUnitCustom = "カスタム（校正済み）", RulerCalibrate = "単位を校正…",
            RulerCalibPrompt = "現在の計測値の実際の長さ", RulerCalibUnitName = "単位名（例: mm）",
            RulerLockAngle = "角度を固定", RulerCopyValue = "値をコピー", RulerClose = "閉じる",
            EditorSave = "保存", EditorUpload = "アップロード", EditorCopy = "コピー", EditorCancel = "キャンセル", ToolArrow = "矢印", ToolLine = "線",
            ToolRect = "四角形", ToolEllipse = "楕円", ToolPen = "ペン", ToolMarker = "マーカー", ToolText = "テキスト",
            ToolBlur = "ぼかし", ToolThickness = "線の太さ", ToolColor = "線の色",
            ToolColorCustom = "カスタムカラー…", ToolOcr = "テキスト認識", OcrEmpty = "テキストが認識されませんでした",
            ToolOcrRu = "ロシア語", ToolOcrEn = "英語", ToolOcrMixed = "混合（露+英）",
            OcrNoLang = "OCR言語パックがインストールされていません",
            OcrNoTessdata = "Tesseract データが見つかりません — tessdata フォルダを Calvotec.exe と同じ場所に置いてください",
            EditorUndo = "取り消し", EditorRedo = "やり直し",
            Uploaded = "リンクをクリップボードにコピーしました", UploadFailed = "アップロード失敗", UploadUnavailable = "サービスは一時的に利用できません — 後でもう一度お試しください", Saved = "ローカルに保存しました",
            Copied = "クリップボードにコピーしました",
            SettingsTitle = "Calvotec 設定", SettingsLanguage = "言語",
            SettingsHotkey = "ホットキー", SettingsHotkeyWarn = "Windows 11 は PrintScreen を切り取り＆スケッチに割り当てます——このホットキーは動作しません。設定 → アクセシビリティ → キーボード で無効にしてください。",
            SettingsApiUrl = "サーバーURL", SettingsRunAtStartup = "Windows起動時に実行",
            StartupWarnTitle = "自動起動をオフにします",
            StartupWarnText = "Calvotec が Windows と一緒に起動しなくなります——手動で起動するまで PrintScreen は動作しません。オフにしますか？",
            StartupWarnDisable = "自動起動をオフにする", StartupWarnKeep = "オンのままにする", StartupWarnDontAsk = "今後は確認しない",
            SettingsSounds = "効果音",
            SelectArea = "範囲を選択してください", ModeVideo = "動画を録画", SettingsOpenInBrowser = "アップロード後にブラウザでスクリーンショットを開く",
            SettingsAccount = "アカウント", SettingsEmail = "メール", SettingsPassword = "パスワード",
            SettingsLogin = "ログイン", SettingsLoggedIn = "ログイン中", SettingsAnonymous = "匿名（デバイストークン）",
            SettingsLoggedInAs = "ログイン中:\n{0}", SettingsFreeAccount = "無料アカウント", SettingsProUntil = "PROアカウント — {0} まで",
            SettingsSave = "保存して閉じる", SettingsLogout = "ログアウト", SettingsNavAccount = "アカウントとPRO",
            SettingsNavGeneral = "一般", SettingsNavScreenshots = "スクリーンショット", SettingsNavVideo = "画面録画",
            SettingsNavRulers = "定規", SettingsSaveFolder = "保存フォルダー", SettingsBrowse = "参照…",
            SettingsRulerPxPerUnit = "1単位あたりのピクセル数", SettingsRulerResetPos = "ボタン位置をリセット",
            RecStart = "録画", RecStop = "停止", RecPause = "一時停止", RecResume = "再開", RecDiscard = "録画を破棄",
            SelectAreaVideo = "録画する範囲を選択してください",
            AudioSystemTip = "システム音声のソースを選択", AudioMicTip = "マイクを選択",
            AudioOff = "オフ", AudioDefault = "既定のデバイス", AudioNotConnected = "未接続",
            SettingsOpenVideoInBrowser = "アップロード後にブラウザで動画を開く",
            RecFailed = "録画に失敗しました", VideoUploading = "動画をアップロード中…",
            VideoTooLarge = "動画が大きすぎてアップロードできません（上限：200 MB）。",
            StorageFullTitle = "ストレージがいっぱいです",
            StorageFullPro = "ストレージがいっぱいです（{1}中 {0}）。ダッシュボードで不要なファイルを削除してください。動画は一時フォルダーに残ります。",
            StorageConfirm = "ストレージの空き容量が不足しています。この動画をアップロードするため、古いファイル{0}件（{1}）を削除します。",
            StorageDeleteUpload = "削除してアップロード", StorageBuyPro = "PROを入手", StorageCancel = "キャンセル",
            SettingsUpdates = "アップデート", UpdatesCheckOnStartup = "起動時にアップデートを確認", UpdatesCurrent = "現在のバージョン: {0}",
            UpdatesNewFound = "⚠ 新しいバージョンがあります: {0}", UpdatesCheckNow = "アップデートを確認", UpdatesUpdateNow = "今すぐ更新",
            UpdatesUpToDate = "最新バージョンです", UpdatesCheckFailed = "アップデートを確認できませんでした — 後でもう一度お試しください",
            UpdatesFoundTitle = "アップデートがあります", UpdatesFoundText = "バージョン {0} が利用可能です（現在 {1}）。今すぐ更新しますか？",
            UpdatesDownloading = "アップデートをダウンロード中…", UpdatesFailed = "アップデートに失敗しました — インストーラーをダウンロードできません",
            UpdatesInstalled = "Calvotec がバージョン {0} に更新されました"
        }
    };
}
