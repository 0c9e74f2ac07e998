/*
 * Turns patch failures into fixed error codes and messages in Turkish or English.
 * ReasonForException classifies an exception as a PatchFailReason, ForReason maps that reason to a
 * code string, and Description turns a code into text for the chosen language. The three methods
 * connect only through these values. A reason without an arm in ForReason gets the 9000 code, and
 * a code without an arm in Description gets the generic unexpected-error text.
 */
using System;
using System.Net.Http;

namespace GameLauncherCore
{
    public static class PatchErrorCodes
    {
        /// <summary>
        /// Any reason without its own arm, such as PatchFailReason.Unknown, falls to the default
        /// and gets the 9000 code.
        /// </summary>
        public static string ForReason(PatchFailReason reason) => reason switch
        {
            PatchFailReason.None => "MELVENO-0000",
            PatchFailReason.Cancelled => "MELVENO-0001",
            PatchFailReason.DownloadError => "MELVENO-1001",
            PatchFailReason.CantVerifyVersionInfo => "MELVENO-1002",
            PatchFailReason.UnderMaintenance_AbortApp => "MELVENO-1003",
            PatchFailReason.UnderMaintenance_CanLaunchApp => "MELVENO-1004",
            PatchFailReason.NoSuitablePatchMethodFound => "MELVENO-2001",
            PatchFailReason.FileDoesNotExistOnServer => "MELVENO-2002",
            PatchFailReason.CorruptDownloadError => "MELVENO-2003",
            PatchFailReason.FilesAreNotUpToDateAfterPatch => "MELVENO-2004",
            PatchFailReason.FileIsNotValidOnServer => "MELVENO-2005",
            PatchFailReason.XmlDeserializeError => "MELVENO-2006",
            PatchFailReason.InvalidVersionCode => "MELVENO-2007",
            PatchFailReason.CantVerifyPatchInfo => "MELVENO-2008",
            PatchFailReason.InsufficientSpace => "MELVENO-3001",
            PatchFailReason.RequiresAdminPriviledges => "MELVENO-3002",
            PatchFailReason.MultipleRunningInstances => "MELVENO-3003",
            PatchFailReason.FileLocked => "MELVENO-3004",
            PatchFailReason.FileWriteError => "MELVENO-3005",
            PatchFailReason.SelfPatcherNotFound => "MELVENO-4001",
            PatchFailReason.FatalException => "MELVENO-9001",
            _ => "MELVENO-9000",
        };

        // Maps an exception to the closest patch failure reason.
        public static PatchFailReason ReasonForException(Exception error)
        {
            switch (error)
            {
                // This case must come before the IOException cases.
                // PermanentPatchDownloadException derives from IOException and would otherwise be
                // classified by HResult. It returns the reason it carries, which defaults to
                // CorruptDownloadError.
                case PermanentPatchDownloadException permanent:
                    return permanent.Reason;
                // Cancellation maps to DownloadError rather than Cancelled, so a cancelled request
                // shows the download-failure code 1001.
                case OperationCanceledException:
                    return PatchFailReason.DownloadError;
                case UnauthorizedAccessException:
                    return PatchFailReason.RequiresAdminPriviledges;
                case HttpRequestException:
                    return PatchFailReason.DownloadError;
                case System.IO.InvalidDataException:
                    return PatchFailReason.CorruptDownloadError;
                // Only the low 16 bits of HResult are compared. For example, an HResult of
                // 0x80070070 masks to 0x70 and yields InsufficientSpace, while values masking to
                // 0x20 or 0x21 yield FileLocked.
                case System.IO.IOException io
                    when (io.HResult & 0xFFFF) is 0x70 or 0x27:
                    return PatchFailReason.InsufficientSpace;
                case System.IO.IOException io
                    when (io.HResult & 0xFFFF) is 0x20 or 0x21:
                    return PatchFailReason.FileLocked;
                // Any other IOException becomes FileWriteError, including FileNotFoundException
                // and DirectoryNotFoundException.
                case System.IO.IOException:
                    return PatchFailReason.FileWriteError;
                // Unknown has no arm in ForReason, so these exceptions end up with the 9000 code
                // and Description's default text.
                default:
                    return PatchFailReason.Unknown;
            }
        }

