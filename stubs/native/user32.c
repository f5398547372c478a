/* STAND-IN for the two Windows user32 entries HelpWindow and FVTraining call to bring an opened
 * document's window to the front. Mono lacks them; the document's process has no window handle
 * here, so there is no window to raise and both answer false. */
int SetForegroundWindow(void *hWnd)
{
    (void)hWnd;
    return 0;
}

int ShowWindowAsync(void *hWnd, int nCmdShow)
{
    (void)hWnd;
    (void)nCmdShow;
    return 0;
}
