// Stand-in for the desktop's window focusing: there is no parent desktop window here, so the
// request is only reported.
using UnityEngine;

public static class WindowFocus
{
    public static void FocusElectronWindow(string title, string windowClass)
    {
        Debug.Log($"WindowFocus: focus the window \"{title}\" (class \"{windowClass}\")");
    }
}
