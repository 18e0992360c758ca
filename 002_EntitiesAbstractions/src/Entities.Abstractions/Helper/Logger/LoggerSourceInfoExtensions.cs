namespace Entities.Abstractions.Helper {
    public static class LoggerSourceInfoExtensions {
        /// <summary>Tags the logger's events with the calling member, file and line (from the caller-info attributes).</summary>
        public static Serilog.ILogger WithSourceInfo(this Serilog.ILogger logger, string memberName, string sourceFilePath, int sourceLineNumber) =>
            logger.ForContext("MemberName", memberName)
                  .ForContext("SourceFile", System.IO.Path.GetFileName(sourceFilePath ?? ""))
                  .ForContext("LineNumber", sourceLineNumber);
    }
}
