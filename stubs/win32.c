/* Stand-in for the Windows calls of VECTOR's OnScreenKeyboardInterface (src/VECTOR/Utils.cs): kernel32's
   Wow64DisableWow64FsRedirection and user32's FindWindow and PostMessage, which Mono on Linux lacks.
   Built as libwin32stub.so; VECTOR.exe.config (app.config) maps kernel32/user32 to it. */
int Wow64DisableWow64FsRedirection(void **old) { if (old) *old = 0; return 1; }
int FindWindow(const char *cls, const char *name) { return 0; }
int PostMessage(int hwnd, int msg, int wparam, int lparam) { return 0; }
