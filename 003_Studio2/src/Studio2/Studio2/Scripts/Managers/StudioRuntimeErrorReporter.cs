/*
 * Sends runtime exceptions to the error popup panel under the studio runtime error code.
 */
using System;
using Studio2.Scripts.UI.MessageBox;
using StudioRuntimes;

public class StudioRuntimeErrorReporter : IErrorReporter {
    public void ReportError(Exception exception) {
        ErrorPopupPanel.AddAwakeException(ErrorCode.STUDIO_RUNTIME, exception);
    }
}
