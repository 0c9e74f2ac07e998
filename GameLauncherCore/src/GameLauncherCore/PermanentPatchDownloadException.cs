using System.IO;

namespace GameLauncherCore
{
    // A download failure that retrying cannot fix; carries the patch failure reason.
    internal sealed class PermanentPatchDownloadException : IOException
    {
        /// <summary>
        /// ReasonForException returns this value unchanged. Handlers that catch IOException also
        /// catch this type.
        /// </summary>
        public PatchFailReason Reason { get; }

        /// <summary>
        /// When no reason is passed, it defaults to CorruptDownloadError.
        /// </summary>
        public PermanentPatchDownloadException(
            string message,
            PatchFailReason reason = PatchFailReason.CorruptDownloadError)
            : base(message)
        {
            Reason = reason;
        }
    }
}