        /// <summary>
        /// The turkish flag picks the language. Codes 1003 and 1004 share one message, as do 2003
        /// and 2005. Codes 3006, 3007 and 5001 to 5003 have text here but are never returned by
        /// ForReason. The 9000 and 9001 codes that ForReason does return have no arm of their own
        /// and get the default message.
        /// </summary>
        public static string Description(string code, bool turkish) => code switch
        {
            "MELVENO-0000" => turkish ? "Hata yok." : "No error.",
            "MELVENO-0001" => turkish ? "İşlem durduruldu." : "Operation cancelled.",
            "MELVENO-1001" => turkish
                ? "İndirme bağlantısı başarısız. Bağlantını kontrol edip tekrar dene."
                : "Download failed. Check your connection and retry.",
            "MELVENO-1002" => turkish
                ? "Sürüm bilgisi alınamadı. Biraz sonra tekrar dene."
                : "Version information is unavailable. Try again shortly.",
            "MELVENO-1003" or "MELVENO-1004" => turkish
                ? "Sunucu bakımda. Bakımın bitmesini bekle."
                : "Server maintenance. Please wait.",
            "MELVENO-2001" => turkish
                ? "Bu sürüm için kullanılabilir yama bulunamadı."
                : "No usable patch exists for this version.",
            "MELVENO-2002" => turkish
                ? "Yama dosyası sunucuda bulunamadı. Kodu destek ekibine ilet."
                : "Patch file missing on server. Contact support with this code.",
            "MELVENO-2003" or "MELVENO-2005" => turkish
                ? "İndirilen dosya beklenen sürümle eşleşmiyor."
                : "Downloaded file does not match the expected version.",
            "MELVENO-2004" => turkish
                ? "Güncelleme sonrası dosya doğrulaması başarısız."
                : "Post-update file verification failed.",
            "MELVENO-2006" => turkish
                ? "Sunucunun yama listesi okunamıyor."
                : "The server patch manifest cannot be read.",
            "MELVENO-2007" => turkish
                ? "Sunucu sürümü geçersiz veya kurulu sürümden eski."
                : "Server version is invalid or older than the installed version.",
            "MELVENO-2008" => turkish
                ? "Artımlı yama bilgisi doğrulanamadı."
                : "Incremental patch information could not be verified.",
            "MELVENO-3001" => turkish ? "Diskte yeterli boş alan yok." : "Not enough free disk space.",
            "MELVENO-3002" => turkish ? "Kurulum klasörüne erişim izni yok." : "Installation folder access denied.",
            "MELVENO-3003" => turkish ? "Başka bir launcher açık. Diğerini kapat." : "Another launcher is running. Close it first.",
            "MELVENO-3004" => turkish ? "Dosya kullanımda. Oyunu kapatıp tekrar dene." : "File in use. Close the game and retry.",
            "MELVENO-3005" => turkish ? "Dosya yazılamadı. Disk ve klasör erişimini kontrol et." : "Cannot write file. Check disk and folder access.",
            "MELVENO-3006" => turkish ? "Launcher verileri taşınamadı. Kodu destek ekibine ilet." : "Launcher data migration failed. Contact support.",
            "MELVENO-3007" => turkish ? "Launcher'ı kendi klasörünün içinden çalıştır." : "Run the launcher from its own folder.",
            "MELVENO-4001" => turkish ? "Güncelleme yardımcısı bulunamadı. Launcher paketini yeniden çıkar." : "Self-updater missing. Extract the launcher package again.",
            "MELVENO-5001" => turkish ? "Oyun çalıştırma dosyası eksik. Dosyaları onar." : "Game executable missing. Repair the game files.",
            "MELVENO-5002" => turkish ? "Windows güvenlik ilkesi oyunun açılmasını engelledi." : "Windows security policy blocked the game.",
            "MELVENO-5003" => turkish ? "Oyun başlatılamadı. Kodu destek ekibine ilet." : "Game could not start. Contact support.",
            _ => turkish ? "Beklenmeyen hata. Hata bilgisini destek ekibine ilet." : "Unexpected error. Send the error information to support.",
        };
    }
}
