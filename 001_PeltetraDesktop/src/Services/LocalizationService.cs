/*
 * Supplies every user-facing string of the desktop app in Turkish or English and remembers which
 * language was picked between runs. Two static tables map dotted keys such as "nav.timer" to text.
 * Get, and its alias T, read from the table that matches the current language and hand back the
 * key itself when no entry exists. SetLanguage and Toggle switch the language, write the choice to
 * a small JSON settings file, and then raise LanguageChanged so listeners can re-fetch their text.
 * LoadPreference reads that file and sets the language without raising the event, so it has to run
 * before any text is fetched for its result to show. All state is static and shared by the whole
 * process: the current language, the event's subscriber list and the two tables.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.Json;

namespace Peltetra.Desktop.Services;

/// <summary>
/// Static, so there is exactly one current language per process and every caller reaches it through
/// the class name; nothing here is per-window or per-user beyond the single settings file.
/// </summary>
public static class LocalizationService
{
    /// <summary>
    /// Only two values exist, and the code tests just one side of each choice. Get serves English
    /// whenever the language is not Tr. Toggle sends anything that is not Tr to Tr. SavePreference
    /// writes "tr" for anything that is not En. Adding a third value would therefore fall into
    /// those defaults unless every one of those branches is changed together.
    /// </summary>
    public enum Language { Tr, En }

    /// <summary>
    /// Starts as En, so Get serves English on first run. It also serves English when LoadPreference
    /// finds no file, a file without a "language" entry, or a file it cannot read or parse. Only
    /// SetLanguage and LoadPreference assign this field.
    /// </summary>
    private static Language _current = Language.En;
    /// <summary>
    /// Read-only view of the field. Outside code cannot assign the language directly, so every
    /// change made after start-up goes through SetLanguage and is therefore saved and announced.
    /// </summary>
    public static Language Current => _current;

    /// <summary>
    /// Raised with no arguments after the field has already changed, so handlers learn the new
    /// language from Current or simply call Get again. It stays null until someone subscribes,
    /// hence the null-conditional invoke. Handlers run synchronously on the caller's thread. A
    /// handler that throws stops the remaining handlers and propagates out of SetLanguage after the
    /// save has happened. Because the event is static, subscribers stay referenced until they
    /// unsubscribe.
    /// </summary>
    public static event Action? LanguageChanged;

    // ── Translation dictionaries ──────────────────────────────────────────────
    private static readonly Dictionary<string, string> Tr = new()
    {
        // Nav
        ["nav.dashboard"]   = "Gösterge Paneli",
        ["nav.timer"]       = "Zamanlayıcı",
        ["nav.activity"]    = "Aktivite",
        ["nav.calendar"]    = "Takvim",
        ["nav.projects"]    = "Projeler",
        ["nav.tasks"]       = "Görevler",
        ["nav.reports"]     = "Raporlar",
        ["nav.integrations"]= "Entegrasyonlar",
        ["nav.workspace"]   = "Çalışma Alanı",
        ["nav.settings"]    = "Ayarlar",
        ["nav.settings_page_title"] = "Uygulama Ayarları",
        ["nav.settings_page_subtitle"] = "Hesap ve uygulama tercihlerini yönet",
        ["nav.settings_account"] = "Hesap",
        ["workspace.title"]        = "Çalışma Alanı",
        ["workspace.subtitle"]     = "Takım odak takibi",
        ["workspace.create_title"] = "Çalışma Alanı Kur",
        ["workspace.create_desc"]  = "Takımını davet et, herkesin odak süresini ve skorunu takip et.",
        ["workspace.create_btn"]   = "Çalışma Alanı Kur",
        ["workspace.members"]      = "Takım Durumu",
        ["workspace.invite"]       = "+ Üye Davet Et",
        ["workspace.refresh"]      = "↺ Yenile",
        ["workspace.departments"]  = "Departmanlar",
        ["workspace.add_dept"]     = "+ Departman Ekle",
        ["workspace.role_owner"]   = "SAHİP",
        ["workspace.role_admin"]   = "YÖNETİCİ",
        ["workspace.role_member"]  = "ÜYE",
        ["workspace.plan_team"]    = "TAKIM",
        ["workspace.plan_business"]= "İŞ",
        ["workspace.no_data"]      = "Henüz veri yok",
        ["workspace.today"]        = "bugün",
        ["workspace.member_count"] = "{0} üye",
        ["workspace.avg_score"]    = "Ort. {0}",
        ["workspace.active_since"] = "{0} {1}+",
        ["workspace.invite_sent"]  = "✉ Davet gönderildi → {0}",
        ["workspace.invite_failed"]= "⚠ Davet gönderilemedi ({0})",
        ["workspace.invite_dialog"]= "Üye e-postası",
        ["workspace.dept_dialog"]  = "Departman adı",
        ["workspace.sprint_label"] = "Sprint Hedefi",
        ["workspace.new_sprint"]   = "+ Yeni Sprint",
        ["workspace.sprint_days_left"] = "gün kaldı",
        ["workspace.sprint_no_active"] = "Henüz aktif sprint yok.",
        ["workspace.sprint_contribution"] = "Üye katkısı",
        ["workspace.sprint_goal_prefix"] = "hedef",
        ["workspace.sprint_forecast_on_track"] = "Bu hızla sprint sonunda yaklaşık {0}s {1}dk'a ulaşıp hedefi geçersiniz.",
        ["workspace.sprint_forecast_off_track"] = "Bu hızla sprint sonunda yaklaşık {0}s {1}dk olur; hedef riskte.",
        ["workspace.sprint_forecast_on_track_units"] = "Bu hızla sprint sonunda yaklaşık {0} {1} {2} {3} ulaşıp hedefi geçersiniz.",
        ["workspace.sprint_forecast_off_track_units"] = "Bu hızla sprint sonunda yaklaşık {0} {1} {2} {3} olur; hedef riskte.",
        ["workspace.org_name_dialog"] = "Çalışma alanı adı",
        ["workspace.online_now"]   = "Şu An Çevrimiçi",
        ["workspace.active_now"]   = "● aktif",
        ["workspace.last_seen"]    = "Son:",
        ["workspace.never_seen"]   = "Hiç aktif olmadı",
        ["workspace.working"]      = "Çalışıyor",
        ["workspace.offline"]      = "Çevrimdışı",
        ["workspace.updated"]      = "Güncellendi:",
        ["workspace.leaderboard_week"] = "Bu Hafta Sıralaması",
        ["workspace.leaderboard_month"]= "Bu Ay Sıralaması",
        ["workspace.active_days"]  = "gün aktif",
        ["workspace.leaderboard_week_btn"] = "Hafta",
        ["workspace.leaderboard_month_btn"]= "Ay",

        // App
        ["app.subtitle"]    = "Odaklanma ve Verimlilik",
        ["app.about_toast"] = "Peltetra v1.0 — odak takip uygulaması",
        ["app.about_menu"]  = "Peltetra Hakkında",
        ["app.quit_menu"]   = "Çıkış",

        // Dashboard
        ["dashboard.title"]         = "Gösterge Paneli",
        ["dashboard.subtitle"]      = "Bugünün özeti",
        ["dashboard.focus_time"]    = "Odak Süresi",
        ["dashboard.break_time"]    = "Mola Süresi",
        ["dashboard.session_count"] = "Seans Sayısı",
        ["dashboard.top_apps"]      = "En Çok Kullanılan",
        ["dashboard.tracked_apps"]  = "uygulama",
        ["dashboard.recent_sessions"]= "Son Seanslar",

        // Timer
        ["timer.title"]        = "Zamanlayıcı",
        ["timer.subtitle"]     = "Pomodoro odaklanma seansı",
        ["timer.ready"]        = "Hazır mısın?",
        ["timer.focus"]        = "Odaklan!",
        ["timer.start"]        = "Başlat",
        ["timer.stop"]         = "Durdur",
        ["timer.phase_focus"]  = "ODAK",
        ["timer.phase_break"]  = "MOLA",
        ["timer.cycle"]        = "Döngü",
        ["timer.rest"]         = "Biraz dinlen...",

        // Setup Modal
        ["setup.title"]         = "Odaklanmaya Başla",
        ["setup.subtitle"]      = "Pomodoro ayarlarını yapılandır",
        ["setup.work"]          = "Çalışma",
        ["setup.break"]         = "Mola",
        ["setup.cycles"]        = "Döngü",
        ["setup.total_time"]    = "Toplam Süre",
        ["setup.goal_label"]    = "Bu oturum için hedefin ne?",
        ["setup.goal_placeholder"] = "Örn: Raporu bitir, kodu refactor et...",
        ["setup.project_toggle"] = "Proje ve Görev Seç (Opsiyonel)",
        ["setup.project_toggle_closed"] = "Proje ve Görev Seç (Opsiyonel) ▸",
        ["setup.project_toggle_open"] = "Proje ve Görev Seç (Opsiyonel) ▾",
        ["setup.project"]       = "Proje",
        ["setup.task"]          = "Görev",
        ["setup.cancel"]        = "İptal",
        ["setup.confirm"]       = "Odaklanmayı Başlat",

        // Activity
        ["activity.title"]          = "Aktivite Takibi",
        ["activity.subtitle"]       = "Uygulama kullanım detayları",
        ["activity.focus_score"]    = "Odak Skoru",
        ["activity.current_app"]    = "Şu Anki Uygulama",
        ["activity.tracking"]       = "Takibi Başlat",
        ["activity.stop_tracking"]  = "Takibi Durdur",
        ["activity.alert_threshold"]= "Uyarı Eşiği (dk)",
        ["activity.today_usage"]    = "Bugünün Kullanımı",
        ["activity.summary"]        = "Özet",
        ["activity.detail"]         = "Detay",
        ["activity.break_required"] = "Mola gerekli: {0}",
        ["activity.categories_nav_hint"] =
            "Uygulama kategorileri için sol menüden Ayarlar sayfasına gidin.",

        // Alerts
        ["alert.break_time_title"]       = "Mola Zamanı!",
        ["alert.distraction_detected_title"] = "Dikkat Dağıldı",
        ["alert.focus_broken_title"]     = "Odak Bozuldu",
        ["alert.active_app_sub"]         = "aktif uygulama",
        ["alert.continuous_sub"]         = "kesintisiz",
        ["alert.detected_sub"]           = "tespit",
        ["alert.last_10_min_sub"]        = "son 10 dk",
        ["alert.smart_switch_window_badge"] = "son {0} dk",
        ["alert.distraction_label"]      = "dikkat dağıtıcı",
        ["alert.distraction_sub"]        = "dikkat dağıtıcı",
        ["alert.app_opened_sub"]         = "uygulama açıldı",
        ["alert.understood"]             = "Anladım",
        ["alert.take_break"]             = "Mola Al 🌙",
        ["alert.continue_anyway"]        = "Yine de Devam Et",
        ["alert.going_back"]             = "Geri Dönüyorum 🎯",
        ["alert.smart_switch_count"]     = "Son {1} dakikada {0}x uygulama değiştirdin",

        // Calendar
        ["calendar.title"]   = "Takvim",
        ["calendar.subtitle"]= "Seans geçmişi",
        ["calendar.daily"]   = "Günlük",
        ["calendar.weekly"]  = "Haftalık",
        ["calendar.monthly"] = "Aylık",

        // Projects
        ["projects.title"]    = "Projeler",
        ["projects.subtitle"] = "Proje yönetimi",
        ["projects.add"]      = "Yeni Proje",
        ["projects.name"]     = "Proje Adı",
        ["projects.description"] = "Açıklama",
        ["projects.add_btn"]  = "Ekle",

        // Tasks
        ["tasks.title"]       = "Görevler",
        ["tasks.subtitle"]    = "Görev yönetimi",
        ["tasks.add"]         = "Yeni Görev",
        ["tasks.title_label"] = "Görev Başlığı",

        // Reports
        ["reports.title"]          = "Raporlar",
        ["reports.subtitle"]       = "Haftalık performans",
        ["reports.daily_breakdown"]= "Günlük Dağılım",
        ["reports.weekly_apps"]    = "Haftalık Uygulamalar",

        ["reports.email_section_title"] = "E-posta raporu",
        ["reports.email_hint"] =
            "Bu haftanın özetini (odak süreleri, uygulama kullanımı, oturum listesi) giriş yaptığınız adrese HTML olarak gönderir. Sunucunun SMTP ayarları yapılandırılmış olmalıdır.",
        ["reports.email_send"] = "Raporu e-postayla gönder",
        ["reports.email_sending"] = "Gönderiliyor…",
        ["reports.email_sent"] = "Rapor gönderildi. Gelen kutunuzu kontrol edin.",
        ["reports.email_failed"] = "Gönderilemedi",
        ["reports.email_need_login"] = "Önce hesabınıza giriş yapın.",
        ["reports.email_premium_required"] = "Bu özellik için e-posta raporu yetkisi (premium) gerekir.",

        // Integrations
        ["integrations.title"]          = "Entegrasyonlar",
        ["integrations.subtitle"]       = "Harici servis bağlantıları",
        ["integrations.connected"]      = "Bağlı",
        ["integrations.not_connected"]  = "Bağlı değil",
        ["integrations.github_connect"] = "GitHub ile Bağlan",
        ["integrations.github_pat_label"]= "Kişisel Erişim Token'ı (PAT)",
        ["integrations.sync"]           = "↺ Yenile",
        ["integrations.disconnect"]     = "Kopar",
        ["integrations.import_issues"]  = "Issue'ları Aktar",
        ["integrations.import_tickets"] = "Ticket'ları Aktar",
        ["integrations.jira_site_url"]  = "Site URL",
        ["integrations.jira_email"]     = "E-posta",
        ["integrations.jira_api_token"] = "API Token",
        ["integrations.github_help_title"] = "🔑 GitHub PAT nasıl alınır?",
        ["integrations.github_help_body"]  = "1. github.com → Profil fotoğrafı → Settings\n2. Sol menü en aşağı → Developer settings\n3. Personal access tokens → Tokens (classic)\n4. Generate new token (classic) → repo ve read:user seç\n5. Oluşturulan ghp_... tokenini buraya yapıştır",
        ["integrations.github_error_bad_credentials"] = "⚠ GitHub kimlik doğrulaması başarısız. PAT geçersiz veya süresi dolmuş.",
        ["integrations.github_error_forbidden"] = "⚠ GitHub erişimi reddedildi. Token izinlerini kontrol et.",
        ["integrations.github_error_status"] = "⚠ GitHub hatası ({0})",
        ["integrations.github_error_generic"] = "⚠ GitHub bağlantı hatası",
        ["integrations.jira_help_title"] = "🔑 Jira API Token nasıl alınır?",
        ["integrations.jira_help_body"]  = "1. id.atlassian.com/manage-profile/security/api-tokens\n2. Create API token → isim ver → kopyala\n3. Site URL: sirketadi.atlassian.net\n4. E-posta: Atlassian hesap adresin\n5. Token: kopyaladığın değeri yapıştır",

        // Integrations — new panel
        ["integrations.sync_all"]        = "Tümünü Eşitle",
        ["integrations.add"]             = "Yeni Entegrasyon Ekle",
        ["integrations.add_panel_title"] = "Entegrasyon Ekle",
        ["integrations.type"]            = "Servis Tipi",
        ["integrations.name"]            = "İsim",
        ["integrations.api_key"]         = "API Key / PAT",
        ["integrations.base_url"]        = "Base URL",
        ["integrations.email"]           = "Email",

        ["session.sign_in"]              = "Giriş yap",
        ["session.sign_out"]             = "Çıkış",
        ["session.signed_out_hint"]      = "Hesabınıza giriş yapın veya geliştirme modunda oturumu yenileyin.",
        ["session.premium_title"]        = "Premium özellik",
        ["session.premium_message"]      = "Bu bölüm abonelik gerektirir. Giriş yapın veya web üzerinden yükseltin.",
        ["session.upgrade_web"]          = "Web'de yükselt",
        ["session.back"]                 = "Geri",

        // Mini window
        ["mini.focus_remaining"]  = "ODAK SÜRESİ KALDI",
        ["mini.break_remaining"]  = "MOLA SÜRESİ KALDI",
        ["mini.work_hours"]       = "ÇALIŞMA",
        ["mini.percent_day"]      = "GÜN YÜZDESİ",
        ["mini.open_dashboard"]   = "Paneli Aç",
        ["mini.pause_tracking"]   = "Takibi Duraklat",
        ["mini.resume_tracking"]  = "Takibi Devam Ettir",
        ["mini.start_focus"]      = "Odaklanmayı Başlat",
        ["mini.take_break"]       = "Mola Ver",
        ["mini.stop_timer"]       = "Sayacı Durdur",
        ["mini.quit"]             = "Peltetra'dan Çık",
        ["mini.quick_focus"]      = "Hızlı Odak",
        ["mini.break_label"]      = "Mola",
        ["mini.rest"]             = "Dinlen ☕",

        // Common
        ["common.refresh"]      = "Yenile",
        ["common.delete"]       = "Sil",
        ["common.save"]         = "Kaydet",
        ["common.back"]         = "← Geri Dön",
        ["common.open_browser"] = "Tarayıcıda Aç",
        ["common.focus_btn"]    = "Odaklan",
        ["common.sync_now"]     = "Şimdi Eşitle",
        ["common.language"]     = "Dil",
        ["common.today"]        = "Bugün",
        ["common.local"]        = "Local",
        ["time.min"]            = "dk",
        ["time.hour"]           = "sa",
        ["time.hour_short"]     = "sa",
        ["time.sessions"]       = "seans",

        // Dashboard — C# code-behind keys
        ["dashboard.focus_time_label"]      = "Odak Süresi",
        ["dashboard.break_time_label"]      = "Mola Süresi",
        ["dashboard.sessions_label"]        = "Oturumlar",
        ["dashboard.tracked_label"]         = "Takip Edilen",
        ["dashboard.today_score"]           = "bugünkü puan",
        ["dashboard.daily_goal"]            = "Günlük Hedef",
        ["dashboard.day_streak"]            = "gün üst üste",
        ["dashboard.streak"]                = "Seri",
        ["dashboard.top_apps_title"]        = "En Çok Kullanılan Uygulamalar",
        ["dashboard.recent_sessions_title"] = "Son Oturumlar",
        ["dashboard.pending_reminders"]     = "Bekleyen Anımsatıcılar",
        ["dashboard.tracked_count"]         = "{0} uygulama",
        ["dashboard.goal_reached"]          = "✅ Hedefe ulaştın!",
        ["dashboard.goal_remaining"]        = "{0} {1} kaldı",

        // Activity — C# code-behind keys
        ["activity.focus_score_label"]      = "Odak Puanı",
        ["activity.daily_label"]            = "GÜNLÜK",
        ["activity.currently_active"]       = "Şu an aktif",
        ["activity.real_focus"]             = "Gerçek Odak",
        ["activity.focus_apps_desc"]        = "odak app'lerde geçirilen",
        ["activity.distraction_label"]      = "Dikkat Dağılması",
        ["activity.times"]                  = "kez",
        ["activity.distraction_switch_desc"] = "dikkat dağıtıcıya geçiş",
        ["activity.smart_insight"]          = "Akıllı Öneri",
        ["activity.todays_usage"]           = "Bugünün Kullanımı",
        ["activity.opened_count"]           = "{0} kez açıldı",
        ["activity.settings_btn"]           = "⚙ Ayarlar",

        // Timer — C# badge keys
        ["timer.title_label"]    = "Zamanlayıcı",
        ["timer.subtitle_label"] = "Pomodoro odaklanma seansı",

        // Activity — title/subtitle badge keys (C#)
        ["activity.title_label"]    = "Aktivite Takibi",
        ["activity.subtitle_label"] = "Uygulama kullanımını takip et",

        // Calendar — C# badge keys
        ["calendar.title_label"]    = "Takvim",
        ["calendar.subtitle_label"] = "Oturum geçmişini incele",
        ["calendar.daily_tab"]      = "Günlük",
        ["calendar.weekly_tab"]     = "Haftalık",
        ["calendar.monthly_tab"]    = "Aylık",

        // Projects — C# badge keys
        ["projects.subtitle_label"]       = "Projelerinizi yönetin",
        ["projects.new_project"]          = "Yeni Proje",
        ["projects.detail_btn"]           = "Detay",
        ["projects.title_label"]          = "Projeler",
        ["projects.no_description"]       = "Açıklama yok",
        ["projects.tasks_completed"]      = "{0}/{1} görev tamamlandı",
        ["projects.task_count"]           = "{0} Görev",

        // Tasks — C# badge keys
        ["tasks.subtitle_label"] = "Görevlerinizi takip edin",
        ["tasks.new_task"]       = "Yeni Görev",
        ["tasks.title_label"]    = "Görevler",
        ["tasks.unknown_project"]= "Bilinmeyen Proje",
        ["tasks.unknown_status"] = "Bilinmiyor",

        // Activity Categories — C# code-behind keys
        ["category.focus"]      = "Odak",
        ["category.distraction"]= "Dikkat Dağıtıcı",
        ["category.neutral"]    = "Tarafsız",
        ["category.idle"]       = "Boşta",

        // Reports — C# badge keys
        ["reports.title_label"]          = "Raporlar",
        ["reports.subtitle_label"]       = "Haftalık performans özeti",
        ["reports.this_week_focus"]      = "Bu Hafta Odak",
        ["reports.this_week_sessions"]   = "Bu Hafta Oturum",
        ["reports.daily_average"]        = "Günlük Ortalama",
        ["reports.focus_score_trend"]    = "Focus Score Trendi (7 Gün)",
        ["reports.hourly_activity"]      = "Saatlik Aktivite (Bu Hafta)",
        ["reports.heatmap_empty"]        = "Boş",
        ["reports.heatmap_dense"]        = "Yoğun",
        ["reports.category_dist"]        = "Kategori Dağılımı",
        ["reports.top_apps_week"]        = "En Çok Kullanılan (Bu Hafta)",
        ["reports.insights"]             = "Haftalık Öngörüler",
        ["reports.peak_hour"]            = "⏰ En Verimli Saat",
        ["reports.longest_block"]        = "🔥 En Uzun Odak Bloğu",
        ["reports.weekly_avg_score"]     = "📊 Haftalık Ortalama Skor",
        ["reports.peak_hour_sub"]        = "Bu saatte {0} odak süresi var",
        ["reports.no_data_yet"]          = "Henüz yeterli veri yok",
        ["reports.no_sessions_yet"]      = "Henüz oturum yok",
        ["reports.weekly_status_great"]  = "Harika bir hafta! 🎉",
        ["reports.weekly_status_good"]   = "İyi gidiyorsun, devam et",
        ["reports.weekly_status_improve"]= "Odaklanmayı artırabilirsin",
        ["reports.collecting_data"]      = "Veri toplanıyor",

        // Common — C#
        ["common.cancel"]  = "İptal",
        ["common.add"]     = "Ekle",

        // Sprint Dialog — C#
        ["sprint.dialog_title"]        = "Yeni Sprint",
        ["sprint.name_label"]          = "Sprint adı",
        ["sprint.name_placeholder"]    = "örn: Sprint 1 — iOS Release",
        ["sprint.duration_label"]      = "Süre",
        ["sprint.dur_1week"]           = "1 hafta",
        ["sprint.dur_2week"]           = "2 hafta",
        ["sprint.dur_3week"]           = "3 hafta",
        ["sprint.dur_custom"]          = "Özel",
        ["sprint.start_date"]          = "Başlangıç tarihi",
        ["sprint.end_date"]            = "Bitiş tarihi",
        ["sprint.goal_hours_label"]    = "Hedef odak saati",
        ["sprint.goal_hours_unit"]     = "saat",
        ["sprint.goal_desc_label"]     = "Sprint hedefi",
        ["sprint.goal_placeholder"]    = "Bu sprint ne için? (isteğe bağlı)",
        ["sprint.create_btn"]          = "Sprint Oluştur",
        ["sprint.error_name_required"] = "Sprint adı zorunludur.",
        ["sprint.error_goal_invalid"]  = "Geçerli bir saat sayısı girin.",
        ["sprint.error_date_order"]    = "Bitiş tarihi başlangıçtan sonra olmalı.",
        ["common.detail"]              = "Detay",
        ["common.settings_btn"]        = "⚙ Ayarlar",
        ["common.refresh_btn"]         = "Yenile",
        ["common.delete_btn"]          = "Sil",

        // Settings page
        ["settings.title"] = "Uygulama Ayarları",
        ["settings.subtitle"] = "Hesap, dil ve kategori tercihleri",
        ["settings.activity_overlay_subtitle"] = "Günlük odak hedefi ve uygulama geçişi uyarısı",
        ["settings.categories_save"] = "Kategorileri kaydet",
        ["settings.daily_goal"] = "Günlük Odak Hedefi",
        ["settings.app_categories"] = "Uygulama Kategorileri",
        ["settings.app_categories_hint"] = "Takip edilen uygulamalara kategori ata",
        ["settings.app_categories_empty"] = "Henüz takip edilen uygulama yok",
        ["settings.language"] = "Dil",
        ["settings.save"] = "Kaydet",
        ["settings.goal_streak_hint"] = "{0} gün seri 🔥",
        ["settings.smart_switch_section"] = "Uygulama geçişi uyarısı",
        ["settings.smart_switch_enable"] = "Çok sık uygulama değiştirince uyar",
        ["settings.smart_switch_threshold"] = "Uyarı eşiği",
        ["settings.smart_switch_window"] = "Sayım penceresi",
        ["settings.smart_switch_hint"] = "Örn. geliştirici iş akışında Cursor, Chrome, Visual Studio arasında sık geçiş normal olabilir; eşiği yükseltin veya kapatın.",
        ["settings.smart_switch_threshold_item"] = "{0}+ geçiş",
        ["settings.smart_switch_window_item"] = "Son {0} dk",

        // Calendar — tab subtitles
        ["calendar.daily_detail_subtitle"]             = "Günlük detaylı oturum listesi",
        ["calendar.weekly_summary_subtitle"]           = "Haftalık özet ve performans",
        ["calendar.monthly_distribution_subtitle"]     = "Aylık oturum dağılımı",
        ["calendar.focus_session"]                     = "Odak oturumu",
        ["calendar.break_session"]                     = "Mola",
        ["calendar.app_usage"]                         = "Uygulama kullanımı",
        ["calendar.activity_tracking_label"]           = "{0} — aktivite takibi",
        ["calendar.category_records"]                  = "Kategori: {0} · {1} kayıt",
        ["calendar.no_records_title"]                  = "Bu gün için kayıt yok",
        ["calendar.no_records_desc"]                   = "Zamanlayıcıdan odak başlatın veya Aktivite sekmesinde takibi açın.",
        ["calendar.pomodoro_sessions"]                 = "{0} pomodoro oturumu",
        ["calendar.top_app"]                           = "uygulama: {0} ({1})",
        ["calendar.focus_break_summary"]               = "{0} {2} odak · {1} {2} mola",
        ["calendar.focus_break_activity_summary"]      = "{0} {3} odak · {1} {3} mola · {2} aktivite",

        // Pomodoro — Activity Tracking Setup
        ["activity_setup.title"]            = "Aktivite Takibini Başlat",
        ["activity_setup.subtitle"]         = "Takip tercihlerini belirle",
        ["activity_setup.break_reminder"]   = "Mola Hatırlatıcısı",
        ["activity_setup.break_reminder_desc"] = "Uzun süre aynı uygulamada kaldığında ekrana uyarı gelsin mi?",
        ["activity_setup.alert_off"]        = "Kapalı",
        ["activity_setup.alert_summary_off"] = "Mola hatırlatıcısı kapalı",
        ["activity_setup.alert_summary_every"] = "Her {0} dakikada bir mola hatırlatıcısı gelecek",
        ["activity_setup.start_tracking"]   = "Takibi Başlat",

        // Pomodoro — Setup modal advanced options
        ["setup.hard_block"]         = "Hard Block Modu",
        ["setup.hard_block_desc"]    = "Dikkat dağıtıcılar oturum süresince otomatik kapatılır",
        ["setup.adaptive_hint"]      = "Verilerinize Göre Öneri",
        ["setup.collecting_data"]    = "Veriler toplanıyor...",
        ["setup.adaptive_more_data"] = "Daha fazla oturum tamamladıkça öneri gelecek.",
        ["setup.adaptive_recommendation"] = "Son 7 günde ortalama {0} {2} odaklandın -> {1} {2} öneriyorum.",

        // Insight messages
        ["insight.not_enough_data"]    = "Yeterli veri yok henüz.",
        ["insight.distraction_switches"] = "Dikkat dağıtıcılara {0} geçiş yaptın. Onları kapat!",
        ["insight.focus_great"]        = "Harika! Zamanının %{0}'ı odak uygulamalarında geçti.",
        ["insight.app_switches"]       = "Bugün {0} kez uygulama değiştirdin. Bir uygulamada kal.",
        ["insight.focus_low"]          = "Odak süresi düşük. Dikkat dağıtıcıları kapat.",
        ["insight.focus_medium"]       = "Odak oranın %{0}. Biraz daha odaklanabilirsin.",

        // Break window tips
        ["setup.deep_work"]     = "Derin Çalışma Modu",
        ["setup.deep_work_desc"]= "Bildirimler susturulur, sadece odaklanırsın",
        ["break.tip_close_eyes"]  = "Gözlerini kapatabilirsin 👁\uFE0F",
        ["break.tip_breathe"]     = "Derin nefes al, rahatla 🌬\uFE0F",
        ["break.tip_drink_water"] = "Biraz su iç 💧",
        ["break.tip_look_far"]    = "Uzağa bak, gözlerini dinlendir 🌿",
        ["break.tip_stretch"]     = "Omuzlarını gerin, hafifçe esne 🧘",
        ["break.tip_walk"]        = "Ayağa kalk, kısa bir yürüyüş yap 🚶",
        ["break.tip_wrists"]      = "Ellerin ve bileklerini gerdirmeyi dene 🤲",
        ["break.finished_tip"]    = "Mola bitti! Hazır hissediyorsan devam edebilirsin 💪",

        // Break
        ["break.continue"]      = "Devam Et →",

        // Reminder modal
        ["reminder.title"]         = "Hızlı Anımsatıcı",
        ["reminder.placeholder"]   = "Ne hatırlatayım?",
        ["reminder.when"]          = "NE ZAMAN?",
        ["reminder.no_time"]       = "Süre seçilmedi",
        ["reminder.select_time"]   = "⚠ Bir süre seçin",
        ["reminder.badge"]         = "🕐  {0} içinde hatırlatılacak",
        ["reminder.fire_at"]       = "🕐 {0} — {1} {2} sonra",
        ["reminder.confirm"]       = "Hatırlatıcı Kur",
        ["reminder.update"]        = "Hatırlatıcıyı Güncelle",
        ["reminder.add"]           = "🔔 Anımsatıcı Ekle",

        // Notes
        ["notes.title"]       = "Hızlı Notlar",
        ["notes.add"]         = "📝 Not Ekle",
        ["notes.prompt"]      = "Not içeriği",
        ["notes.updated_at"]  = "🕓 Son güncelleme: {0}",
    };

    /// <summary>
    /// English table, read whenever the language is not Tr. Keys are matched with the default
    /// case-sensitive ordinal comparer, so "Nav.Timer" does not find "nav.timer". Get never falls
    /// back from one table to the other, so a key added to only one table shows up as the raw key
    /// in the other language. Both tables use the indexer-initializer form, so a key written twice
    /// keeps its last value instead of throwing. For example, "tasks.title_label" yields "Tasks"
    /// here and "Görevler" in the Turkish table.
    /// </summary>
    private static readonly Dictionary<string, string> En = new()
    {
        ["nav.dashboard"]   = "Dashboard",
        ["nav.timer"]       = "Timer",
        ["nav.activity"]    = "Activity",
        ["nav.calendar"]    = "Calendar",
        ["nav.projects"]    = "Projects",
        ["nav.tasks"]       = "Tasks",
        ["nav.reports"]     = "Reports",
        ["nav.integrations"]= "Integrations",
        ["nav.workspace"]   = "Workspace",
        ["nav.settings"]    = "Settings",
        ["nav.settings_page_title"] = "App Settings",
        ["nav.settings_page_subtitle"] = "Manage account and app preferences",
        ["nav.settings_account"] = "Account",
        ["workspace.title"]        = "Workspace",
        ["workspace.subtitle"]     = "Team focus tracking",
        ["workspace.create_title"] = "Set Up Workspace",
        ["workspace.create_desc"]  = "Invite your team and track everyone's focus time and score.",
        ["workspace.create_btn"]   = "Set Up Workspace",
        ["workspace.members"]      = "Team Status",
        ["workspace.invite"]       = "+ Invite Member",
        ["workspace.refresh"]      = "↺ Refresh",
        ["workspace.departments"]  = "Departments",
        ["workspace.add_dept"]     = "+ Add Department",
        ["workspace.role_owner"]   = "OWNER",
        ["workspace.role_admin"]   = "ADMIN",
        ["workspace.role_member"]  = "MEMBER",
        ["workspace.plan_team"]    = "TEAM",
        ["workspace.plan_business"]= "BUSINESS",
        ["workspace.no_data"]      = "No data yet",
        ["workspace.today"]        = "today",
        ["workspace.member_count"] = "{0} members",
        ["workspace.avg_score"]    = "Avg. {0}",
        ["workspace.active_since"] = "{0} {1}+",
        ["workspace.invite_sent"]  = "✉ Invite sent → {0}",
        ["workspace.invite_failed"]= "⚠ Invite failed ({0})",
        ["workspace.invite_dialog"]= "Member email",
        ["workspace.dept_dialog"]  = "Department name",
        ["workspace.sprint_label"] = "Sprint Goal",
        ["workspace.new_sprint"]   = "+ New Sprint",
        ["workspace.sprint_days_left"] = "days left",
        ["workspace.sprint_no_active"] = "No active sprint yet.",
        ["workspace.sprint_contribution"] = "Member contribution",
        ["workspace.sprint_goal_prefix"] = "goal",
        ["workspace.sprint_forecast_on_track"] = "At this pace, sprint total is about {0}h {1}m and you should exceed the goal.",
        ["workspace.sprint_forecast_off_track"] = "At this pace, sprint total is about {0}h {1}m; goal is at risk.",
        ["workspace.sprint_forecast_on_track_units"] = "At this pace, sprint total is about {0} {1} {2} {3} and you should exceed the goal.",
        ["workspace.sprint_forecast_off_track_units"] = "At this pace, sprint total is about {0} {1} {2} {3}; goal is at risk.",
        ["workspace.org_name_dialog"] = "Workspace name",
        ["workspace.online_now"]   = "Online Now",
        ["workspace.active_now"]   = "● active",
        ["workspace.last_seen"]    = "Last:",
        ["workspace.never_seen"]   = "Never active",
        ["workspace.working"]      = "Working",
        ["workspace.offline"]      = "Offline",
        ["workspace.updated"]      = "Updated:",
        ["workspace.leaderboard_week"] = "This Week Ranking",
        ["workspace.leaderboard_month"]= "This Month Ranking",
        ["workspace.active_days"]  = "days active",
        ["workspace.leaderboard_week_btn"] = "Week",
        ["workspace.leaderboard_month_btn"]= "Month",

        ["app.subtitle"]    = "Focus & Productivity",
        ["app.about_toast"] = "Peltetra v1.0 — focus tracking app",
        ["app.about_menu"]  = "About Peltetra",
        ["app.quit_menu"]   = "Quit",

        ["dashboard.title"]          = "Dashboard",
        ["dashboard.subtitle"]       = "Today's overview",
        ["dashboard.focus_time"]     = "Focus Time",
        ["dashboard.break_time"]     = "Break Time",
        ["dashboard.session_count"]  = "Sessions",
        ["dashboard.top_apps"]       = "Top Apps",
        ["dashboard.tracked_apps"]   = "apps",
        ["dashboard.recent_sessions"]= "Recent Sessions",

        ["timer.title"]       = "Timer",
        ["timer.subtitle"]    = "Pomodoro focus session",
        ["timer.ready"]       = "Ready?",
        ["timer.focus"]       = "Focus!",
        ["timer.start"]       = "Start",
        ["timer.stop"]        = "Stop",
        ["timer.phase_focus"] = "FOCUS",
        ["timer.phase_break"] = "BREAK",
        ["timer.cycle"]       = "Cycle",
        ["timer.rest"]        = "Take a rest...",

        ["setup.title"]         = "Start Focusing",
        ["setup.subtitle"]      = "Configure Pomodoro settings",
        ["setup.work"]          = "Work",
        ["setup.break"]         = "Break",
        ["setup.cycles"]        = "Cycles",
        ["setup.total_time"]    = "Total Time",
        ["setup.goal_label"]    = "What's your goal for this session?",
        ["setup.goal_placeholder"] = "E.g.: Finish report, refactor code...",
        ["setup.project_toggle"] = "Select Project & Task (Optional)",
        ["setup.project_toggle_closed"] = "Select Project & Task (Optional) ▸",
        ["setup.project_toggle_open"] = "Select Project & Task (Optional) ▾",
        ["setup.project"]       = "Project",
        ["setup.task"]          = "Task",
        ["setup.cancel"]        = "Cancel",
        ["setup.confirm"]       = "Start Focusing",

        ["activity.title"]          = "Activity Tracking",
        ["activity.subtitle"]       = "App usage details",
        ["activity.focus_score"]    = "Focus Score",
        ["activity.current_app"]    = "Current App",
        ["activity.tracking"]       = "Start Tracking",
        ["activity.stop_tracking"]  = "Stop Tracking",
        ["activity.alert_threshold"]= "Alert Threshold (min)",
        ["activity.today_usage"]    = "Today's Usage",
        ["activity.summary"]        = "Summary",
        ["activity.detail"]         = "Detail",
        ["activity.break_required"] = "Break needed: {0}",
        ["activity.categories_nav_hint"] =
            "To categorize tracked apps, open Settings in the left sidebar.",

        ["alert.break_time_title"]       = "Break Time!",
        ["alert.distraction_detected_title"] = "Distraction Detected",
        ["alert.focus_broken_title"]     = "Focus Broken",
        ["alert.active_app_sub"]         = "active app",
        ["alert.continuous_sub"]         = "continuous",
        ["alert.detected_sub"]           = "detected",
        ["alert.last_10_min_sub"]        = "last 10 min",
        ["alert.smart_switch_window_badge"] = "last {0} min",
        ["alert.distraction_label"]      = "distraction",
        ["alert.distraction_sub"]        = "distraction",
        ["alert.app_opened_sub"]         = "app opened",
        ["alert.understood"]             = "Got it",
        ["alert.take_break"]             = "Take Break 🌙",
        ["alert.continue_anyway"]        = "Continue Anyway",
        ["alert.going_back"]             = "Going Back 🎯",
        ["alert.smart_switch_count"]     = "You switched apps {0}x in the last {1} minutes",

        ["calendar.title"]   = "Calendar",
        ["calendar.subtitle"]= "Session history",
        ["calendar.daily"]   = "Daily",
        ["calendar.weekly"]  = "Weekly",
        ["calendar.monthly"] = "Monthly",

        ["projects.title"]    = "Projects",
        ["projects.subtitle"] = "Project management",
        ["projects.add"]      = "New Project",
        ["projects.name"]     = "Project Name",
        ["projects.description"] = "Description",
        ["projects.add_btn"]  = "Add",

        ["tasks.title"]       = "Tasks",
        ["tasks.subtitle"]    = "Task management",
        ["tasks.add"]         = "New Task",
        ["tasks.title_label"] = "Task Title",

        ["reports.title"]          = "Reports",
        ["reports.subtitle"]       = "Weekly performance",
        ["reports.daily_breakdown"]= "Daily Breakdown",
        ["reports.weekly_apps"]    = "Weekly Apps",

        ["reports.email_section_title"] = "Email report",
        ["reports.email_hint"] =
            "Send this week’s summary (focus time, app usage, session log) as HTML to your login email. The API must have SMTP configured.",
        ["reports.email_send"] = "Email me this report",
        ["reports.email_sending"] = "Sending…",
        ["reports.email_sent"] = "Report sent. Check your inbox.",
        ["reports.email_failed"] = "Could not send",
        ["reports.email_need_login"] = "Sign in to your account first.",
        ["reports.email_premium_required"] = "Email reports require the premium entitlement.",

        ["integrations.title"]          = "Integrations",
        ["integrations.subtitle"]       = "External service connections",
        ["integrations.connected"]      = "Connected",
        ["integrations.not_connected"]  = "Not connected",
        ["integrations.github_connect"] = "Connect with GitHub",
        ["integrations.github_pat_label"]= "Personal Access Token (PAT)",
        ["integrations.sync"]           = "↺ Refresh",
        ["integrations.disconnect"]     = "Disconnect",
        ["integrations.import_issues"]  = "Import Issues",
        ["integrations.import_tickets"] = "Import Tickets",
        ["integrations.jira_site_url"]  = "Site URL",
        ["integrations.jira_email"]     = "Email",
        ["integrations.jira_api_token"] = "API Token",
        ["integrations.github_help_title"] = "🔑 How to get a GitHub PAT?",
        ["integrations.github_help_body"]  =
            "1. github.com → Profile photo → Settings\n2. Scroll down → Developer settings\n3. Personal access tokens → Tokens (classic)\n4. Generate new token (classic) → check repo and read:user\n5. Paste the generated ghp_... token here",
        ["integrations.github_error_bad_credentials"] = "⚠ GitHub authentication failed. PAT is invalid or expired.",
        ["integrations.github_error_forbidden"] = "⚠ GitHub access denied. Check token permissions.",
        ["integrations.github_error_status"] = "⚠ GitHub error ({0})",
        ["integrations.github_error_generic"] = "⚠ GitHub connection error",
        ["integrations.jira_help_title"] = "🔑 How to get a Jira API Token?",
        ["integrations.jira_help_body"]  =
            "1. id.atlassian.com/manage-profile/security/api-tokens\n2. Create API token → name it → copy\n3. Site URL: yourcompany.atlassian.net\n4. Email: your Atlassian account email\n5. Token: paste the value here",

        ["integrations.sync_all"]        = "Sync All",
        ["integrations.add"]             = "Add Integration",
        ["integrations.add_panel_title"] = "Add Integration",
        ["integrations.type"]            = "Service Type",
        ["integrations.name"]            = "Name",
        ["integrations.api_key"]         = "API Key / PAT",
        ["integrations.base_url"]        = "Base URL",
        ["integrations.email"]           = "Email",

        ["session.sign_in"]              = "Sign in",
        ["session.sign_out"]             = "Sign out",
        ["session.signed_out_hint"]      = "Sign in to your account, or refresh session in dev mode.",
        ["session.premium_title"]        = "Premium feature",
        ["session.premium_message"]      = "This section requires a subscription. Sign in or upgrade on the web.",
        ["session.upgrade_web"]          = "Upgrade on web",
        ["session.back"]                 = "Back",

        ["mini.focus_remaining"]  = "FOCUS TIME REMAINING",
        ["mini.break_remaining"]  = "BREAK TIME REMAINING",
        ["mini.work_hours"]       = "WORK HOURS",
        ["mini.percent_day"]      = "PERCENT OF DAY",
        ["mini.open_dashboard"]   = "Open Dashboard",
        ["mini.pause_tracking"]   = "Pause Tracking",
        ["mini.resume_tracking"]  = "Resume Tracking",
        ["mini.start_focus"]      = "Start Focus",
        ["mini.take_break"]       = "Take a Break",
        ["mini.stop_timer"]       = "Stop Timer",
        ["mini.quit"]             = "Quit Peltetra",
        ["mini.quick_focus"]      = "Quick Focus",
        ["mini.break_label"]      = "Break",
        ["mini.rest"]             = "Rest ☕",

        ["common.refresh"]      = "Refresh",
        ["common.delete"]       = "Delete",
        ["common.save"]         = "Save",
        ["common.back"]         = "← Go Back",
        ["common.open_browser"] = "Open in Browser",
        ["common.focus_btn"]    = "Focus",
        ["common.sync_now"]     = "Sync Now",
        ["common.language"]     = "Language",
        ["common.today"]        = "Today",
        ["common.local"]        = "Local",
        ["time.min"]            = "min",
        ["time.hour"]           = "hr",
        ["time.hour_short"]     = "h",
        ["time.sessions"]       = "sessions",

        // Dashboard — C# code-behind keys
        ["dashboard.focus_time_label"]      = "Focus Time",
        ["dashboard.break_time_label"]      = "Break Time",
        ["dashboard.sessions_label"]        = "Sessions",
        ["dashboard.tracked_label"]         = "Tracked",
        ["dashboard.today_score"]           = "today's score",
        ["dashboard.daily_goal"]            = "Daily Goal",
        ["dashboard.day_streak"]            = "days in a row",
        ["dashboard.streak"]                = "Streak",
        ["dashboard.top_apps_title"]        = "Top Apps",
        ["dashboard.recent_sessions_title"] = "Recent Sessions",
        ["dashboard.pending_reminders"]     = "Pending Reminders",
        ["dashboard.tracked_count"]         = "{0} apps",
        ["dashboard.goal_reached"]          = "✅ Goal reached!",
        ["dashboard.goal_remaining"]        = "{0} {1} left",

        // Activity — C# code-behind keys
        ["activity.focus_score_label"]      = "Focus Score",
        ["activity.daily_label"]            = "DAILY",
        ["activity.currently_active"]       = "Currently active",
        ["activity.real_focus"]             = "Real Focus",
        ["activity.focus_apps_desc"]        = "time in focus apps",
        ["activity.distraction_label"]      = "Distraction",
        ["activity.times"]                  = "times",
        ["activity.distraction_switch_desc"] = "switches to distractions",
        ["activity.smart_insight"]          = "Smart Insight",
        ["activity.todays_usage"]           = "Today's Usage",
        ["activity.opened_count"]           = "Opened {0} times",
        ["activity.settings_btn"]           = "⚙ Settings",

        // Timer — C# badge keys
        ["timer.title_label"]    = "Timer",
        ["timer.subtitle_label"] = "Pomodoro focus session",

        // Activity — title/subtitle badge keys (C#)
        ["activity.title_label"]    = "Activity Tracking",
        ["activity.subtitle_label"] = "Track your app usage",

        // Calendar — C# badge keys
        ["calendar.title_label"]    = "Calendar",
        ["calendar.subtitle_label"] = "Browse session history",
        ["calendar.daily_tab"]      = "Daily",
        ["calendar.weekly_tab"]     = "Weekly",
        ["calendar.monthly_tab"]    = "Monthly",

        // Projects — C# badge keys
        ["projects.subtitle_label"]       = "Manage your projects",
        ["projects.new_project"]          = "New Project",
        ["projects.detail_btn"]           = "Detail",
        ["projects.title_label"]          = "Projects",
        ["projects.no_description"]       = "No description",
        ["projects.tasks_completed"]      = "{0}/{1} tasks completed",
        ["projects.task_count"]           = "{0} Tasks",

        // Tasks — C# badge keys
        ["tasks.subtitle_label"] = "Track your tasks",
        ["tasks.new_task"]       = "New Task",
        ["tasks.title_label"]    = "Tasks",
        ["tasks.unknown_project"]= "Unknown Project",
        ["tasks.unknown_status"] = "Unknown",

        // Activity Categories — C# code-behind keys
        ["category.focus"]      = "Focus",
        ["category.distraction"]= "Distraction",
        ["category.neutral"]    = "Neutral",
        ["category.idle"]       = "Idle",

        // Reports — C# badge keys
        ["reports.title_label"]          = "Reports",
        ["reports.subtitle_label"]       = "Weekly performance summary",
        ["reports.this_week_focus"]      = "This Week Focus",
        ["reports.this_week_sessions"]   = "This Week Sessions",
        ["reports.daily_average"]        = "Daily Average",
        ["reports.focus_score_trend"]    = "Focus Score Trend (7 Days)",
        ["reports.hourly_activity"]      = "Hourly Activity (This Week)",
        ["reports.heatmap_empty"]        = "Empty",
        ["reports.heatmap_dense"]        = "Dense",
        ["reports.category_dist"]        = "Category Distribution",
        ["reports.top_apps_week"]        = "Top Apps (This Week)",
        ["reports.insights"]             = "Weekly Insights",
        ["reports.peak_hour"]            = "⏰ Peak Hour",
        ["reports.longest_block"]        = "🔥 Longest Focus Block",
        ["reports.weekly_avg_score"]     = "📊 Weekly Average Score",
        ["reports.peak_hour_sub"]        = "There is {0} of focus time in this hour",
        ["reports.no_data_yet"]          = "Not enough data yet",
        ["reports.no_sessions_yet"]      = "No sessions yet",
        ["reports.weekly_status_great"]  = "Great week! 🎉",
        ["reports.weekly_status_good"]   = "You're doing well, keep going",
        ["reports.weekly_status_improve"]= "You can improve your focus",
        ["reports.collecting_data"]      = "Collecting data",

        // Common — C#
        ["common.cancel"]  = "Cancel",
        ["common.add"]     = "Add",

        // Sprint Dialog — C#
        ["sprint.dialog_title"]        = "New Sprint",
        ["sprint.name_label"]          = "Sprint name",
        ["sprint.name_placeholder"]    = "e.g. Sprint 1 — iOS Release",
        ["sprint.duration_label"]      = "Duration",
        ["sprint.dur_1week"]           = "1 week",
        ["sprint.dur_2week"]           = "2 weeks",
        ["sprint.dur_3week"]           = "3 weeks",
        ["sprint.dur_custom"]          = "Custom",
        ["sprint.start_date"]          = "Start date",
        ["sprint.end_date"]            = "End date",
        ["sprint.goal_hours_label"]    = "Goal focus hours",
        ["sprint.goal_hours_unit"]     = "hours",
        ["sprint.goal_desc_label"]     = "Sprint goal",
        ["sprint.goal_placeholder"]    = "What is this sprint for? (optional)",
        ["sprint.create_btn"]          = "Create Sprint",
        ["sprint.error_name_required"] = "Sprint name is required.",
        ["sprint.error_goal_invalid"]  = "Please enter a valid number of hours.",
        ["sprint.error_date_order"]    = "End date must be after start date.",
        ["common.detail"]              = "Detail",
        ["common.settings_btn"]        = "⚙ Settings",
        ["common.refresh_btn"]         = "Refresh",
        ["common.delete_btn"]          = "Delete",

        // Settings page
        ["settings.title"] = "App Settings",
        ["settings.subtitle"] = "Account, language, and category preferences",
        ["settings.activity_overlay_subtitle"] = "Daily focus goal and app-switch alert",
        ["settings.categories_save"] = "Save categories",
        ["settings.daily_goal"] = "Daily Focus Goal",
        ["settings.app_categories"] = "App Categories",
        ["settings.app_categories_hint"] = "Assign categories to tracked apps",
        ["settings.app_categories_empty"] = "No tracked apps yet",
        ["settings.language"] = "Language",
        ["settings.save"] = "Save",
        ["settings.goal_streak_hint"] = "{0} day streak 🔥",
        ["settings.smart_switch_section"] = "App switch alert",
        ["settings.smart_switch_enable"] = "Warn when switching apps very often",
        ["settings.smart_switch_threshold"] = "Alert threshold",
        ["settings.smart_switch_window"] = "Rolling window",
        ["settings.smart_switch_hint"] = "For example, jumping between Cursor, Chrome, and Visual Studio is normal; raise the threshold or turn the alert off.",
        ["settings.smart_switch_threshold_item"] = "{0}+ switches",
        ["settings.smart_switch_window_item"] = "Last {0} min",

        // Calendar — tab subtitles
        ["calendar.daily_detail_subtitle"]             = "Detailed daily session list",
        ["calendar.weekly_summary_subtitle"]           = "Weekly summary and performance",
        ["calendar.monthly_distribution_subtitle"]     = "Monthly session distribution",
        ["calendar.focus_session"]                     = "Focus session",
        ["calendar.break_session"]                     = "Break",
        ["calendar.app_usage"]                         = "App usage",
        ["calendar.activity_tracking_label"]           = "{0} — activity tracking",
        ["calendar.category_records"]                  = "Category: {0} · {1} records",
        ["calendar.no_records_title"]                  = "No records for this day",
        ["calendar.no_records_desc"]                   = "Start focus from the Timer or enable tracking in Activity.",
        ["calendar.pomodoro_sessions"]                 = "{0} pomodoro sessions",
        ["calendar.top_app"]                           = "app: {0} ({1})",
        ["calendar.focus_break_summary"]               = "{0} {2} focus · {1} {2} break",
        ["calendar.focus_break_activity_summary"]      = "{0} {3} focus · {1} {3} break · {2} activity",

        // Pomodoro — Activity Tracking Setup
        ["activity_setup.title"]            = "Start Activity Tracking",
        ["activity_setup.subtitle"]         = "Set your tracking preferences",
        ["activity_setup.break_reminder"]   = "Break Reminder",
        ["activity_setup.break_reminder_desc"] = "Show an alert when you stay in the same app for too long?",
        ["activity_setup.alert_off"]        = "Off",
        ["activity_setup.alert_summary_off"] = "Break reminder is off",
        ["activity_setup.alert_summary_every"] = "You will get a break reminder every {0} minutes",
        ["activity_setup.start_tracking"]   = "Start Tracking",

        // Pomodoro — Setup modal advanced options
        ["setup.hard_block"]         = "Hard Block Mode",
        ["setup.hard_block_desc"]    = "Distractions are automatically closed during the session",
        ["setup.adaptive_hint"]      = "Suggestion Based on Your Data",
        ["setup.collecting_data"]    = "Collecting data...",
        ["setup.adaptive_more_data"] = "Complete a few more sessions to get recommendations.",
        ["setup.adaptive_recommendation"] = "Your average focus in the last 7 days is {0} {2} -> recommended {1} {2}.",

        // Insight messages
        ["insight.not_enough_data"]    = "Not enough data yet.",
        ["insight.distraction_switches"] = "You switched to distractions {0} times. Close them!",
        ["insight.focus_great"]        = "Great! %{0} of your time was spent in focus apps.",
        ["insight.app_switches"]       = "You switched apps {0} times today. Stay in one app.",
        ["insight.focus_low"]          = "Low focus time. Close distractions.",
        ["insight.focus_medium"]       = "Your focus rate is %{0}. You can focus a bit more.",

        // Break window tips
        ["setup.deep_work"]     = "Deep Work Mode",
        ["setup.deep_work_desc"]= "Notifications are silenced so you can fully focus",
        ["break.tip_close_eyes"]  = "Close your eyes for a moment 👁\uFE0F",
        ["break.tip_breathe"]     = "Take a deep breath and relax 🌬\uFE0F",
        ["break.tip_drink_water"] = "Drink some water 💧",
        ["break.tip_look_far"]    = "Look far away to rest your eyes 🌿",
        ["break.tip_stretch"]     = "Stretch your shoulders gently 🧘",
        ["break.tip_walk"]        = "Stand up and take a short walk 🚶",
        ["break.tip_wrists"]      = "Stretch your hands and wrists 🤲",
        ["break.finished_tip"]    = "Break is over! Continue when you feel ready 💪",

        // Break
        ["break.continue"]      = "Continue →",

        // Reminder modal
        ["reminder.title"]         = "Quick Reminder",
        ["reminder.placeholder"]   = "What should I remind you?",
        ["reminder.when"]          = "WHEN?",
        ["reminder.no_time"]       = "No time selected",
        ["reminder.select_time"]   = "⚠ Please choose a duration",
        ["reminder.badge"]         = "🕐  Will remind in {0}",
        ["reminder.fire_at"]       = "🕐 {0} — in {1} {2}",
        ["reminder.confirm"]       = "Set Reminder",
        ["reminder.update"]        = "Update Reminder",
        ["reminder.add"]           = "🔔 Add Reminder",

        // Notes
        ["notes.title"]       = "Quick Notes",
        ["notes.add"]         = "📝 Add Note",
        ["notes.prompt"]      = "Note content",
        ["notes.updated_at"]  = "🕓 Last updated: {0}",
    };

    /// <summary>
    /// Looks up one UI string for the current language. It does not cache the result, so calling it
    /// again after LanguageChanged gives text in the new language. Example: Get("nav.timer")
    /// returns "Zamanlayıcı" when the language is Tr and "Timer" when it is En. Get("nav.unknown")
    /// returns "nav.unknown" in either language. A null key makes the dictionary lookup throw
    /// ArgumentNullException rather than return anything.
    /// </summary>
    public static string Get(string key)
    {
        // Picks the table on every call. Any language other than Tr reads the English table, so a
        // change to _current takes effect on the very next call without rebuilding anything.
        var dict = _current == Language.Tr ? Tr : En;
        // A missing key is returned verbatim instead of an empty string or an exception, which
        // leaves gaps visible as dotted keys in the UI. Values are returned as stored, numbered
        // placeholders included; filling them is left to the caller. The two languages may place
        // the placeholders in different orders. The Turkish switch-count text puts {1} before {0}
        // while the English one uses {0} first, and "calendar.focus_break_summary" uses {2} twice.
        // Each index must therefore mean the same value in both tables.
        return dict.TryGetValue(key, out var val) ? val : key;
    }

    /// <summary>
    /// Short alias with identical behaviour: same table choice, same fallback to the key, and no
    /// placeholder formatting.
    /// </summary>
    public static string T(string key) => Get(key);

    /// <summary>
    /// Changes the language for the whole process, persists it and notifies listeners, in that
    /// order. Calling it with the language already in use does nothing at all, so it cannot be used
    /// to force listeners to refresh.
    /// </summary>
    public static void SetLanguage(Language lang)
    {
        // Early exit when nothing changes. No file write and no LanguageChanged happen, so
        // repeated clicks on an already selected language cause no disk traffic or UI rebuild.
        if (_current == lang) return;
        // Assigned before saving and before raising the event, so any handler that calls Get
        // during LanguageChanged already receives text in the new language.
        _current = lang;
        // Failures inside SavePreference are swallowed, so a failed write does not stop the event
        // from firing. The session keeps the new language, but the next launch reloads whatever
        // the file still holds, or falls back to English if there is no file.
        SavePreference(lang);
        // Notification comes last, after both the in-memory change and the save attempt, so
        // listeners never see an old Current value.
        LanguageChanged?.Invoke();
    }

    /// <summary>
    /// Flips between the two languages. Because the flip always produces the other value, each call
    /// passes SetLanguage's equality check and therefore always saves and raises LanguageChanged.
    /// </summary>
    public static void Toggle()
    {
        // Example: when the language is Tr this calls SetLanguage(En); when it is En it calls
        // SetLanguage(Tr). Calling Toggle twice returns to the starting language and writes the
        // file twice.
        SetLanguage(_current == Language.Tr ? Language.En : Language.Tr);
    }

    /// <summary>
    /// Restores the saved language from the settings file. It assigns _current directly instead of
    /// going through SetLanguage, so it neither rewrites the file nor raises LanguageChanged. Text
    /// fetched before this call stays in the old language until something else triggers a refresh.
    /// </summary>
    public static void LoadPreference()
    {
        // Every failure is caught and ignored, including a missing folder, denied access,
        // malformed JSON or unexpected value types. In each case _current keeps whatever value it
        // had before the call.
        try
        {
            // Uses the same path SavePreference writes to, so a value saved by SetLanguage in one
            // run is found here in the next.
            var path = GetSettingsPath();
            // No file yet, as on a first run before any language change, means no stored choice.
            // The method returns early and leaves the current language, English by default, in
            // place.
            if (!File.Exists(path)) return;
            // Reads the whole file as text. An I/O or access error here is caught by the enclosing
            // try and leaves the language unchanged.
            var json = File.ReadAllText(path);
            // Expects a JSON object whose values are all strings. A number, boolean, array or
            // nested object anywhere in it makes the deserializer throw, which is caught. A file
            // containing the literal null deserializes to null and is skipped by the check below.
            // Property names are kept exactly as written, so the lookup below is case-sensitive.
            var dict = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
            // Only the exact value "en" selects English; anything else that is present selects
            // Turkish. Example: {"language":"en"} gives En, {"language":"tr"} gives Tr, and
            // {"language":"EN"} or {"language":""} also give Tr. A file without a "language"
            // property changes nothing. The values match what SavePreference writes, so a save
            // followed by a load restores the same language.
            if (dict != null && dict.TryGetValue("language", out var lang))
                _current = lang == "en" ? Language.En : Language.Tr;
        }
        catch { }
    }

    /// <summary>
    /// Persists the chosen language as a one-entry JSON object. Only SetLanguage calls it, and only
    /// when the language really changes. The whole file is replaced each time, so any other entries
    /// previously stored in the same file are not kept.
    /// </summary>
    private static void SavePreference(Language lang)
    {
        // Errors are swallowed so that a read-only or unavailable settings folder never stops a
        // language change in the running app. The cost is that the choice silently fails to
        // persist.
        try
        {
            // Same location that LoadPreference reads, built by GetSettingsPath, so saving and
            // loading cannot drift apart.
            var path = GetSettingsPath();
            // The path is an application-data folder plus a folder name and a file name, so
            // GetDirectoryName always yields that folder and never null. The null-forgiving
            // operator relies on this.
            var dir  = Path.GetDirectoryName(path)!;
            // Creates the folder on the first save so the write below does not fail with a
            // missing-directory error. CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            // Maps the enum to the strings LoadPreference understands: En becomes "en" and Tr
            // becomes "tr". Example: after Toggle from En, this holds {"language":"tr"}.
            var dict = new Dictionary<string, string> { ["language"] = lang == Language.En ? "en" : "tr" };
            // WriteAllText creates the file or truncates an existing one before writing, and uses
            // UTF-8 by default. The serializer produces compact JSON such as {"language":"en"},
            // which LoadPreference reads back into the same one-entry dictionary.
            File.WriteAllText(path, JsonSerializer.Serialize(dict));
        }
        catch { }
    }

    /// <summary>
    /// Per-user settings location: an "Peltetra" folder under the roaming application-data folder. On
    /// Windows that is %APPDATA%\Peltetra\settings.json; on Linux it is usually
    /// ~/.config/Peltetra/settings.json. Loading and saving both call this, so they always use the same
    /// file.
    /// </summary>
    private static string GetSettingsPath() =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
            "Peltetra", "settings.json");
}
