/*
 * Stand-in for Windows' wtsapi32.dll, so that the form's DllImport resolves under Mono
 * (built as libwtsapi32.so beside the program). There are no Windows sessions here: both calls
 * only report success, and session lock and unlock messages never arrive on their own.
 */
int WTSRegisterSessionNotification(void *hWnd, int dwFlags)
{
    return 1;
}

int WTSUnRegisterSessionNotification(void *hWnd)
{
    return 1;
}
