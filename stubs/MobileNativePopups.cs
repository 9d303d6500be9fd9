/*
 * Stand-in for the native dialog plug-in (no dialog is drawn): the dialog is printed, and the
 * chosen button's label is read from the next line of standard input; no line means cancel.
 */
using System;

namespace TheNextFlow.UnityPlugins
{
    public static class MobileNativePopups
    {
        public static void OpenAlertDialog(string title, string message, string okButtonLabel, string cancelButtonLabel,
            Action okAction, Action cancelAction)
        {
            Console.WriteLine("Dialog: " + title + " " + message + " [" + okButtonLabel + "] [" + cancelButtonLabel + "]");
            string chosen = Console.In.ReadLine();
            if (chosen != null && chosen.Trim() == okButtonLabel) okAction?.Invoke();
            else cancelAction?.Invoke();
        }
    }
}
